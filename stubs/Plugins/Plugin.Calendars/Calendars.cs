// Stand-in for Plugin.Calendars: one device calendar whose events are kept in a JSON file and printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars.Abstractions
{
    public class Calendar
    {
        public string Name { get; set; }
        public bool CanEditEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Name { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
    }

    public interface ICalendars
    {
        Task<IList<Calendar>> GetCalendarsAsync();
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; } = new DeviceCalendars();
    }

    /// <summary>The phone's calendar: one calendar; events go to LocalApplicationData/Abfallkalender/calendar.json.</summary>
    class DeviceCalendars : ICalendars
    {
        static readonly object gate = new object();
        readonly Calendar calendar = new Calendar { Name = "Kalender", CanEditEvents = true };

        public Task<IList<Calendar>> GetCalendarsAsync() => Task.FromResult<IList<Calendar>>(new List<Calendar> { calendar });

        /// <summary>Each call adds the event (the app never passes one back to change it).</summary>
        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendar == null) throw new ArgumentNullException(nameof(calendar));
            if (calendarEvent == null) throw new ArgumentNullException(nameof(calendarEvent));
            if (calendarEvent.End < calendarEvent.Start) throw new ArgumentException("The event ends before it starts.");
            lock (gate)
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify), "Abfallkalender");
                Directory.CreateDirectory(folder);
                string file = Path.Combine(folder, "calendar.json");
                var events = File.Exists(file)
                    ? JsonConvert.DeserializeObject<List<StoredEvent>>(File.ReadAllText(file)) ?? new List<StoredEvent>()
                    : new List<StoredEvent>();
                // Each call always appends a new record. Plugin.Calendars instead updates an
                // existing event when the CalendarEvent carries an ExternalID, and it gives a
                // newly added event its ExternalID. This stub's CalendarEvent has no ExternalID at
                // all.
                events.Add(new StoredEvent { Calendar = calendar.Name, Name = calendarEvent.Name, Start = calendarEvent.Start, End = calendarEvent.End, AllDay = calendarEvent.AllDay });
                File.WriteAllText(file, JsonConvert.SerializeObject(events, Formatting.Indented));
            }
            string when = calendarEvent.AllDay
                ? calendarEvent.Start.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + " (all day)"
                : calendarEvent.Start.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + " - " + calendarEvent.End.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            Console.WriteLine($"calendar {calendar.Name}: {calendarEvent.Name} {when}");
            return Task.CompletedTask;
        }

        class StoredEvent
        {
            public string Calendar { get; set; }
            public string Name { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
            public bool AllDay { get; set; }
        }
    }
}

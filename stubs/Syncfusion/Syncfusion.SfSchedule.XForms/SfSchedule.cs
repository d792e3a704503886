// Stand-in for Syncfusion.SfSchedule.XForms (SfSchedule and its mapping, style, month settings, appointment and inline-event types): no drawing.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    /// <summary>
    /// Only day and month views exist in this stub; Syncfusion's ScheduleView also has week and
    /// work-week views, among others.
    /// </summary>
    public enum ScheduleView { DayView, MonthView }

    /// <summary>
    /// Only the appointment mode exists here; Syncfusion's AppointmentDisplayMode also offers
    /// indicator and none modes.
    /// </summary>
    public enum AppointmentDisplayMode { Appointment }

    /// <summary>An appointment of the schedule's own shape; also the names read when no AppointmentMapping is set.</summary>
    public class ScheduleAppointment
    {
        public string Subject { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public Color Color { get; set; }
        public bool IsAllDay { get; set; }
    }

    /// <summary>Names of the DataSource items' properties that hold subject, start, end and colour.</summary>
    /// <summary>One day cell of the month view; leading and trailing days belong to the months beside it.</summary>
    public class MonthCellItem
    {
        public bool IsLeadingDay { get; set; }
        public bool IsTrailingDay { get; set; }
    }

    public class ScheduleAppointmentMapping : BindableObject
    {
        public static readonly BindableProperty SubjectMappingProperty = BindableProperty.Create(nameof(SubjectMapping), typeof(string), typeof(ScheduleAppointmentMapping), nameof(ScheduleAppointment.Subject));
        public static readonly BindableProperty StartTimeMappingProperty = BindableProperty.Create(nameof(StartTimeMapping), typeof(string), typeof(ScheduleAppointmentMapping), nameof(ScheduleAppointment.StartTime));
        public static readonly BindableProperty EndTimeMappingProperty = BindableProperty.Create(nameof(EndTimeMapping), typeof(string), typeof(ScheduleAppointmentMapping), nameof(ScheduleAppointment.EndTime));
        public static readonly BindableProperty ColorMappingProperty = BindableProperty.Create(nameof(ColorMapping), typeof(string), typeof(ScheduleAppointmentMapping), nameof(ScheduleAppointment.Color));

        public string SubjectMapping { get => (string)GetValue(SubjectMappingProperty); set => SetValue(SubjectMappingProperty, value); }
        public string StartTimeMapping { get => (string)GetValue(StartTimeMappingProperty); set => SetValue(StartTimeMappingProperty, value); }
        public string EndTimeMapping { get => (string)GetValue(EndTimeMappingProperty); set => SetValue(EndTimeMappingProperty, value); }
        public string ColorMapping { get => (string)GetValue(ColorMappingProperty); set => SetValue(ColorMappingProperty, value); }
    }

    public class AppointmentStyle : BindableObject
    {
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(AppointmentStyle), 0d);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(AppointmentStyle), Color.Default);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AppointmentStyle), Color.Default);
        public static readonly BindableProperty BorderCornerRadiusProperty = BindableProperty.Create(nameof(BorderCornerRadius), typeof(double), typeof(AppointmentStyle), 0d);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(AppointmentStyle), -1d);

        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double BorderCornerRadius { get => (double)GetValue(BorderCornerRadiusProperty); set => SetValue(BorderCornerRadiusProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
    }

    public class MonthViewSettings : BindableObject
    {
        public static readonly BindableProperty AppointmentDisplayModeProperty = BindableProperty.Create(nameof(AppointmentDisplayMode), typeof(AppointmentDisplayMode), typeof(MonthViewSettings), AppointmentDisplayMode.Appointment);
        public static readonly BindableProperty AppointmentDisplayCountProperty = BindableProperty.Create(nameof(AppointmentDisplayCount), typeof(int), typeof(MonthViewSettings), 0);
        public static readonly BindableProperty AgendaItemTemplateProperty = BindableProperty.Create(nameof(AgendaItemTemplate), typeof(DataTemplate), typeof(MonthViewSettings), null);

        public AppointmentDisplayMode AppointmentDisplayMode { get => (AppointmentDisplayMode)GetValue(AppointmentDisplayModeProperty); set => SetValue(AppointmentDisplayModeProperty, value); }
        public int AppointmentDisplayCount { get => (int)GetValue(AppointmentDisplayCountProperty); set => SetValue(AppointmentDisplayCountProperty, value); }
        /// <summary>Builds one appointment of the inline day list; its BindingContext is the DataSource item.</summary>
        public DataTemplate AgendaItemTemplate { get => (DataTemplate)GetValue(AgendaItemTemplateProperty); set => SetValue(AgendaItemTemplateProperty, value); }
    }

    public class MonthInlineLoadedEventArgs : EventArgs
    {
        public MonthInlineLoadedEventArgs(IEnumerable appointments) { this.appointments = appointments; }
        /// <summary>The DataSource items on the selected day.</summary>
        public IEnumerable appointments { get; }
    }

    /// <summary>
    /// The schedule. ItemsSource: the DataSource items of the month of MoveToDate, by start time;
    /// ItemTemplate shows an item's day with its mapped subject, and its agenda item. Setting SelectedDate,
    /// in month view with ShowAppointmentsInline, raises OnMonthInlineLoadedEvent with that day's items and
    /// then shows, as Content, InlineView if the handler set one, else the day's items built by
    /// AgendaItemTemplate.
    /// </summary>
    public class SfSchedule : ContentView
    {
        static BindableProperty Prop<T>(string name, T initial, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(SfSchedule), initial, propertyChanged: changed);

        public static readonly BindableProperty DataSourceProperty = Prop<IEnumerable>(nameof(DataSource), null);
        public static readonly BindableProperty ScheduleViewProperty = Prop(nameof(ScheduleView), ScheduleView.DayView);
        public static readonly BindableProperty ShowAppointmentsInlineProperty = Prop(nameof(ShowAppointmentsInline), false);
        public static readonly BindableProperty LocaleProperty = Prop<string>(nameof(Locale), null);
        public static readonly BindableProperty AppointmentMappingProperty = Prop<ScheduleAppointmentMapping>(nameof(AppointmentMapping), null);
        public static readonly BindableProperty AppointmentStyleProperty = Prop<AppointmentStyle>(nameof(AppointmentStyle), null);
        public static readonly BindableProperty MonthViewSettingsProperty = Prop<MonthViewSettings>(nameof(MonthViewSettings), null);
        public static readonly BindableProperty MoveToDateProperty = Prop(nameof(MoveToDate), DateTime.Today);
        public static readonly BindableProperty InlineViewProperty = Prop<View>(nameof(InlineView), null);
        public static readonly BindableProperty SelectedDateProperty = Prop<DateTime?>(nameof(SelectedDate), null, (b, o, n) => ((SfSchedule)b).OnSelected());

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public ScheduleView ScheduleView { get => (ScheduleView)GetValue(ScheduleViewProperty); set => SetValue(ScheduleViewProperty, value); }
        public bool ShowAppointmentsInline { get => (bool)GetValue(ShowAppointmentsInlineProperty); set => SetValue(ShowAppointmentsInlineProperty, value); }
        public string Locale { get => (string)GetValue(LocaleProperty); set => SetValue(LocaleProperty, value); }
        public ScheduleAppointmentMapping AppointmentMapping { get => (ScheduleAppointmentMapping)GetValue(AppointmentMappingProperty); set => SetValue(AppointmentMappingProperty, value); }
        public AppointmentStyle AppointmentStyle { get => (AppointmentStyle)GetValue(AppointmentStyleProperty); set => SetValue(AppointmentStyleProperty, value); }
        public MonthViewSettings MonthViewSettings { get => (MonthViewSettings)GetValue(MonthViewSettingsProperty); set => SetValue(MonthViewSettingsProperty, value); }
        /// <summary>A date in the month shown.</summary>
        public DateTime MoveToDate { get => (DateTime)GetValue(MoveToDateProperty); set => SetValue(MoveToDateProperty, value); }
        /// <summary>A view shown for the selected day instead of its appointments; null shows the appointments.</summary>
        public View InlineView { get => (View)GetValue(InlineViewProperty); set => SetValue(InlineViewProperty, value); }
        /// <summary>The day chosen, as a tap on its month cell chooses it.</summary>
        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

        public event EventHandler<MonthInlineLoadedEventArgs> OnMonthInlineLoadedEvent;

        public IEnumerable ItemsSource
        {
            get
            {
                var first = new DateTime(MoveToDate.Year, MoveToDate.Month, 1);
                return ItemsBetween(first, first.AddMonths(1).AddDays(-1)).OrderBy(i => Start(i)).ToList();
            }
        }

        public DataTemplate ItemTemplate => new DataTemplate(() =>
        {
            var day = new Label();
            day.BindingContextChanged += (s, e) => day.Text = Start(day.BindingContext) is DateTime d
                ? d.ToString("ddd dd.MM.yyyy", Culture()) + ": " + Value(day.BindingContext, AppointmentMapping?.SubjectMapping ?? nameof(ScheduleAppointment.Subject)) : null;
            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { day, AgendaItem() } };
        });

        void OnSelected()
        {
            if (SelectedDate is DateTime day && ScheduleView == ScheduleView.MonthView && ShowAppointmentsInline)
            {
                var items = ItemsBetween(day.Date, day.Date).ToList();
                OnMonthInlineLoadedEvent?.Invoke(this, new MonthInlineLoadedEventArgs(items));
                if (InlineView != null) { Content = InlineView; return; }
                var list = new StackLayout();
                foreach (var item in items) { var v = AgendaItem(); v.BindingContext = item; list.Children.Add(v); }
                Content = list;
            }
            else Content = null;
        }

        View AgendaItem()
        {
            if (MonthViewSettings?.AgendaItemTemplate?.CreateContent() is View view) return view;
            var subject = new Label();
            subject.SetBinding(Label.TextProperty, AppointmentMapping?.SubjectMapping ?? nameof(ScheduleAppointment.Subject));
            return subject;
        }

        // DataSource items whose start..end days meet first..last (dates only).
        System.Collections.Generic.IEnumerable<object> ItemsBetween(DateTime first, DateTime last)
        {
            foreach (var item in DataSource ?? Enumerable.Empty<object>())
            {
                if (!(Start(item) is DateTime start)) continue;
                var end = Read(item, AppointmentMapping?.EndTimeMapping ?? nameof(ScheduleAppointment.EndTime)) is DateTime e && e >= start ? e : start;
                if (start.Date <= last && end.Date >= first) yield return item;
            }
        }

        DateTime? Start(object item) => Read(item, AppointmentMapping?.StartTimeMapping ?? nameof(ScheduleAppointment.StartTime));

        static DateTime? Read(object item, string property)
        {
            var value = Value(item, property);
            if (value is DateTime d) return d;
            if (value is DateTimeOffset o) return o.DateTime;
            return value is string s && DateTime.TryParse(s, out d) ? d : (DateTime?)null;
        }

        static object Value(object item, string property) => property == null ? null : item?.GetType().GetProperty(property)?.GetValue(item);

        CultureInfo Culture()
        {
            try { return string.IsNullOrEmpty(Locale) ? CultureInfo.CurrentCulture : new CultureInfo(Locale); }
            catch (CultureNotFoundException) { return CultureInfo.CurrentCulture; }
        }
    }
}

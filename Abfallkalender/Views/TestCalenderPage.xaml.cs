/*
 * Builds a test page whose Meetings collection gets one green meeting, from 13:00 to 14:00 today,
 * in the constructor. Its button handler switches the app between dark and light themes by
 * swapping theme dictionaries in the application's merged resources.
 */
using Syncfusion.SfSchedule.XForms;
using Syncfusion.XForms.Themes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Abfallkalender.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestCalenderPage : ContentPage
    {
        /// <summary>
        /// Created when declared, so the constructor can add to it; being observable, it reports
        /// later additions to any bound view.
        /// </summary>
        public ObservableCollection<Meeting> Meetings { get; set; } = new ObservableCollection<Meeting>();

        public TestCalenderPage()
        {
            InitializeComponent();    
             
        Meeting meeting = new Meeting();

           

            meeting.From = DateTime.Today.AddHours(13);

            // Derived from From, so the meeting ends at 14:00 today.
            meeting.To = meeting.From.AddHours(1);

            meeting.EventName = "Anniversary";

            meeting.Color = Color.Green;

            Meetings.Add(meeting);
        }
        
        protected override void OnAppearing()
        {
            
            base.OnAppearing();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var themes = Application.Current.Resources.MergedDictionaries;
            var darkTheme = themes.OfType<DarkTheme>().FirstOrDefault();
            var lightTheme = themes.OfType<LightTheme>().FirstOrDefault();
            // A dark theme is replaced by a new light one; otherwise the found light theme is
            // removed and a dark one added, so each click toggles.
            if (darkTheme != null)
            {
                themes.Remove(darkTheme);
                themes.Add(new LightTheme());
            }
            else
            {
                themes.Remove(lightTheme);
                themes.Add(new DarkTheme());
            }
        }
    }

    public class Meeting
    {

        public string EventName { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public Color Color { get; set; }
    }
}

/*
 * Builds a black month-view page around a Syncfusion SfSchedule that shows Meeting items from a
 * ViewModel, keyed by their From time. Inside a day cell, tapping either an item in the cell's
 * list or the cell's stack collects the listing ids of every entry in that cell. It then pushes a
 * Calendar_DayAds page with those ids and the cell's date. Each entry carries an "id,date" string,
 * and the part before the comma is the id.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.SfSchedule.XForms;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalraRen
{
    public partial class MonthCellAppointmentTemplate : Frame
    {
        public MonthCellAppointmentTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Collects the ids of all Meetings in the tapped list, not only the tapped one, and takes
        /// the date from the tapped item.
        /// </summary>
        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Meeting appointment = e.Item as Meeting;
            ListView listView = sender as ListView;

            List<string> adlist = new List<string>();

            foreach (object obj in listView.ItemsSource)
            {
                Meeting app = obj as Meeting;

                Bug("Adding Item To Calendar Day View");
                // AdID holds "id,date", as in the tap path below; the part before the comma is the
                // listing id.
                adlist.Add(app.AdID.Split(',')[0]);
            }

            DateTime shortdate = appointment.From.Date;

            // Clears the selection the tap left behind, so the row is not shown as selected when
            // the user comes back.
            listView.SelectedItem = null;

            
            Bug("Calendar Item Tapped: " + appointment.ToString());

            Calendar_DayAds page = new Calendar_DayAds(adlist, shortdate);
            Application.Current.MainPage.Navigation.PushAsync(page);
        }

        private void Bug(String msg)
        {
        }

        /// <summary>
        /// Each child's ClassId is read as "id,date", so a ClassId of "17,x" adds "17". Any
        /// failure, such as an empty stack, a missing comma or a date that will not parse, is
        /// caught, and no page is opened.
        /// </summary>
        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                StackLayout stack = sender as StackLayout;

                List<string> adlist = new List<string>();

                foreach (Xamarin.Forms.View obj in stack.Children)
                {
                    Bug("Adding Item To Calendar Day View");
                    Bug("Calendar Item Tapped: " + obj.ClassId.ToString());

                    adlist.Add(obj.ClassId.Split(',')[0]);
                }

                // Only the first child's date is used, so all children are taken to fall on the
                // same day.
                DateTime shortdate = DateTime.Parse(stack.Children[0].ClassId.Split(',')[1]);

                Calendar_DayAds page = new Calendar_DayAds(adlist, shortdate);
                Application.Current.MainPage.Navigation.PushAsync(page);
            }
            catch (Exception)
            {
                Bug("Calendar tap error");
            }
        }
    }

    public class Calendar_Month : ContentPage
    {
        public Calendar_Month()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Color.Black;
            // StartTimeMapping points the schedule at Meeting.From, and the template selector
            // supplies the content of each month cell.
            SfSchedule schedule = new SfSchedule
            {
                StyleId = "schedule",
                AppointmentMapping = new ScheduleAppointmentMapping { StartTimeMapping = "From" },
                MonthCellTemplate = new MonthCellTemplateSelector(),
                DataSource = new ViewModel().Appointments
            };
            // Registers the schedule under the name "schedule" in a new name scope on this page,
            // so name lookups on the page find it.
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("schedule", schedule);
            Content = schedule;
            Behaviors.Add(new ScheduleBehavior());
        }
    }

    public partial class MonthCellLeadTrailTemplate : Frame
    {
        public MonthCellLeadTrailTemplate()
        {
            InitializeComponent();
        }
    }
}

/*
 * Builds the Appointments collection shown by a Syncfusion schedule from the adverts in
 * App.CalendarAdList. Construction creates the collection and scans every day from 100 days before
 * now to 100 days after. Each owned advert that falls on a scanned day becomes a one-hour Meeting
 * at 02:00, with an image name chosen from its host and active flags. For each day, the meetings
 * are split into hosted and non-hosted groups, and the first meeting of each group gets a stack
 * image whose name encodes the group's size and whether any member is hidden.
 */
using Syncfusion.SfSchedule.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace CalraRen
{
    /// <summary>
    /// Preserve with AllMembers stops the Xamarin linker from stripping members, so binding by
    /// reflection can still find them.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled during construction; this auto-property's setter raises no notification, so
        /// assigning a new collection later would not reach bindings.
        /// </summary>
        public ObservableCollection<Meeting> Appointments { get; set; }
        List<int> randomNums = new List<int>();
        private List<Advert> tempAdList = new List<Advert>();
        private List<Meeting> tempAppointments = new List<Meeting>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Everything happens during construction; nothing in this class rebuilds Appointments
        /// afterwards, so a new ViewModel is needed to reflect later advert changes.
        /// </summary>
        public ViewModel()
        {
            Main();

        }

        void Main()
        {

            Appointments = new ObservableCollection<Meeting>();
            InitializeAppointments();
        }

        async void InitializeAppointments()
        {
            // Both bounds keep the current time of day, so the loops below run exactly 200 times,
            // one iteration per calendar day.
            DateTime startDate = DateTime.Now.AddDays(-100);
            DateTime endDate = DateTime.Now.AddDays(100);

            // Copies the adverts into a private list first; the scan then works on that snapshot,
            // though the Advert objects themselves are shared with App.CalendarAdList.
            tempAdList.Clear();
            foreach (Advert p in App.CalendarAdList)
            {
                tempAdList.Add(p);
            }

            if (tempAdList.Count < 1)
            {
                for (var date = startDate; date < endDate; date = date.AddDays(1))
                {
                    Bug("Date.Day: " + date.Day.ToString());
                    Meeting tempApp = new Meeting()
                    {
                        From = new DateTime(date.Year, date.Month, date.Day, 2, 0, 0),

                    };
                    tempApp.To = tempApp.From.AddHours(1);
                    tempApp.EventName = "black.png";
                    tempApp.IsVis = false;
                    tempApp.RowHeight = new Xamarin.Forms.GridLength(0);

                }
            }
            else
            {
                // Each date is checked against every advert, so the work grows as 200 times the
                // advert count.
                for (var date = startDate; date < endDate; date = date.AddDays(1))
                {
                    bool dayEntry = false;
                    // A reused buffer, cleared at the start of each day so it holds only that
                    // day's meetings.
                    tempAppointments.Clear();


                    foreach (Advert item in tempAdList)
                    {
                        // Adverts whose Owner flag is false are skipped entirely and never produce
                        // a meeting.
                        if (item.Owner)
                        {
                            // The converted time is written back onto the Advert, the same object
                            // held in App.CalendarAdList, so the date comparison below works with
                            // local dates.
                            item.MeetTime = item.MeetTime.ToLocalTime();

                            var evt = "house.png";

                            var host = true;

                            var hide = true;

                            // Image choice: host and active gives house.png, host and inactive
                            // gives house_cal_hid.png, non-host and active gives legs.png,
                            // non-host and inactive gives legs_cal_hid.png; inactive also marks
                            // the meeting hidden.
                            if (item.Host == false)
                            {
                                host = false;
                                if (item.Active == true)
                                {
                                    hide = false;
                                    evt = "legs.png";
                                }
                                else
                                {
                                    hide = true;
                                    evt = "legs_cal_hid.png";
                                }
                            }
                            else
                            {
                                host = true;
                                if (item.Active == true)
                                {
                                    hide = false;
                                    evt = "house.png";
                                }
                                else
                                {
                                    hide = true;
                                    evt = "house_cal_hid.png";
                                }
                            }


                            // Together the three nested checks require the same calendar date; an
                            // advert with the same day and month in another year fails the year
                            // test.
                            if (date.Day == item.MeetTime.Day)
                            {
                                if (date.Month == item.MeetTime.Month)
                                {
                                    if (date.Year == item.MeetTime.Year)
                                    {
                                        dayEntry = true;
                                        Meeting newApp = new Meeting();
                                        // The hour is fixed at 2, so every meeting runs from 02:00
                                        // to 03:00 whatever the advert's own time of day.
                                        var hour = 2;
                                        newApp.From = new DateTime(item.MeetTime.Year, item.MeetTime.Month, item.MeetTime.Day, hour, 0, 0);
                                        newApp.To = newApp.From.AddHours(1);
                                        newApp.Host = host;
                                        newApp.Hidden = hide;
                                        newApp.EventName = evt;
                                        // StackVis starts false for every meeting and is switched
                                        // on below only for the first meeting of each group.
                                        newApp.StackVis = false;
                                        newApp.IsVis = true;
                                        newApp.RowHeight = Xamarin.Forms.GridLength.Star;
                                        // The identifier is the advert's EncAdvertGuid, a comma,
                                        // then the meeting date formatted by DateTime.ToString
                                        // under the current culture.
                                        newApp.AdID = item.EncAdvertGuid + "," + newApp.From.Date.ToString();
                                        tempAppointments.Add(newApp);
                                    }
                                }
                            }
                        }
                    }

                    // dayEntry is true only when at least one owned advert matched this date.
                    if (dayEntry)
                    {
                        List<Meeting> houseList = new List<Meeting>();
                        List<Meeting> legList = new List<Meeting>();
                        bool houseHid = false;
                        bool legHid = false;
                        // One hidden member is enough to set its group's hidden flag, which later
                        // selects the _hid image variant.
                        foreach (Meeting item in tempAppointments)
                        {
                            if (item.Host == true)
                            {

                                if (item.Hidden == true)
                                {
                                    houseHid = true;
                                }
                                houseList.Add(item);
                            }
                            else
                            {
                                if (item.Hidden == true)
                                {
                                    legHid = true;
                                }
                                legList.Add(item);

                            }

                        }

                        int houseCount = 0;
                        int legCount = 0;
                        // The suffix is the group size minus one, capped at 9: three hosted
                        // meetings give cal_house_2 and twelve give cal_house_9, while a single
                        // meeting uses the plain name with no suffix.
                        if (houseList.Count > 9)
                        {
                            houseCount = 9;
                        }
                        else
                        {
                            houseCount = houseList.Count - 1;
                        }
                        if (legList.Count > 9)
                        {
                            legCount = 9;
                        }
                        else
                        {
                            legCount = legList.Count - 1;
                        }
                        if (houseList.Count > 0)
                        {
                            if (houseList.Count > 1)
                            {
                                if (houseHid)
                                {
                                    // Only the first meeting of a group is turned into the stack
                                    // image; the rest keep their own per-advert image and StackVis
                                    // false.
                                    houseList[0].StackVis = true;
                                    houseList[0].EventName = "cal_house_hid_" + houseCount.ToString();
                                }
                                else
                                {
                                    houseList[0].StackVis = true;
                                    houseList[0].EventName = "cal_house_" + houseCount.ToString();
                                }
                            }
                            else
                            {
                                if (houseHid)
                                {
                                    houseList[0].StackVis = true;
                                    houseList[0].EventName = "cal_house_hid";
                                }
                                else
                                {
                                    houseList[0].StackVis = true;
                                    houseList[0].EventName = "cal_house";
                                }
                            }
                        }
                        if (legList.Count > 0)
                        {
                            if (legList.Count > 1)
                            {
                                if (legHid)
                                {
                                    legList[0].StackVis = true;
                                    legList[0].EventName = "cal_legs_hid_" + legCount.ToString();
                                }
                                else
                                {
                                    legList[0].StackVis = true;
                                    legList[0].EventName = "cal_legs_" + legCount.ToString();
                                }
                            }
                            else
                            {
                                if (legHid)
                                {
                                    legList[0].StackVis = true;
                                    legList[0].EventName = "cal_legs_hid";
                                }
                                else
                                {
                                    legList[0].StackVis = true;
                                    legList[0].EventName = "cal_legs";
                                }
                            }
                        }


                        // Hosted meetings go in before non-hosted ones, so within each day the
                        // house group comes before the legs group.
                        foreach (Meeting item in houseList)
                        {
                            Appointments.Add(item);
                        }
                        foreach (Meeting item in legList)
                        {
                            Appointments.Add(item);
                        }
                    }

                    if (!dayEntry)
                    {


                        Meeting newApp = new Meeting()
                        {
                            From = new DateTime(date.Year, date.Month, date.Day, 2, 0, 0),

                        };
                        newApp.To = newApp.From.AddHours(1);
                        newApp.EventName = "black.png";
                        newApp.IsVis = false;
                        newApp.RowHeight = new Xamarin.Forms.GridLength(0);

                    }


                }

            }
        }

        void Bug(string msg)
        {
        }

        void RaiseOnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

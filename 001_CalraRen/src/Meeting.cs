using System;
using Xamarin.Forms;

namespace CalraRen
{
    /// <summary>
    /// One day entry of the month calendar. AdID joins the ad's guid and the day with a comma.
    /// </summary>
    public class Meeting
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public string EventName { get; set; }
        public string AdID { get; set; }
        public bool Host { get; set; }
        public bool Hidden { get; set; }
        public bool IsVis { get; set; }
        public bool StackVis { get; set; }
        public GridLength RowHeight { get; set; }
    }
}

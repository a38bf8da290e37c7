// Stand-in for Syncfusion's SfSchedule: the schedule control and the month cell it hands to a cell template.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfSchedule.XForms
{
    public class MonthCellItem
    {
        public DateTime Date { get; set; }

        public IEnumerable Appointments { get; set; }

        public bool IsLeadingDay { get; set; }

        public bool IsTrailingDay { get; set; }
    }

    public class SfSchedule : ContentView
    {
    }
}

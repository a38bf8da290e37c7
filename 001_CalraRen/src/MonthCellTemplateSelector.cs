/*
 * Picks one of three cell templates for each month-view schedule cell from the cell's
 * MonthCellItem flags and appointment collection. The three DataTemplate instances are built once
 * in the constructor and reused for every cell, so OnSelectTemplate only chooses among them.
 */
using System.Collections.Generic;
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;

namespace CalraRen
{
    public class MonthCellTemplateSelector : DataTemplateSelector
    {
        DataTemplate MonthCellTemplate { get; set; }
        DataTemplate MonthCellAppointmentTemplate { get; set; }
        DataTemplate MonthCellLeadTrailTemplate { get; set; }

        public MonthCellTemplateSelector()
        {
            MonthCellTemplate = new DataTemplate(typeof(MonthCellTemplate));
            MonthCellAppointmentTemplate = new DataTemplate(typeof(MonthCellAppointmentTemplate));
            MonthCellLeadTrailTemplate = new DataTemplate(typeof(MonthCellLeadTrailTemplate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (container is SfSchedule)
            {
                var appointments = (System.Collections.IList)(item as MonthCellItem).Appointments;
                var isLeadingDay = (item as MonthCellItem).IsLeadingDay;
                var isTrailingDay = (item as MonthCellItem).IsTrailingDay;
                // Order matters: the leading/trailing check runs first, so a trailing day holding
                // two appointments still gets MonthCellLeadTrailTemplate, never the appointment
                // template.
                if (isLeadingDay || isTrailingDay)
                {
                    return this.MonthCellLeadTrailTemplate;
                }
                // A null collection and a count of zero both fall through to the plain
                // MonthCellTemplate.
                if (appointments != null && appointments.Count > 0)
                {
                    return this.MonthCellAppointmentTemplate;
                }

                return this.MonthCellTemplate;
            }
            else
            {
                // Any container other than SfSchedule gets no template.
                return null;
            }
        }
    }
}

// Stand-in for Syncfusion's SfSchedule: a month view that builds one cell a day from MonthCellTemplate, handing each its MonthCellItem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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

    public class ScheduleAppointmentMapping
    {
        public string StartTimeMapping { get; set; }
    }

    public class SfSchedule : ContentView
    {
        DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        IEnumerable dataSource;
        DataTemplate monthCellTemplate;

        public SfSchedule()
        {
            GestureRecognizers.Add(new SwipeGestureRecognizer { Direction = SwipeDirection.Left, Command = new Command(() => Move(1)) });
            GestureRecognizers.Add(new SwipeGestureRecognizer { Direction = SwipeDirection.Right, Command = new Command(() => Move(-1)) });
        }

        public ScheduleAppointmentMapping AppointmentMapping { get; set; }

        /// <summary>
        /// DataSource and MonthCellTemplate are plain properties here, so unlike Syncfusion's
        /// bindable ones they cannot be set through a binding.
        /// </summary>
        public IEnumerable DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Build(); }
        }

        public DataTemplate MonthCellTemplate
        {
            get { return monthCellTemplate; }
            set { monthCellTemplate = value; Build(); }
        }

        void Move(int months)
        {
            month = month.AddMonths(months);
            Build();
        }

        DateTime Start(object appointment)
        {
            return (DateTime)appointment.GetType().GetProperty(AppointmentMapping?.StartTimeMapping ?? "StartTime").GetValue(appointment);
        }

        void Build()
        {
            var grid = new Grid { RowSpacing = 1, ColumnSpacing = 1 };
            grid.Children.Add(new Label { Text = month.ToString("MMMM yyyy"), TextColor = Color.White }, 0, 7, 0, 1);
            var first = month.AddDays(-(int)month.DayOfWeek);
            var items = dataSource?.Cast<object>().ToList() ?? new List<object>();
            // Without a MonthCellTemplate only the month title is built, whereas Syncfusion's
            // schedule draws its own default month cells.
            for (int i = 0; i < 42 && monthCellTemplate != null; i++)
            {
                var day = first.AddDays(i);
                var cell = new MonthCellItem { Date = day, IsLeadingDay = day < month, IsTrailingDay = day >= month.AddMonths(1), Appointments = items.Where(a => Start(a).Date == day).ToList() };
                var template = monthCellTemplate is DataTemplateSelector selector ? selector.SelectTemplate(cell, this) : monthCellTemplate;
                if (template?.CreateContent() is Xamarin.Forms.View view)
                {
                    view.BindingContext = cell;
                    grid.Children.Add(view, i % 7, i / 7 + 1);
                }
            }
            Content = grid;
        }
    }
}

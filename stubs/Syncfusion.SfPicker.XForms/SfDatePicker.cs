// Stand-in for Syncfusion's SfDatePicker: keeps a date kept within MinimumDate and MaximumDate.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public class SfDatePicker : View
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(SfDatePicker), DateTime.Today, BindingMode.TwoWay, coerceValue: CoerceDate);

        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(SfDatePicker), new DateTime(1900, 1, 1), propertyChanged: Recoerce);

        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(SfDatePicker), new DateTime(2100, 12, 31), propertyChanged: Recoerce);

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public DateTime MaximumDate
        {
            get => (DateTime)GetValue(MaximumDateProperty);
            set => SetValue(MaximumDateProperty, value);
        }

        static object CoerceDate(BindableObject bindable, object value)
        {
            var picker = (SfDatePicker)bindable;
            var date = ((DateTime)value).Date;
            if (date < picker.MinimumDate)
            {
                return picker.MinimumDate;
            }
            if (date > picker.MaximumDate)
            {
                return picker.MaximumDate;
            }
            return date;
        }

        static void Recoerce(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.CoerceValue(DateProperty);
        }
    }
}

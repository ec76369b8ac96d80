using System;
using Xamarin.Forms;

namespace BrabeBex.Controls
{
    /// <summary>
    /// A DatePicker that can hold no date: NullableDate is null until a date is picked, and the
    /// picker then shows blank.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).ShowDate());

        string _format;

        public NullableDatePicker()
        {
            DateSelected += (sender, e) => NullableDate = e.NewDate;
            ShowDate();
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        void ShowDate()
        {
            if (NullableDate.HasValue)
            {
                Format = _format ?? Format;
                Date = NullableDate.Value;
            }
            else
            {
                _format = _format ?? Format;
                Format = " ";
            }
        }
    }
}

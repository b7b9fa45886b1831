/*
 * A binding converter between a TimeSpan and its length in seconds as a double. Convert throws
 * unless the target type is double.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WelriRa
{
    public class TimeSpanToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(double))
                throw new InvalidOperationException("target type must be of double");
            return ((TimeSpan)value).TotalSeconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The input is multiplied by 10,000,000 ticks, the number in a second, so 1.5
            // becomes 1.5 seconds.
            Int64 ticks = (Int64)(((double)value)*TimeSpan.TicksPerSecond);
            // The cast above truncates toward zero, so any part smaller than one tick is lost.
            return new TimeSpan(ticks);
        }
    }
}

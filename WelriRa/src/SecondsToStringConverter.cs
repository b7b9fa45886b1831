/*
 * Two WPF value converters show a time as minutes and seconds, such as "2:05.500", and parse that
 * text back. The seconds converter does the real work. The milliseconds converter divides by 1000
 * before formatting, and on the way back it uses the seconds parser and multiplies by 1000.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WelriRa
{
    public class MillisecondsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double time = (double)value / 1000;

            string result = "";
        
            // The sign is written once and the magnitude formatted, so -125.5 seconds becomes
            // "-2:05.500".
            if (time < 0) 
            { 
                result += "-";
                time = -time;
            }

            result += Math.Truncate(time / 60) + ":";
            // time % 60 keeps the fraction, and "00.000" pads to two whole digits and three
            // decimals, so 5.5 shows as 05.500. Both string.Format here and double.Parse below use
            // the current thread culture, not the culture argument.
            result += string.Format("{0:" + "00.000" + "}", time % 60);

            return result;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // targetType is passed through, so it must be double or the seconds converter throws.
            return (double)new SecondsToStringConverter().ConvertBack(value, targetType, parameter, culture) * 1000;
        }
    }

    public class SecondsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double time = (double)value;

            string result = "";

            if (time < 0)
            {
                result += "-";
                time = -time;
            }

            result += Math.Truncate(time / 60) + ":";
            result += string.Format("{0:" + "00.000" + "}", time % 60);

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(double))
                throw new InvalidOperationException("target type must be of double");
            string text = ((string)value).Trim();
            bool negative = text.StartsWith("-");
            if (negative)
                text = text.Substring(1);
            int colon = text.IndexOf(':');
            // Text without a colon makes IndexOf return -1, and Substring then throws. "2:05.5"
            // parses to 2 * 60 + 5.5 = 125.5.
            double seconds = double.Parse(text.Substring(0, colon)) * 60 + double.Parse(text.Substring(colon + 1));
            return negative ? -seconds : seconds;
        }
    }
}

/*
 * Two WPF value converters for data bindings: one flips a Boolean in both directions, and the
 * other maps true to Visibility.Hidden and false to Visibility.Visible. Any value that is not a
 * Boolean passes through unchanged, so a null or string source reaches the target as it is.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace WelriRa
{
    class NegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Boolean)
            {
                return !(Boolean)value;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Boolean)
            {
                return !(Boolean)value;
            }
            return value;
        }
    }

    class HiddenConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Boolean)
            {
                // Hidden, unlike Collapsed, keeps the element's layout space reserved while it is
                // invisible.
                if ((Boolean)value)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Boolean)
            {
                if ((Boolean)value)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            return value;
        }
    }
}

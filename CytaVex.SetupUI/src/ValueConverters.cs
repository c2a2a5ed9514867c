/*
 * Two WPF binding converters that negate a boolean, one producing a bool and one a Visibility.
 * Each offers a shared Instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CytaVex.SetupUI
{
    public sealed class InverseBool : IValueConverter
    {
        public static readonly InverseBool Instance = new InverseBool();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool flag && flag);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool flag && flag);
    }

    public sealed class InverseBoolToVis : IValueConverter
    {
        public static readonly InverseBoolToVis Instance = new InverseBoolToVis();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value is bool flag && flag ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}

/*
 * Two-way binding converter between a long byte count and readable size text. It hands both
 * directions to the SizeHelper extension methods, and a source of another type throws on the cast.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SwiftHub.Utils.Converters;

class FormatBytesConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return ((long)value).FormatSize();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return ((string)value).ParseSize();
    }
}

/*
 * One-way converter that turns a decimal price into display text. A zero price gives a fixed free
 * label, other prices are formatted by CurrencyHelper in the current user's currency, and any
 * non-decimal value becomes an empty string.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.AppDefault;

namespace SwiftHub.Utils.Converters;

/// <summary>
/// The attribute only declares the types for tooling; the pattern match below is what actually
/// checks the input.
/// </summary>
[ValueConversion(typeof(decimal), typeof(string))]
public class FormatPriceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is decimal price)
        {
            if (price == decimal.Zero)
            {
                return "Бесплатно";
            }
            
            // This may trigger a blocking rates download the first time a non-RUB currency is
            // formatted.
            return CurrencyHelper.FormatPrice(price, AppDefault.AppDefault.User.Currency);
        }

        return string.Empty;
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return DependencyProperty.UnsetValue;
    }
}

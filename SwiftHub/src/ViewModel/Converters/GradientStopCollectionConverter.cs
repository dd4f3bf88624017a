/*
 * Converts an observable list of GradientStop into the GradientStopCollection that WPF gradient
 * brushes take, copying the stops in order. Any other value gives null, and converting back
 * throws.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SwiftHub.ViewModel.Converters;

public class GradientStopCollectionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is ObservableCollection<GradientStop> gradientStops)
        {
            // A new collection is built on every conversion, so each change notification for the
            // source yields a fresh set of stops.
            var gradientStopCollection = new GradientStopCollection();
            foreach (var stop in gradientStops)
            {
                // The stop objects themselves are added, not copies of them.
                gradientStopCollection.Add(stop);
            }

            return gradientStopCollection;
        }

        return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException("ConvertBack is not supported.");
    }
}

/*
 * A WPF value converter that colours a quantity red when it parses as an integer below 10.
 * Anything else, including null or non-numeric input, gets black.
 */
using System;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Data;

namespace ValbeRio
{
    public class QuantityToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Zero and negatives also count as below 10. For example, "7" or "-2" give red, while
            // "10" or "abc" give black.
            if (int.TryParse(value?.ToString(), out int quantity))
            {
                if (quantity < 10)
                {
                    return Brushes.Red;
                }
            }

            return Brushes.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * One-way binding converter that wraps a boxed Color in a new SolidColorBrush and returns null for
 * null input; converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace RennoTro
{
    /// <summary>
    /// Converter that converts a solid color to a SolidColorBrush
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value != null)
                return new SolidColorBrush((Color)value);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Maps a bound value to an application-wide brush by looking up the resource named by its text
 * plus "Brush", so value Food looks up key FoodBrush; a missing key returns the fixed default
 * brush.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace RennoTro.Converters
{
    public class PushpinTypeBrushConverter : IValueConverter
    {
        /// <summary>
        /// One static instance is returned for every missed lookup, so changing it affects all of
        /// those bindings.
        /// </summary>
        public static Brush DefaultBrush = new SolidColorBrush(Color.FromArgb(255, 55, 132, 223));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var resourceKey = string.Format("{0}Brush", value);
            var resourceObject = Application.Current.Resources[resourceKey] ?? DefaultBrush;
            return resourceObject;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           throw new NotSupportedException();
        }
    }
}

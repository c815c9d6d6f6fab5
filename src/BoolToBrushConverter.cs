/*
 * Maps a bool to a fill brush: true gives dark red and false gives yellow. ConvertBack always
 * returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace RealtimeStockReader
{
    public class BoolToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            // The cast throws if the bound value is null or not a bool.
            bool downwards = (bool)value;

            if (downwards)
            {
                return new SolidColorBrush(Color.FromRgb(200, 0, 0));
            }
            return new SolidColorBrush(Color.FromRgb(200, 200, 000));
            
        }

        public object ConvertBack(object value, Type typeTarget, object param, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BelbeVo.UI.Controls
{
    /// <summary>
    /// Turns the "RRGGBB" strings the view models hold (initials badges, conversation colours)
    /// into a brush for the views. An empty or unreadable value gives no brush.
    /// </summary>
    public class RgbToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string rgb || string.IsNullOrWhiteSpace(rgb))
            {
                return DependencyProperty.UnsetValue;
            }

            try
            {
                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(rgb.StartsWith("#") ? rgb : "#" + rgb));
            }
            catch (FormatException)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

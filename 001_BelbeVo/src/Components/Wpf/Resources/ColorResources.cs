using System.Windows;
using System.Windows.Media;

namespace BelbeVo.Components.Wpf.Resources
{
    /// <summary>
    /// The application's skin colours (Resources/Styles/Colors-*.xaml) by key.
    /// </summary>
    public static class ColorResources
    {
        /// <summary>
        /// A solid brush gives its colour; a missing key gives transparent black.
        /// </summary>
        public static Color Get(string key)
        {
            return Application.Current?.TryFindResource(key) switch
            {
                Color color => color,
                SolidColorBrush brush => brush.Color,
                _ => default
            };
        }
    }
}

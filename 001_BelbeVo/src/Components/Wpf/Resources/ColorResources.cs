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
        /// A missing key gives transparent black.
        /// </summary>
        public static Color Get(string key)
        {
            return Application.Current?.TryFindResource(key) is Color color ? color : default;
        }
    }
}

using System.Windows;

namespace BelbeVo.Components.Wpf.Resources
{
    /// <summary>
    /// The application's localized strings (Resources/Strings/Strings*.xaml) by key.
    /// </summary>
    public static class StringResources
    {
        /// <summary>
        /// A missing key, or no running application, gives the key itself, so the gap shows in
        /// the UI without failing.
        /// </summary>
        public static string Get(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}

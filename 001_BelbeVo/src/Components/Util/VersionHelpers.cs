using System.Windows;
using IntercomLib.Communication;
using BelbeVo.Components.Wpf.Resources;

namespace BelbeVo.Components.Util
{
    /// <summary>
    /// <para>
    /// Used to do version-bounded checks.
    /// </para>
    /// </summary>
    public static class VersionHelpers
    {
        /// <summary>
        /// <para>
        /// Checks if android application is larger of equal to required version.
        /// </para>
        /// </summary>
        /// <param name="remoteDevice">Connected remote device.</param>
        /// <param name="requiredMajorVersion">Required MAJOR version.</param>
        /// <param name="requiredMinorVersion">Required MINOR version.</param>
        public static bool CheckRemoteVersion(ConnectedRemoteDeviceInfo remoteDevice, int requiredMajorVersion, int requiredMinorVersion)
        {
            // Packs major and minor into one comparable number, so 2.15 becomes 2015. This stays
            // ordered only while the minor version is below 1000.
            var remoteVersion = remoteDevice.AppMajorVersion * 1000 + remoteDevice.AppMinorVersion;
            var requiredVersion = requiredMajorVersion * 1000 + requiredMinorVersion;

            // An equal version passes, so the required version itself counts as supported.
            return remoteVersion >= requiredVersion;
        }

        /// <summary>
        /// <para>
        /// When a version requirement is missing, display this dialog.
        /// </para>
        /// </summary>
        public static void ShowRequiredVersionFeatureDialog(int requiredMajorVersion, int requiredMinorVersion)
        {
            // The version, as "major.minor", fills the {0} slot of the localized text. This dialog
            // uses the Hand icon, and the problematic-version dialog uses Exclamation.
            MessageBox.Show(string.Format(StringResources.Get("ShowRequiredVersionFeatureDialog-Text"), string.Format("{0}.{1}", requiredMajorVersion, requiredMinorVersion)), StringResources.Get("ShowRequiredVersionFeatureDialog-Caption"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// <para>
        /// When a version is problematic, display this dialog.
        /// </para>
        /// </summary>
        public static void ShowProblematicVersionFeatureDialog(int requiredMajorVersion, int requiredMinorVersion)
        {
            MessageBox.Show(string.Format(StringResources.Get("ShowProblematicVersionFeatureDialog-Text"), string.Format("{0}.{1}", requiredMajorVersion, requiredMinorVersion)), StringResources.Get("ShowProblematicVersionFeatureDialog-Caption"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}

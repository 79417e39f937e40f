/*
 * Maps each feature to the lowest BeldeRix version that supports it, and checks a given version
 * against that minimum. A caller can use ShowCompatibilityError to tell the user when the check
 * fails; it shows a modal OK box with the Hand icon and localized text.
 */
using System;
using BelbeVo.Components.Wpf.Resources;

namespace BelbeVo.Components.Service
{
    public static class BeldeRixCompatibility
    {
        public enum CompatibilityFeature
        {
            PhoneContactsAndGroups,
            ScheduleMessages,
            RemoteConversationSearch,
        }

        public static BeldeRixVersion GetMinCompatibleVersion(CompatibilityFeature feature)
        {
            // A value outside the three listed features, such as an integer cast to the enum,
            // throws NotImplementedException, and IsCompatible passes that exception on.
            return feature switch
            {
                CompatibilityFeature.PhoneContactsAndGroups => BeldeRixVersions.V1_7,
                CompatibilityFeature.ScheduleMessages => BeldeRixVersions.V1_10,
                CompatibilityFeature.RemoteConversationSearch => BeldeRixVersions.V1_11,
                _ => throw new NotImplementedException()
            };
        }

        public static bool IsCompatible(BeldeRixVersion version, CompatibilityFeature feature)
        {
            // Uses BeldeRixVersion's >= comparison. For example, V1_10 passes for
            // ScheduleMessages, but fails for RemoteConversationSearch, whose minimum is V1_11.
            return version >= GetMinCompatibleVersion(feature);
        }

        public static void ShowCompatibilityError()
        {
            global::System.Windows.MessageBox.Show(
                StringResources.Get("ShowRequiredVersionFeatureDialog-Text"),
                StringResources.Get("ShowRequiredVersionFeatureDialog-Caption"),
                global::System.Windows.MessageBoxButton.OK,
                global::System.Windows.MessageBoxImage.Hand
            );
        }
    }
}

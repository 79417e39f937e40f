using System;
using BelbeVo.Components.Service;
using BelbeVo.Components.Wpf.Resources;

namespace BelbeVo
{
    /// <summary>
    /// A set of constants used in BeldeRix.
    /// </summary>
    public static class BeldeRixConstants
    {
        /// <summary>
        /// Maximum number of text characters for a message when using free version.
        /// </summary>
        public const int FreeVersionMaxComposeMessageTextLimit = 80;

        /// <summary>
        /// Maximum number of recipients when using free version.
        /// </summary>
        public const int FreeVersionMaxRecipientsLimit = 10;

        /// <summary>
        /// Parameter in hello message - state of device.
        /// </summary>
        public const string HelloParameterIsUnlocked = "IsUnlocked";

        /// <summary>
        /// Parameter in hello message - remote log.
        /// </summary>
        public const string HelloParameterLogRemote = "LogRemote";

        /// <summary>
        /// Parameter in hello message - device information.
        /// </summary>
        public const string HelloParameterDeviceInfo = "DeviceInfo";

        /// <summary>
        /// Parameter in hello message - active subscriptions support.
        /// </summary>
        public const string HelloParameterActiveSubscriptionsSupported = "ActiveSubscriptionsSupported";

        /// <summary>
        /// Default value for throttling delay in seconds (TDI).
        /// </summary>
        public const int ThrottlingDelayDefaultValue = 2;

        /// <summary>
        /// Number of notifications to keep in notification history.
        /// </summary>
        public const int MaxNotificationsInHistory = 20;

        /// <summary>
        /// App name used by Bluetooth service.
        /// </summary>
        public const string CommunicationServiceAppName = "BeldeRix";

        /// <summary>
        /// BeldeRix Bluetooth Service Class Id.
        /// </summary>
        public const string BeldeRixBluetoothServiceClassId = "CF8A701B-F2A3-4102-AD01-D4EC381E4513";
        
        /// <summary>
        /// The number of max messages to query in conversation list.
        /// </summary>
        public const int ConversationListInitMaxMessages = 25;

        /// <summary>
        /// BeldeRix API v1 URL base.
        /// </summary>
        public const string BeldeRixApiV1UrlPrefix = "https://api.messaging-app.example/v1/";
        
        /// <summary>
        /// Application download page link.
        /// </summary>
        public const string BeldeRixDownloadFwUrl = "https://www.messaging-app.example/fw?id=download";
        
        /// <summary>
        /// BeldeRix connection types guide page link.
        /// </summary>
        public const string BeldeRixConnectionTypesLearnMoreFwUrl = "https://www.messaging-app.example/fw?id=connection-types";
        
        /// <summary>
        /// Free version upgrade page link.
        /// </summary>
        public const string BeldeRixFreeVersionUpgradeFwUrl = "https://www.messaging-app.example/fw?id=free-version-upgrade";
        
        /// <summary>
        /// BeldeRix help page.
        /// </summary>
        public const string BeldeRixHelpFwUrl = "https://www.messaging-app.example/fw?id=help";
        
        /// <summary>
        /// BeldeRix message scheduling guide link.
        /// </summary>
        public const string BeldeRixMessageSchedulingInfoFwUrl = "https://www.messaging-app.example/fw?id=msg-scheduling";

        /// <summary>
        /// BeldeRix feedback page.
        /// </summary>
        public const string BeldeRixFeedbackFwUrl = "https://www.messaging-app.example/fw?id=feedback";

        /// <summary>
        /// App version.
        /// </summary>
        public static BeldeRixVersion AppVersion { get; }

        /// <summary>
        /// Free version limitation text.
        /// </summary>
        public static string FreeVersionLimitationText => string.Format(StringResources.Get("Notifications-FreeVersionLimitation"), FreeVersionMaxComposeMessageTextLimit, FreeVersionMaxRecipientsLimit);

        /// <summary>
        /// Static constructor for static constants initialization.
        /// </summary>
        static BeldeRixConstants()
        {
            // A static constructor that throws would make every later use of this class fail. Any
            // failure to read or parse the version therefore falls back to a default instead.
            try
            {
                // Extract version.
                var sVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                AppVersion = BeldeRixVersion.From(int.Parse(sVersion.Split('.')[0]), int.Parse(sVersion.Split('.')[1]),
                    int.Parse(sVersion.Split('.')[2]), int.Parse(sVersion.Split('.')[3]));
            }
            catch (Exception)
            {
                // With this fallback, AppVersion is never left unset after static initialisation.
                AppVersion = BeldeRixVersion.Default();
            }
        }
    }
}

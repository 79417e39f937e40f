/*
 * Connects the desktop UI to a paired phone. The constructor opens the local SQLite store and
 * builds the repository factories, the view-model providers, the object factory and the
 * communication service, in that order. Outgoing requests are turned into command objects and
 * queued on the communication service, and most of them are dropped when no device is connected.
 * Incoming data is written through the providers, raises the change events and can show a toast.
 * State shared across calls includes the search-service registry under its own lock, the
 * per-conversation refresh nonces, and the active conversation view model guarded by its
 * provider's sync root.
 */
using IntercomLib.Communication;
using IntercomLib.Communication.Service;
using IntercomLib.Data;
using IntercomLib.Data.Entity;
using IntercomLib.Data.Repository.Sql;
using IntercomLib.Objects.Commands;
using IntercomLib.Objects.Data;
using IntercomLib.Objects.Factory;
using IntercomLib.Objects.Serialization;
using IntercomLib.Objects.Serialization.Xml;
using LogLib;
using Microsoft.Toolkit.Uwp.Notifications;
using PhoneNumbers;
using BelbeVo.Components.Config;
using BelbeVo.Components.Data;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Entities;
using BelbeVo.Components.Data.Provider;
using BelbeVo.Components.Data.Repository.Interfaces;
using BelbeVo.Components.Data.Repository.Sql;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Icl;
using BelbeVo.Components.Icl.Commands;
using BelbeVo.Components.Icl.Commands.Factory;
using BelbeVo.Components.Icl.Data;
using BelbeVo.Components.Icl.Data.Factory;
using BelbeVo.Components.Icl.Data.Messaging;
using BelbeVo.Components.Icl.SearchService;
using BelbeVo.Components.Licensing;
using BelbeVo.Components.System;
using BelbeVo.Components.System.Notifications;
using BelbeVo.Components.Telephony;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf.Controls.FormattedTextBlock;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Controls.Conversations;
using BelbeVo.UI.Controls.Conversations.ViewModel;
using BelbeVo.UI.Windows.Options;
using IntercomLib.Data.Repository;
using IntercomLib.Data.Repository.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static BelbeVo.Extensions.ColorExtensions;
using static LogLib.Log;

namespace BelbeVo.Components.Service
{
    /// <summary>
    /// Central service for one desktop session. Both repository factories share a single SQLite
    /// connection that the constructor opens. Several providers and the command creators receive
    /// this instance back.
    /// </summary>
    public class BeldeRixService
    {
        /// <summary>
        /// Source tag passed to every log call in this class.
        /// </summary>
        private const string Tag = "BeldeRixService";
        
        /// <summary>
        /// Repositories for conversations, messages, addresses, search cache and device options. It
        /// is built on the same connection as the factory below.
        /// </summary>
        private readonly IBeldeRixRepositoryFactory _beldeRixRepositoryFactory;
        /// <summary>
        /// Repositories for metadata and registered devices. The communication service receives
        /// this factory too.
        /// </summary>
        private readonly IIclRepositoryFactory _iclRepositoryFactory;

        /// <summary>
        /// Carries the Android conversation id and the list item's initials colour. It is raised
        /// only by RequestInitConversationByAndroidConversationId, after its connection, device and
        /// lookup checks pass.
        /// </summary>
        public event EventHandler<(long, string)> OnInitConversationByAndroidConversationIdRequested;
        /// <summary>
        /// Relays log entries that LogRemoteLogMessage receives, unchanged, to any subscriber.
        /// </summary>
        public event EventHandler<Icl.Commands.LogMessageReceivedEventArgs> OnLogMessageReceived;
        /// <summary>
        /// Raised only through NotifyConversationMessagesChanged, which never fires it with a null
        /// or empty id list.
        /// </summary>
        public event EventHandler<ConversationMessagesChangedEventArgs> ConversationMessagesChanged;

        /// <summary>
        /// Created in the constructor from the conversation and canonical address repositories. Its
        /// selection drives RemoveConversationByAndroidConversationId.
        /// </summary>
        public ConversationListDataViewModelProvider ConversationListDataViewModelProvider { get; }
        /// <summary>
        /// Holds the active conversation view model. Many methods here read its
        /// AndroidConversationId, where -1 marks a desktop-started conversation without an Android
        /// id.
        /// </summary>
        public ConversationMessagesDataViewModelProvider ConversationMessagesDataViewModelProvider { get; }
        /// <summary>
        /// The contact selection is consulted when the selected conversation is removed.
        /// </summary>
        public ContactListDataViewModelProvider ContactListDataViewModelProvider { get; }
        /// <summary>
        /// Filled on connect and refresh through InitCallLog, and emptied on disconnect.
        /// </summary>
        public CallLogDataViewModelProvider CallLogDataViewModelProvider { get; }
        /// <summary>
        /// Wraps the cached message search repository from the shared factory.
        /// </summary>
        public CachedMessageSearchDataViewModelProvider CachedMessageSearchDataViewModelProvider { get; }

        /// <summary>
        /// Set once in the constructor. Its ConnectionState is the gate checked by most request and
        /// update methods below.
        /// </summary>
        public IclCommunicationService CommunicationService { get; }
        /// <summary>
        /// Built over the same metadata repository as the MetadataValues instance that supplies the
        /// device guid and name.
        /// </summary>
        public BeldeRixMetadataValues BeldeRixMetadataValues { get; }

        /// <summary>
        /// Evaluates to false when the communication service is null or in any state other than
        /// Connected.
        /// </summary>
        public bool IsRemoteDeviceConnected =>
            this.CommunicationService?.ConnectionState == RemoteDeviceConnectionState.Connected;

        /// <summary>
        /// Loaded straight from the options section in the constructor, so the property setter does
        /// not write anything at startup.
        /// </summary>
        private bool _isTipsEnabled;

        /// <summary>
        /// Setting a new value updates the field and then writes the whole config file. Reading it
        /// never touches the config.
        /// </summary>
        public bool IsTipsEnabled
        {
            get => _isTipsEnabled;
            set
            {
                // Assigning the current value returns here, so repeated assignments cause no
                // config writes.
                if (_isTipsEnabled == value)
                {
                    return;
                }

                // The field changes before the write. If persisting fails, the in-memory value
                // stays changed and the error is only logged.
                _isTipsEnabled = value;

                try
                {
                    // GetOptionsConfig returns the live section, so changing it and then calling
                    // WriteConfig saves the new value with the rest of the config.
                    GetOptionsConfig().IsTipsEnabled = value;
                    App.BeldeRixConfig.WriteConfig();
                }
                catch (Exception e)
                {
                    LogLib.Log.E(Tag, $"Failed to persist IsTipsEnabled={value} to config.", e);
                }
            }
        }
        /// <summary>
        /// Null until SetMessageNotifications runs. The clear and notify calls therefore use
        /// null-conditional access.
        /// </summary>
        public IToastNotificationHandler ToastNotificationHandler { get; private set; }
        /// <summary>
        /// Disabled blocks toasts in AddOrUpdateConversationMessage. Any other level is handed to
        /// the toast builder's Build.
        /// </summary>
        public MessageNotificationLevel MessageNotificationLevel { get; set; }
        /// <summary>
        /// Receives a built status on Connected and null on Disconnected, both from the
        /// connection-state handler in the constructor.
        /// </summary>
        public event Action<RemoteDeviceStatus> RemoteDeviceStatusChanged;

        /// <summary>
        /// Raises RemoteDeviceStatusChanged on the calling thread. Null signals that no device is
        /// connected.
        /// </summary>
        internal void NotifyRemoteDeviceStatusChanged(RemoteDeviceStatus remoteDeviceStatus)
        {
            RemoteDeviceStatusChanged?.Invoke(remoteDeviceStatus);
        }

        /// <summary>
        /// The connected phone's status from what it reported in its hello and the device's stored
        /// options. The licence type is the one the phone reports under IsUnlocked; without a
        /// report it is Free.
        /// </summary>
        private RemoteDeviceStatus GetRemoteDeviceStatus(ConnectedRemoteDeviceInfo remoteDeviceInfo)
        {
            // Copying to an array allows repeated lookups. A null device info or null parameter
            // list gives an empty array, so every value below falls back to its default.
            HelloParameter[] helloParameters = remoteDeviceInfo?.HelloParameters?.ToArray() ?? Array.Empty<HelloParameter>();
            // Returns the value of the first parameter with the given key, or null when the key is
            // absent. Duplicate keys resolve to the first occurrence.
            string GetHelloValue(string key) => helloParameters.FirstOrDefault(x => x.Key == key)?.Value;

            // Read once and tested two ways below. "1" counts as true, and so does any text that
            // bool.TryParse reads as true, such as "True" or "true". Null, "0" or "false" give
            // false.
            string activeSubscriptionsSupported = GetHelloValue(BeldeRixConstants.HelloParameterActiveSubscriptionsSupported);

            // Enum.TryParse accepts member names and numeric text. IsDefined then rejects numbers
            // that match no member: "999" parses, fails IsDefined, and falls back to Free. A
            // missing parameter also gives Free.
            return new RemoteDeviceStatus
            {
                LicenseType = Enum.TryParse(GetHelloValue(BeldeRixConstants.HelloParameterIsUnlocked), out BeldeRixLicenseType licenseType) &&
                              Enum.IsDefined(licenseType)
                    ? licenseType
                    : BeldeRixLicenseType.Free,
                ActiveSubscriptionsSupported = activeSubscriptionsSupported == "1" ||
                                               (bool.TryParse(activeSubscriptionsSupported, out bool supported) && supported),
                ActiveSubscriptions = Array.Empty<ActiveSubscriptionInfo>(),
                RegisteredDeviceOptions = remoteDeviceInfo == null
                    ? new RegisteredDeviceOptions()
                    : GetRegisteredDeviceOptions(remoteDeviceInfo.RegisteredDeviceId)
            };
        }
        
        /// <summary>
        /// The order of steps matters. The database and factories must exist before the providers
        /// that take their repositories. The object factory must exist before the communication
        /// service that serializes with it. The state handler is attached last, after every
        /// provider it touches exists.
        /// </summary>
        public BeldeRixService(HelloParameters helloParameters)
        {
            LogLib.Log.D(Tag, () => "BeldeRixService init");

            try
            {
                // The database file sits in the app's local data folder under a fixed file name.
                string appLocalAppDataFolder = BeldeRixEnvironment.GetAppLocalAppDataFolder();
                string dbFileName = Path.Combine(appLocalAppDataFolder, "dsmsdb.dat");

                LogLib.Log.D(Tag, () => $"Database file: " + dbFileName);

                // The folder is created first because SQLite creates the file but not missing
                // directories.
                if (Directory.Exists(appLocalAppDataFolder) == false)
                {
                    LogLib.Log.D(Tag, () => "Database file path does not exist, creating");
                    Directory.CreateDirectory(appLocalAppDataFolder);
                }
                // A single context is opened, and its Connection is handed to both factories, so
                // all repositories share it.
                var valrevioSqliteContext = new BeldeRixSqliteContext(dbFileName);

                _beldeRixRepositoryFactory = new
                    BeldeRixSqlSingletonRepositoryFactory(valrevioSqliteContext.Connection);
                _iclRepositoryFactory = new IclSqlSingletonRepositoryFactory(valrevioSqliteContext.Connection);
            }
            catch (Exception e)
            {
                // Any failure while opening storage is logged and rethrown, so the service is
                // never constructed without its repositories.
                LogLib.Log.E(Tag, e);
                throw;
            }

            // The list provider gets this service as well as its repositories.
            this.ConversationListDataViewModelProvider = new ConversationListDataViewModelProvider(
                _beldeRixRepositoryFactory.SmsMmsConversationsRepository, 
                _beldeRixRepositoryFactory.CanonicalAddressesRepository, 
                this);
            
            // Options are read once here. UpdateOptionsConfig later refreshes only keep-alive and
            // the text parser. Bubble colouring and the other values set below stay as read at
            // construction.
            OptionsConfigSection optionsConfig =
                App.BeldeRixConfig.GetConfigSection<OptionsConfigSection>(OptionsConfigSection.SectionName);
            
            // The backing field is assigned directly to bypass the setter's change check and
            // config write.
            _isTipsEnabled = optionsConfig.IsTipsEnabled;

            // Theme colours are converted to hex strings once at construction. The parser flags
            // for URL and e-mail link extraction come from the same options section.
            this.ConversationMessagesDataViewModelProvider = new ConversationMessagesDataViewModelProvider(
                _beldeRixRepositoryFactory.SmsMmsConversationsRepository, 
                _beldeRixRepositoryFactory.SmsMmsMessagesRepository, 
                this)
            {
                SpeechBubbleReceivedBackgroundRgb =
                    ColorResources.Get("ColorSpeechBubbleReceivedBackground").ToHexString(),
                SpeechBubbleReceivedForegroundRgb =
                    ColorResources.Get("ColorSpeechBubbleReceivedForeground").ToHexString(),
                SpeechBubbleSentBackgroundRgb = ColorResources.Get("ColorSpeechBubbleSentBackground")
                    .ToHexString(),
                SpeechBubbleSentForegroundRgb = ColorResources.Get("ColorSpeechBubbleSentForeground")
                    .ToHexString(),
                HyperlinkForegroundRgb = ColorResources.Get("ColorHyperlinkForeground").ToHexString(),
                BadgeForegroundRgb = ColorResources.Get("ColorBadgeText").ToHexString(),
                SpeechBubbleUseConversationBackground = optionsConfig.UseColorSpeechBubbles,
                FormattedTextBlockParser = new ConversationListItemTextBlockParser(
                    new ConversationListItemTextBlockParserOptions { ExtractUrls = optionsConfig.IsExtractUrlLinksEnabled, ExtractEmails = optionsConfig.IsExtractEmailLinksEnabled })
            };

            // Created without repositories, unlike the conversation providers above.
            this.ContactListDataViewModelProvider = new ContactListDataViewModelProvider();
            this.CallLogDataViewModelProvider = new CallLogDataViewModelProvider(this);
            this.CachedMessageSearchDataViewModelProvider = new CachedMessageSearchDataViewModelProvider(_beldeRixRepositoryFactory.CachedMessageSearchRepository);

            // Element kinds are mapped to creators. The command and command-result creators
            // receive this service instance, and plain data objects have a creator of their own.
            IclObjectFactory objectFactory = new IclObjectFactory();
            objectFactory.RegisterObjectCreator("IclCommand", new BeldeRixCommandCreator(this));
            objectFactory.RegisterObjectCreator("IclCommandResult", new BeldeRixCommandResultCreator(this));
            objectFactory.RegisterObjectCreator("IclData", new BeldeRixDataObjectCreator());

            // Supplies the device guid and name that identify this desktop to the phone in the
            // communication service below.
            MetadataValues iclMetadataValues = new MetadataValues(_iclRepositoryFactory.MetadataRepository);
            this.BeldeRixMetadataValues = new BeldeRixMetadataValues(_iclRepositoryFactory.MetadataRepository);

            // App name, version, device identity, Bluetooth service class id and hello parameters
            // are fixed for the service's lifetime. The XML serializer wraps property values in
            // CDATA.
            this.CommunicationService = new IclCommunicationService(
                BeldeRixConstants.CommunicationServiceAppName,
                BeldeRixConstants.AppVersion.Major,
                BeldeRixConstants.AppVersion.Minor,
                iclMetadataValues.DeviceGuid,
                iclMetadataValues.DeviceName,
                BeldeRixConstants.BeldeRixBluetoothServiceClassId,
                helloParameters,
                new IclObjectXmlSerializer(objectFactory, PropertyValueEncoding.WrapWithCData),
                _iclRepositoryFactory
            );

            // The stored keep-alive option holds from the start, not only after the options
            // window is confirmed (UpdateOptionsConfig).
            this.CommunicationService.SetKeepAliveEnabled(optionsConfig.IsKeepAliveEnabled);

            // Handle device connection state changes
            this.CommunicationService.RemoteDeviceConnectionStateChanged += async (_, e) =>
            {
                // Connected clears old toasts and publishes the phone's status. FailedToConnect
                // drops every registered search service and clears toasts. Disconnected publishes
                // a null status and disposes the providers' data. Any other state is ignored.
                switch (e.RemoteDeviceConnectionState)
                {
                    case RemoteDeviceConnectionState.Connected:
                        // Clear toast notifications
                        this.ToastNotificationHandler?.ClearNotificationHistory();
                        NotifyRemoteDeviceStatusChanged(GetRemoteDeviceStatus(e.RemoteDeviceInfo));
                        break;
                    case RemoteDeviceConnectionState.FailedToConnect:
                        // Takes the same lock as register and unregister, so clearing cannot
                        // interleave with them.
                        lock (_remoteSearchServicesLock)
                        {
                            _remoteSearchServices.Clear();
                        }
                        // Clear toast notifications
                        this.ToastNotificationHandler?.ClearNotificationHistory();
                        break;
                    case RemoteDeviceConnectionState.Disconnected:
                        // The null status is published before disposal starts, so listeners learn
                        // of the disconnect first.
                        NotifyRemoteDeviceStatusChanged(null);
                        // Dispose data view model providers
                        await DisposeDataViewModelProvidersAsync();
                        break;
                }
            };
        }

        #region Remote search service (when Contacts or MessageComposer services are initiated from Android)
        /// <summary>
        /// Keyed by service id. Every access goes through _remoteSearchServicesLock, and readers
        /// work on array snapshots taken under it.
        /// </summary>
        private readonly Dictionary<string, IRemoteSearchService> _remoteSearchServices = new Dictionary<string, IRemoteSearchService>();
        /// <summary>
        /// Guards the dictionary above. It is held only for short add, remove, clear and copy
        /// operations, never while calling into a service.
        /// </summary>
        private readonly object _remoteSearchServicesLock = new object();
        #endregion

        /// <summary>
        /// Keeps one counter per Android conversation. RequestConversationMessagesUpdate advances
        /// it, and AddOrUpdateConversationMessages compares batches against it.
        /// </summary>
        private readonly ConversationRefreshNonceTracker _refreshNonceTracker = new ConversationRefreshNonceTracker();

        /// <summary>
        /// Starts the communication service first, because connecting needs it running. The
        /// optional reconnect then runs on the thread pool, so the caller's thread is not blocked
        /// by the synchronous connect.
        /// </summary>
        public async Task StartAsync(bool connectToLastConnectedDevice)
        {
            this.CommunicationService.Start();

            if (connectToLastConnectedDevice)
            {
                await Task.Run(this.ConnectLastConnectedDevice);
            }
        }

        /// <summary>
        /// Stops only the communication service. Providers and storage are left as they are.
        /// </summary>
        public void Stop()
        {
            this.CommunicationService.Stop();
        }

        /// <summary>
        /// Asynchronously connect to a remote device.
        /// </summary>
        public async Task<ConnectDeviceResult> ConnectRemoteDeviceAsync(RemoteDevice remoteDevice, bool pairRequest = false)
        {
            // Wraps the synchronous ConnectRemoteDevice on the thread pool. The result and any
            // exception surface through the returned task.
            return await Task.Run(() => this.ConnectRemoteDevice(remoteDevice, pairRequest));
        }

        /// <summary>
        /// Synchronously connect to a remote device.
        /// </summary>
        public ConnectDeviceResult ConnectRemoteDevice(RemoteDevice remoteDevice, bool pairRequest = false)
        {
            // The log text is built lazily, but remoteDevice is still expected to be non-null.
            LogLib.Log.D(Tag, () => $"Connect remote device request (address: {remoteDevice.DeviceAddressGuid})");

            if (this.CommunicationService == null)
            {
                LogLib.Log.E(Tag, "ConnectRemoteDevice: communication service is NULL!");
                // Returns null rather than a result object, so callers must handle null as well as
                // the connection statuses.
                return null;
            }

            ConnectDeviceResult result = this.CommunicationService.ConnectDevice(remoteDevice, pairRequest);

            // A failed or pending connection returns its result without touching the providers.
            if (result.ConnectionStatus != ConnectStatus.Connected)
            {
                return result;
            }

            // After a successful connect, the message view is reset to empty before the list and
            // call log load. ConnectLastConnectedDevice repeats this sequence with the same call
            // log arguments.
            this.ConversationMessagesDataViewModelProvider.InitAsNoConversation();
            this.ConversationListDataViewModelProvider.InitConversationList();
            this.CallLogDataViewModelProvider.InitCallLog(25, 2500);

            return result;
        }

        /// <summary>
        /// Does nothing when no last device is recorded. A failed reconnect is ignored, and its
        /// result is discarded.
        /// </summary>
        public void ConnectLastConnectedDevice()
        {
            if (this.CommunicationService.IsAnyLastConnectedDevice == false)
            {
                return;
            }

            // On success it runs the same three provider initialisations as ConnectRemoteDevice.
            if (CommunicationService.ConnectToLastConnectedDevice().ConnectionStatus == ConnectStatus.Connected)
            {
                this.ConversationMessagesDataViewModelProvider.InitAsNoConversation();
                this.ConversationListDataViewModelProvider.InitConversationList();
                this.CallLogDataViewModelProvider.InitCallLog(25, 2500);
            }
        }

        /// <summary>
        /// Only asks the service to disconnect. Provider cleanup happens later, in the Disconnected
        /// branch of the state handler.
        /// </summary>
        public async Task DisconnectRemoteDevice()
        {
            await CommunicationService.DisconnectDeviceAsync();
        }

        /// <summary>
        /// The message view is reset first. Then the list disposal is awaited, and the contacts and
        /// call log are disposed synchronously.
        /// </summary>
        private async Task DisposeDataViewModelProvidersAsync()
        {
            this.ConversationMessagesDataViewModelProvider.InitAsNoConversation();
            await this.ConversationListDataViewModelProvider.DisposeConversationListAsync();
            this.ContactListDataViewModelProvider.DisposeContactsList();
            this.CallLogDataViewModelProvider.DisposeCallLog();
        }
        
        /// <summary>
        /// Silently ignores calls when not connected. Otherwise the command is only queued, and the
        /// method does not wait for the phone.
        /// </summary>
        public void CallNumber(string phoneNumber)
        {
            LogLib.Log.D(Tag, () => $"Call number request (phoneNumber: " + phoneNumber + ")");

            if (this.CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            // Create command
            CallNumberCommand command = new CallNumberCommand
            {
                PhoneNumber = phoneNumber
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Builds the SMS command from the message text alone and queues it without checking the
        /// connection. MessageId lets the queued command carry the local message's repository id.
        /// ScheduledTo becomes Unix seconds, for example 1970-01-01 00:01 UTC gives 60, and a null
        /// schedule stays null.
        /// </summary>
        public void SendMessage(string[] recipients, ComposedMessageData composedMessageData, long? messageId, DateTimeOffset? scheduledTo, int? customThrottlingDelay, string scAddress, int? subscriptionId)
        {
            SendSmsCommand command = new SendSmsCommand
            {
                MessageId = messageId,
                Body = composedMessageData.MessageText,
                Recipients = recipients,
                CustomThrottlingDelay = customThrottlingDelay,
                ScAddress = scAddress,
                SubscriptionId = subscriptionId,
                ScheduledTo = scheduledTo?.ToUnixTimeSeconds()
            };
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        public async Task RefreshConversationListAsync()
        {
            // The device id is read with null-conditional access, so this log line also works
            // while disconnected.
            LogLib.Log.D(Tag, () => $"Refreshing conversation list (deviceId={this.CommunicationService.ConnectedRemoteDeviceInfo?.RegisteredDeviceId})");

            // The view and the list are emptied before the request, so entries arriving in reply
            // are not mixed with stale ones.
            this.ConversationMessagesDataViewModelProvider.InitAsNoConversation();
            await this.ConversationListDataViewModelProvider.RemoveAllAsync();

            // Compressing the database happens between clearing and requesting. Its failures are
            // swallowed inside CompressDatabase, so the request still goes out.
            this.CompressDatabase();

            // Sends -1 ids, DateTime.MinValue dates and a known count of zero, which tells the
            // phone the desktop currently holds no conversations.
            RequestConversationListUpdate(-1, DateTime.MinValue, 0, -1, DateTime.MinValue);
        }

        /// <summary>
        /// Refreshes the conversation messages of the currently opened/active conversation.
        /// </summary>
        public void RefreshConversationMessages()
        {
            // A null id means no conversation is open. -1 means a desktop-started conversation
            // that Android has not yet assigned.
            var androidConversationId = this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId;

            // In both cases there is nothing on the phone to fetch, so the visible messages are
            // kept.
            if (androidConversationId == null || androidConversationId == -1)
            {
                LogLib.Log.W(Tag, $"No active conversation or new conversation started. Cannot refresh from remote device now");
                return;
            }

            // Remove all existing messages
            this.ConversationMessagesDataViewModelProvider.RemoveAll();

            // Start refresh
            RequestConversationMessagesUpdate(androidConversationId.Value);
        }

        /// <summary>
        /// Increment and return the per-conversation refresh nonce. Called when scheduling
        /// a new refresh/backfill request for a conversation. The nonce will accompany all
        /// messages from that request, which allows late-arriving batches from an older
        /// request (scroll-back, initial sync) do detect they belong to a stale chain and stop
        /// side-effecting the UI.
        /// </summary>
        public long GetNextRefreshNonce(long androidConversationId)
            => _refreshNonceTracker.GetNext(androidConversationId);

        /// <summary>
        /// Current nonce for a conversation, or null if no chain has started. Used by the
        /// batch-processing path to drop stale batches.
        /// </summary>
        public long? GetCurrentRefreshNonce(long androidConversationId)
            => _refreshNonceTracker.GetCurrent(androidConversationId);

        /// <summary>
        /// Removes the list entry and then repairs the selection. A removed active conversation
        /// falls back to the selected contact, or to the empty dashboard when no contact is
        /// selected.
        /// </summary>
        public void RemoveConversationByAndroidConversationId(long androidConversationId)
        {
            // Drop any nonce for this conversation so a later re-add of the same id starts fresh.
            _refreshNonceTracker.Remove(androidConversationId);

            // Removing the item may clear the list selection, which the check below depends on.
            this.ConversationListDataViewModelProvider.RemoveItem(androidConversationId);

            // Update selected conversation if needed
            if (this.ConversationListDataViewModelProvider.ViewModel.SelectedItem == null)
            {
                if (this.ContactListDataViewModelProvider.ViewModel.SelectedItem == null)
                {
                    // We do not have active contact selection. We escape conversation selection (go back to empty dashboard)
                    this.ConversationMessagesDataViewModelProvider.InitAsNoConversation();
                }
                else
                {
                    // Try start new conversation with selected contact address
                    InitOrStartNewConversationByPhoneNumberAndSyncAsync(
                        this.ContactListDataViewModelProvider.ViewModel.SelectedItem.Recipient.Address,
                        this.ContactListDataViewModelProvider.ViewModel.SelectedItem.Recipient.DisplayName,
                        (this.ContactListDataViewModelProvider.ViewModel.SelectedItem.Recipient.DisplayName ??
                         this.ContactListDataViewModelProvider.ViewModel.SelectedItem.Recipient.Address).GenerateBadgeColorHexString());
                }
            }
        }

        /// <summary>
        /// This method initializes conversation by phone number and then reads conversation messages using ICL.
        /// Also it perform synchronization with conversation list data.
        /// </summary>
        private async Task InitOrStartNewConversationByPhoneNumberAndSyncAsync(string phoneNumber, string displayName, string conversationColorRgb)
        {
            // The provider opens an existing conversation for the number or starts a new one,
            // which sets the view model's Android id.
            await this.ConversationMessagesDataViewModelProvider.InitOrStartNewConversationByPhoneNumber(phoneNumber, displayName, conversationColorRgb);

            // Read after the await so it reflects the conversation just opened.
            var androidConversationId = this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId;

            // A new conversation (-1) has nothing on the phone yet, so no update is requested.
            if (androidConversationId == null || androidConversationId == -1)
            {
                return;
            }

            // Uses the same path as RefreshConversationMessages, so the request is sent only when
            // the conversation exists in the repository.
            RequestConversationMessagesUpdate(androidConversationId.Value);
        }

        /// <summary>
        /// Raises ConversationMessagesChanged only when both the message and its conversation
        /// resolve to repository ids. Otherwise the removal stays local to the provider.
        /// </summary>
        public void RemoveConversationMessageByAndroidMessageId(long androidConversationId, long androidMessageId, DataObjectSyncStyle syncStyle = DataObjectSyncStyle.IncrementalSync)
        {
            // Null means the provider held no such message, so there is nothing to announce.
            uint? repositoryMessageId = this.ConversationMessagesDataViewModelProvider.RemoveItem(androidConversationId, androidMessageId);

            if (repositoryMessageId == null)
            {
                return;
            }

            // Can come from the open view model without a database query; otherwise it needs a
            // connection.
            uint? repositoryConversationId = GetConversationRepositoryIdByAndroidConversationId(androidConversationId);

            if (repositoryConversationId == null)
            {
                return;
            }
            
            NotifyConversationMessagesChanged(
                androidConversationId, 
                repositoryConversationId.Value, 
                new[] { repositoryMessageId.Value }, 
                syncStyle);
        }

        /// <summary>
        /// Resolves the Android conversation id, maps it to the repository id, and raises the event
        /// for the single message. The chain stops quietly at the first lookup that finds nothing.
        /// </summary>
        private void NotifyConversationMessageChanged(
            MessageData messageData, 
            ConversationData conversationData, 
            uint messageRepositoryId, 
            DataObjectSyncStyle syncStyle)
        {
            // 0 is the result AddOrUpdateConversationMessage returns when disconnected, so no
            // event is raised for it.
            if (messageRepositoryId == 0)
            {
                return;
            }

            // The message's own conversation id wins, then conversationData's id. The open view's
            // id, below, is the last resort.
            var androidConversationId = messageData.ConversationId ?? conversationData?.Id;

            // All tested incoming messages (from ICL) carried conversation ids, but this shouldn't be enforced:

            if (androidConversationId == null && this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId != null)
            {
                // if ICL didn't provide conversation id maybe we may use the current conversation id from the view model
                androidConversationId = this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId;
            }

            if (androidConversationId == null)
            {
                return;
            }

            // Needed because the event carries both the Android id and the repository id.
            var repositoryConversationId = GetConversationRepositoryIdByAndroidConversationId(androidConversationId.Value);

            if (repositoryConversationId == null)
            {
                return;
            }

            NotifyConversationMessagesChanged(
                androidConversationId.Value, 
                repositoryConversationId.Value,
                new [] { messageRepositoryId }, 
                syncStyle);
        }

        /// <summary>
        /// This method tries to find the repository conversation id by the android conversation id in the underlying repository.
        /// Alternatively it is retrieved from the conversations view model if it is already provided - to reduce DB access.
        /// </summary>
        public uint? GetConversationRepositoryIdByAndroidConversationId(long androidConversationId)
        {
            // try get the repository conversation id by the android conversation id:
            // if we match the view model, then we use it. 
            // Otherwise a DB transaction returns the repository conversation ID.
            if (Equals(this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId, androidConversationId) &&
                this.ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId != null)
            {
                return this.ConversationMessagesDataViewModelProvider.ViewModel.RepositoryConversationId;
            }
            else if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return null;
            }

            SmsMmsConversationEntity conversationEntity = _beldeRixRepositoryFactory.SmsMmsConversationsRepository
                .GetByRegisteredDeviceAndAndroidConversationId(
                    this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    androidConversationId);

            // Null when the conversation is not stored for this device.
            return conversationEntity == null ? null : new uint?(conversationEntity.Id);
        }

        /// <summary>
        /// This method tries to find the repository message id by the android conversation id and android message id in the underlying repository.
        /// </summary>
        public uint? GetConversationMessageRepositoryIdByAndroidMessageId(long androidConversationId, long androidMessageId)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return null;
            }

            SmsMmsMessageEntity messageEntity = this._beldeRixRepositoryFactory.SmsMmsMessagesRepository
                .GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageId(
                    this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    androidConversationId,
                    androidMessageId);

            return messageEntity?.Id;
        }

        /// <summary>
        /// This method tries to find the repository message id by the android conversation id, message type and android message id in the underlying repository.
        /// </summary>
        public uint? GetConversationMessageRepositoryIdByAndroidMessageIdAndMessageType(long androidConversationId, MessageType messageType, long androidMessageId)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return null;
            }

            SmsMmsMessageEntity messageEntity = this._beldeRixRepositoryFactory.SmsMmsMessagesRepository
                .GetConversationMessageByRegisteredDeviceIdAndConversationIdAndMessageIdAndMessageType(
                    this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    androidConversationId, 
                    messageType,
                    androidMessageId);

            return messageEntity?.Id;
        }

        /// <summary>
        /// Raises the event with every id in one call.
        /// </summary>
        public void NotifyConversationMessagesChanged(long androidConversationId, uint conversationRepositoryId, IReadOnlyCollection<uint> messageRepositoryIds, DataObjectSyncStyle syncStyle)
        {
            // A null or empty id list is dropped, so subscribers never receive an empty change
            // set.
            if (messageRepositoryIds == null || messageRepositoryIds.Count == 0)
            {
                return;
            }

            this.ConversationMessagesChanged?.Invoke(
                this, 
                new ConversationMessagesChangedEventArgs(
                    androidConversationId, 
                    conversationRepositoryId,
                    messageRepositoryIds,
                    syncStyle));
        }

        /// <summary>
        /// This method looks for a conversation record in the repository by comparing the newly received addresses to the conversation addresses in the repository.
        /// Separate phone numbers - matches exact telephone number (country code + number)
        /// </summary>
        public SmsMmsConversationEntity GetSmsMmsConversationEntityByAddressMatch(string[] addresses, GetConversationByAddressMatchLookupType lookupType)
        {
            // A null or empty array, or a single empty string, returns null without querying.
            if (addresses == null || addresses.Length == 0 || (addresses.Length == 1 && string.IsNullOrEmpty(addresses[0])))
            {
                return null;
            }

            // More than one address is rejected with an exception, not a null result. Callers
            // passing group conversations must expect it.
            if (addresses.Length > 1)
            {
                throw new Exception($"Cannot perform SMS/MMS conversation lookup by address match: Address match is supported for single address only.");
            }

            ISmsMmsConversationsRepository smsMmsConversationsRepository = _beldeRixRepositoryFactory.SmsMmsConversationsRepository;

            IEnumerable<SmsMmsConversationEntity> conversations;

            // SingleAddressConversations searches all conversations of the device. Any other
            // lookup type searches only conversations that have no Android id yet, meaning
            // desktop-started ones.
            if (lookupType == GetConversationByAddressMatchLookupType.SingleAddressConversations)
            {
                // filter by single address conversations
                conversations = smsMmsConversationsRepository.GetAllByRegisteredDeviceIdOrderByDateDesc(
                        this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId)
                    .Where(x => x.Addresses.Count == 1);
            }
            else
            {
                // filter by conversations that have no Android conversation ID, and also single address conversations
                conversations = smsMmsConversationsRepository
                    .GetAllWithAndroidConversationIdNullByRegisteredDeviceIdOrderByDateDesc(
                        this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId).Where(x => x.Addresses.Count == 1);
            }

            // The query is materialized once, so both passes below read the same list without
            // querying twice.
            SmsMmsConversationEntity[] conversationsArray = conversations as SmsMmsConversationEntity[] ?? conversations.ToArray();

            // simple approach - using straight equals
            SmsMmsConversationEntity conversationEntity = conversationsArray.FirstOrDefault(x => 
                x.Addresses.FirstOrDefault()?.Address == addresses.First());

            if (conversationEntity != null)
            {
                return conversationEntity;
            }

            // more advanced approach - using phone number comparison
            foreach (SmsMmsConversationEntity conversation in conversationsArray)
            {
                // The helper decides equivalence between differently formatted numbers for the
                // same line. Candidates are still tested newest first.
                if (PhoneNumberHelpers.IsPhoneNumberExactOrNsnMatch(addresses.First(), conversation.Addresses.FirstOrDefault()?.Address))
                {
                    return conversation;
                }
            }

            return null;
        }

        /// <summary>
        /// Stores an incoming conversation. When the open view is an unassigned desktop
        /// conversation whose single number matches, it is also upgraded to the Android
        /// conversation. Nothing happens while disconnected.
        /// </summary>
        public void AddOrUpdateConversation(ConversationData conversationData, DataObjectSyncStyle dataObjectSyncType, ConversationsUpdateDirection? syncDirection = null)
        {
            LogLib.Log.D(Tag, () => $"AddOrUpdateConversation: aId={conversationData.Id}, date={conversationData.Date:O}, syncStyle={dataObjectSyncType}, syncDir={syncDirection}");

            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            // Snapshot the active-conversation identity under its sync root.
            bool matched = false;
            // Kept for the warning log when the later write-back is skipped.
            string upgradedFromAddress = null;
            lock (this.ConversationMessagesDataViewModelProvider.ConversationStateSyncRoot)
            {
                // -1 marks a conversation started on the desktop that Android has not yet assigned
                // an id. Only such a view can be upgraded to the incoming conversation, and only
                // when both have one address; any other conversation is still stored below.
                if (this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId != null &&
                    this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId == -1 &&
                    this.ConversationMessagesDataViewModelProvider.ViewModel.Addresses.Length == 1 &&
                    conversationData.Addresses.Length == 1)
                {
                    string viewModelPhoneNumber = this.ConversationMessagesDataViewModelProvider.ViewModel.Addresses.First().Address;
                    string conversationDataPhoneNumber = conversationData.Addresses.First().ConversationAddress.Address;

                    // libphonenumber's IsNumberMatch returns a match type. Only EXACT_MATCH and
                    // NSN_MATCH count, so weaker matches leave the view untouched.
                    PhoneNumberUtil.MatchType match = PhoneNumberHelpers.PhoneNumberUtilInstance.IsNumberMatch(viewModelPhoneNumber, conversationDataPhoneNumber);
                    if (match == PhoneNumberUtil.MatchType.EXACT_MATCH || match == PhoneNumberUtil.MatchType.NSN_MATCH)
                    {
                        matched = true;
                        upgradedFromAddress = viewModelPhoneNumber;
                    }
                }
            }

            if (matched)
            {
                // Runs outside the sync root, so the view model can change meanwhile. The returned
                // repository id is what the upgrade writes into the view.
                uint repositoryConversationId = this.ConversationListDataViewModelProvider.AddOrUpdateItem(conversationData, dataObjectSyncType);

                // Re-acquire the lock for the final write-back. The view model may have
                // changed while AddOrUpdateItem above was running, so check it again.
                lock (this.ConversationMessagesDataViewModelProvider.ConversationStateSyncRoot)
                {
                    ConversationMessagesViewModel viewModel = this.ConversationMessagesDataViewModelProvider.ViewModel;
                    // The snapshot test is repeated in full under the lock. The upgrade is applied
                    // only if the view is still the same unassigned single-number conversation.
                    if (viewModel.AndroidConversationId != null &&
                        viewModel.AndroidConversationId == -1 &&
                        viewModel.Addresses?.Length == 1 &&
                        conversationData.Addresses.Length == 1 &&
                        (PhoneNumberHelpers.PhoneNumberUtilInstance.IsNumberMatch(
                             viewModel.Addresses.First().Address,
                             conversationData.Addresses.First().ConversationAddress.Address) is PhoneNumberUtil.MatchType.EXACT_MATCH
                         or PhoneNumberUtil.MatchType.NSN_MATCH))
                    {
                        // After this, the view has a real Android id.
                        // SendActiveConversationMessageAsync then looks the conversation up by
                        // that id instead of by address.
                        viewModel.RepositoryConversationId = repositoryConversationId;
                        viewModel.AndroidConversationId = conversationData.Id;
                    }
                    else
                    {
                        LogLib.Log.W(Tag,
                            "Bouncing conv write-back skipped: active conversation changed during AddOrUpdateItem " +
                            $"(snapshotAddr={upgradedFromAddress}, currentAndroidId={viewModel.AndroidConversationId})");
                    }
                }
            }
            else
            {
                // Updates for older conversations go to the database only and do not change the
                // visible list. Every other direction, including null, updates the view too.
                if (syncDirection == ConversationsUpdateDirection.Older)
                {
                    this.ConversationListDataViewModelProvider.AddOrUpdateItemDbOnly(
                        conversationData, dataObjectSyncType);
                }
                else
                {
                    this.ConversationListDataViewModelProvider.AddOrUpdateItem(conversationData, dataObjectSyncType);
                }
            }
        }

        /// <summary>
        /// Adds a single call log entry through the provider, and only while connected.
        /// </summary>
        public void AddOrUpdateCallLogItem(CallLogData callLogData)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            this.CallLogDataViewModelProvider.Add(callLogData);
        }

        /// <summary>
        /// The bulk variant passes isLastInBatch, so the provider can tell when a batch ends.
        /// </summary>
        public void AddOrUpdateCallLogItemFromBulk(CallLogData callLogData, bool isLastInBatch)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            this.CallLogDataViewModelProvider.AddFromBulk(callLogData, isLastInBatch);
        }

        /// <summary>
        /// Returns the message's repository id, or 0 when disconnected. Incremental syncs also trim
        /// the provider's items. A toast is shown only for random-sync inbox messages. Errors are
        /// logged and rethrown.
        /// </summary>
        public uint AddOrUpdateConversationMessage(
            MessageData messageData,
            ConversationData conversationData,
            DataObjectSyncStyle dataObjectSyncType,
            DataObjectRelativePosition dataObjectRelativePosition,
            ConversationMessagesBatchMetadata batchMetadata)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return 0;
            }

            uint addOrUpdateMessageResult;

            try
            {
                addOrUpdateMessageResult = ConversationMessagesDataViewModelProvider.AddOrUpdateItem(
                    messageData, dataObjectSyncType, dataObjectRelativePosition, null, batchMetadata);

                // Cleanup runs only for incremental syncs. Other sync styles leave the provider's
                // item count untouched.
                if (dataObjectSyncType == DataObjectSyncStyle.IncrementalSync)
                {
                    ConversationMessagesDataViewModelProvider
                        .ConversationItemsCleanup(25, 12);
                }

                // Runs before the toast, so subscribers learn of the message even if building the
                // toast fails.
                NotifyConversationMessageChanged(messageData, conversationData, addOrUpdateMessageResult, dataObjectSyncType);

                // Toast - notifications enabled, new incoming message received:
                if (dataObjectSyncType == DataObjectSyncStyle.RandomSync &&
                    messageData.MessageFolderType == MessageFolderType.Inbox &&
                    ToastNotificationHandler != null &&
                    MessageNotificationLevel != MessageNotificationLevel.Disabled)
                {
                    // When no conversation was passed, it is loaded from the repository by the
                    // message's Android conversation id for the connected device.
                    if (conversationData == null && messageData.ConversationId != null)
                    {
                        conversationData = _beldeRixRepositoryFactory.SmsMmsConversationsRepository
                            .GetByRegisteredDeviceAndAndroidConversationId(
                                this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                                (uint) messageData.ConversationId.Value).ToConversationData();
                    }

                    NameContentActionToastNotificationBuilder builder = new NameContentActionToastNotificationBuilder(
                        StringResources.Get("ToastNotifications-NewMessage-Name-Hidden"),
                        StringResources.Get("ToastNotifications-NewMessage-New-Message"));

                    // The name comes from the conversation's addresses. When no conversation is
                    // available, the unknown label is used.
                    builder.SetName(conversationData == null
                        ? StringResources.Get("ToastNotifications-Unknown")
                        : conversationData.Addresses.Select(x => x.ConversationAddress).AsDisplayNameOrAddress());

                    // SMS shows its body. MMS shows its text when non-empty, otherwise its parts'
                    // content types, one per line. Any other message type leaves the builder's
                    // default content.
                    switch (messageData)
                    {
                        case SmsMessageData sms:
                            // SMS message: Show body text:
                            builder.SetContent(sms.Body);
                            break;
                        case MmsMessageData mms when string.IsNullOrEmpty(mms.MmsText) == false:
                            // MMS Text (subject), use it:
                            builder.SetContent(mms.MmsText);
                            break;
                        case MmsMessageData mms:
                            // MMS parts: Show a list of content types:
                            builder.SetContent(string.Join(Environment.NewLine, mms.MmsParts.Select(x => x.ContentType)));
                            break;
                    }

                    // These parameters let activating the toast open the conversation. The id
                    // falls back to -1 when the conversation is unknown.
                    builder.AddParameter(ToastNotificationParameterCodes.Action, "show-conversation");
                    builder.AddParameter(ToastNotificationParameterCodes.RegisteredDeviceId, this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId);
                    builder.AddParameter(ToastNotificationParameterCodes.Id, conversationData?.Id ?? -1);

                    NameContentActionToastNotification toastNotification = builder.Build(MessageNotificationLevel);

                    this.ToastNotificationHandler?.Notify(toastNotification, TaskbarBadgeType.NewMessages);
                }
            }
            catch (Exception e)
            {
                LogLib.Log.E(Tag, e);
                throw;
            }

            return addOrUpdateMessageResult;
        }

        /// <summary>
        /// Applies a batch in date order. It stops early on disconnect, or when a stale refresh
        /// nonce shows that a newer request for the conversation has started.
        /// </summary>
        public void AddOrUpdateConversationMessages(
            IEnumerable<MessageIclDataObject> items, 
            ConversationMessagesBatchMetadata metadata)
        {
            // OrderBy is stable, so messages with equal dates keep their incoming order.
            List<MessageIclDataObject> messages = items.OrderBy(x => x.DataObject.Date).ToList();

            for (int i = 0; i < messages.Count; i++)
            {
                // The connection is checked before every item, so a disconnect mid-batch leaves
                // the earlier items applied and skips the rest.
                if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
                {
                    break;
                }

                MessageIclDataObject item = messages[i];
                // Skip batches that carry a stale refresh nonce.
                if (metadata.RefreshNonce != -1
                    && item.DataObject.ConversationId != null)
                {
                    long? current = GetCurrentRefreshNonce(item.DataObject.ConversationId.Value);
                    // A null current nonce means no refresh chain exists yet, so the batch is
                    // accepted.
                    if (current != null && current.Value != metadata.RefreshNonce)
                    {
                        LogLib.Log.D(Tag, () => $"AddOrUpdateConversationMessages: stale nonce, aborting batch (batchNonce={metadata.RefreshNonce}, currentNonce={current}), conversationId={item.DataObject.ConversationId}");
                        // Returns from the whole method, so later items are dropped as well, even
                        // ones for other conversations.
                        return;
                    }
                }
                // True only for the final sorted item. The outer batch flag is passed along
                // separately as IsLastInBatch.
                bool isLastItemInBatch = i == messages.Count - 1;
                ConversationMessagesBatchMetadata itemMetadata = new ConversationMessagesBatchMetadata(
                    metadata.IsLastInBatch,
                    isLastItemInBatch,
                    metadata.RefreshNonce,
                    metadata.SyncStyle,
                    metadata.Position);

                switch (item.DataObjectState)
                {
                    case DataObjectState.Added:
                    case DataObjectState.Updated:
                        // Null conversation data makes AddOrUpdateConversationMessage fall back to
                        // the message's own conversation id for events and toasts.
                        AddOrUpdateConversationMessage(item.DataObject, null, metadata.SyncStyle, metadata.Position, itemMetadata);
                        break;
                    case DataObjectState.Removed:
                        // A removal needs both the message id and the conversation id; an item
                        // missing either is skipped.
                        if (item.DataObject.Id != null)
                        {
                            if (item.DataObject.ConversationId != null)
                            {
                                RemoveConversationMessageByAndroidMessageId(item.DataObject.ConversationId.Value, item.DataObject.Id.Value);
                            }
                        }
                        break;
                    case DataObjectState.Unknown:
                        // Throws after earlier items have already been applied, so a batch can be
                        // partly stored.
                        throw new ArgumentException($"Unknown {nameof(MessageIclDataObject)} data object state. MessageData id: {item.DataObject.Id}.");
                }
            }
        }

        /// <summary>
        /// Ignored when disconnected or when the id belongs to another registered device. Otherwise
        /// it selects the conversation and raises
        /// OnInitConversationByAndroidConversationIdRequested; the subscriber does the actual
        /// opening.
        /// </summary>
        public void RequestInitConversationByAndroidConversationId(uint registeredDeviceId, long androidConversationId)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            // Guards against requests, such as a toast's device id, that refer to a phone other
            // than the one connected.
            if (CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId != registeredDeviceId)
            {
                return;
            }

            this.ConversationListDataViewModelProvider.SelectConversationByAndroidConversationId(androidConversationId);

            // This gives us a chance to see the conversation and use the pre-cached color and initials rgb data
            ConversationListItemViewModel selectedItem = this.ConversationListDataViewModelProvider.ViewModel.SelectedItem;

            // The list item is reused for its cached initials colour. If it is missing or has no
            // Android id, the entry is loaded from the repository; a conversation that is not
            // stored there is not opened.
            if (selectedItem is not {AndroidConversationId: not null})
            {
                SmsMmsConversationEntity entity =
                    _beldeRixRepositoryFactory.SmsMmsConversationsRepository.GetByRegisteredDeviceAndAndroidConversationId(registeredDeviceId, androidConversationId);
                if (entity == null)
                {
                    return;
                }
                selectedItem = new ConversationListItemViewModel(entity.ToConversationData(), entity.Id);
            }

            // Only the id and the initials colour are passed on.
            OnInitConversationByAndroidConversationIdRequested?.Invoke(this, (androidConversationId, selectedItem.ContactInitialsRgb));
        }

        /// <summary>
        /// Disposes the call log, then reloads it. Unlike the connect path, which passes 2500, this
        /// passes 0 as the second argument.
        /// </summary>
        public void RefreshCallLog()
        {
            LogLib.Log.D(Tag, () => $"Refreshing call log");

            this.CallLogDataViewModelProvider.DisposeCallLog();
            this.CallLogDataViewModelProvider.InitCallLog(25, 0);
        }

        /// <summary>
        /// Blank ids and duplicate ids both throw. A registered service stays until it is
        /// unregistered or a failed connection clears the registry.
        /// </summary>
        public void RegisterRemoteSearchService<TService>(string serviceId, IRemoteSearchService<TService> searchService) where TService : class
        {
            if (String.IsNullOrWhiteSpace(serviceId))
            {
                throw new ArgumentOutOfRangeException(serviceId);
            }

            lock (this._remoteSearchServicesLock)
            {
                if (this._remoteSearchServices.ContainsKey(serviceId))
                {
                    throw new Exception($"Search contacts service with id {serviceId} already registered.");
                }

                // Stored under the non-generic interface. Typed lookups filter it back with OfType
                // later.
                this._remoteSearchServices.Add(serviceId, searchService);
            }
        }

        /// <summary>
        /// Blank ids throw. Removing an id that is not registered does nothing.
        /// </summary>
        public void UnregisterRemoteSearchService(string serviceId)
        {
            if (String.IsNullOrWhiteSpace(serviceId))
            {
                throw new ArgumentOutOfRangeException(serviceId);
            }

            lock (this._remoteSearchServicesLock)
            {
                this._remoteSearchServices.Remove(serviceId);
            }
        }

        /// <summary>
        /// Works on a snapshot, so a service changing the registry meanwhile cannot break the
        /// enumeration.
        /// </summary>
        public bool GetIsRemoteSearchSessionActive(string searchSessionGuid)
        {
            return this.GetRemoteSearchServicesSnapshot().Any(x => x.SearchSessionGuid != null && x.SearchSessionGuid.Equals(searchSessionGuid));
        }

        /// <summary>
        /// Copies the values under the lock. Callers then enumerate and call services outside it,
        /// so a callback may register or unregister without deadlocking or changing a collection
        /// being enumerated.
        /// </summary>
        private IRemoteSearchService[] GetRemoteSearchServicesSnapshot()
        {
            lock (_remoteSearchServicesLock)
            {
                return this._remoteSearchServices.Values.ToArray();
            }
        }

        /// <summary>
        /// Keeps only services that handle this data type and whose session guid equals the given
        /// one. A service with a null guid never matches.
        /// </summary>
        private IEnumerable<IRemoteSearchService<TData>> GetRemoteSearchServicesForSessionGuid<TData>(string searchSessionGuid) where TData : class
        {
            return this.GetRemoteSearchServicesSnapshot()
                .OfType<IRemoteSearchService<TData>>()
                .Where(x => x.SearchSessionGuid != null && x.SearchSessionGuid.Equals(searchSessionGuid))
                .ToArray();
        }

        /// <summary>
        /// Sends the data to every matching service. When none matches, for example after the
        /// session ended, the data is dropped.
        /// </summary>
        public void ProcessRemoteSearchServiceResultData<TData>(string searchSessionGuid, TData data, bool isLastInBatch) where TData : class
        {
            var searchServices = this.GetRemoteSearchServicesForSessionGuid<TData>(searchSessionGuid);

            foreach (IRemoteSearchService<TData> searchService in searchServices)
            {
                searchService.ProcessSearchData(searchSessionGuid, data, isLastInBatch);
            }
        }

        public void ProcessRemoteSearchServiceResult<TService>(string searchSessionGuid, int searchResultCount, bool hasMoreResults = false, string truncationReason = null) where TService : class
        {
            // Special case: If search session is empty or null then we cancel search for all services:
            if (string.IsNullOrEmpty(searchSessionGuid))
            {
                //cancel search session for all registered services matching the service type:
                var remoteSearchServices = this.GetRemoteSearchServicesSnapshot().OfType<IRemoteSearchService<TService>>();
                foreach (IRemoteSearchService<TService> remoteSearchService in remoteSearchServices)
                {
                    remoteSearchService.ProcessSearchResult(null, -1, false);
                }

                return;
            }

            // Log truncation details received from Android:
            if (!string.IsNullOrEmpty(truncationReason) && !string.Equals(truncationReason, "none", StringComparison.OrdinalIgnoreCase))
            {
                LogLib.Log.W(Tag, $"Remote search truncation reason: {truncationReason}, resultCount={searchResultCount}, hasMoreResults={hasMoreResults}, searchSessionGuid={searchSessionGuid}");
            }

            IEnumerable<IRemoteSearchService<TService>> searchServices = this.GetRemoteSearchServicesForSessionGuid<TService>(searchSessionGuid);

            // Only services whose current session matches receive the result.
            foreach (IRemoteSearchService<TService> searchService in searchServices)
            {
                searchService.ProcessSearchResult(searchSessionGuid, searchResultCount, hasMoreResults);
            }
        }

        /// <summary>
        /// Request to search contacts.
        /// </summary>
        /// <param name="searchString">Search string.</param>
        /// <param name="searchSessionGuid">The search session guid.</param>
        public void RequestContactsSearch(string searchString, string searchSessionGuid)
        {
            LogLib.Log.D(Tag, () => $"Search contacts request (search: '" + searchString + "', searchSessionGuid: " + (searchSessionGuid ?? "{null}") + ")");

            // Requests made while disconnected are dropped without notice or error.
            if (!this.IsRemoteDeviceConnected)
            {
                return;
            }

            var command = new SearchContactsRequestCommand
            {
                SearchString = searchString,
                SearchSessionGuid = searchSessionGuid
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Request Android-side full-text search of conversation messages.
        /// </summary>
        /// <param name="searchString">Search string.</param>
        /// <param name="searchSessionGuid">The search session guid.</param>
        /// <param name="includeSms">Search SMS bodies; default true.</param>
        /// <param name="includeMms">Search MMS text parts; default true.</param>
        /// <param name="includeMetadata">Search per-message URI metadata (EXIF, PDF, Office, etc.); default true.</param>
        /// <param name="maxSnippetCount">Optional cap on snippets per result; null omits (Android default).</param>
        public void RequestConversationSearch(string searchString, string searchSessionGuid, bool includeSms = true, bool includeMms = true, bool includeMetadata = true, int? maxSnippetCount = null)
        {
            // Used only for the log line: null prints "(omit)" and zero or less prints
            // "unlimited". The command always receives the original value.
            var maxSnippetStr = maxSnippetCount.HasValue
                ? (maxSnippetCount.Value <= 0 ? "unlimited" : maxSnippetCount.Value.ToString())
                : "(omit)";
            LogLib.Log.D(Tag, () => $"Search conversations request (search: '{searchString}', searchSessionGuid: {searchSessionGuid ?? "{null}"}, includeSms:{includeSms}, includeMms:{includeMms}, includeMetadata:{includeMetadata}, maxSnippetCount:{maxSnippetStr})");

            // Dropped while disconnected, like the other search requests.
            if (!this.IsRemoteDeviceConnected)
            {
                return;
            }

            var command = new SearchConversationsRequestCommand
            {
                SearchString = searchString,
                SearchSessionGuid = searchSessionGuid,
                IncludeSmsSearch = includeSms,
                IncludeMmsSearch = includeMms,
                IncludeMetadataSearch = includeMetadata,
                MaxSnippetCount = maxSnippetCount
            };

            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Request to search contact groups.
        /// </summary>
        /// <param name="searchString">Search string.</param>
        /// <param name="searchSessionGuid">The search session guid.</param>
        public void RequestContactGroupsSearch(string searchString, string searchSessionGuid)
        {
            LogLib.Log.D(Tag, () => $"Search groups request (search: '" + searchString + "')");

            if (!this.IsRemoteDeviceConnected)
            {
                return;
            }

            var command = new SearchContactGroupsRequestCommand
            {
                SearchString = searchString,
                SearchSessionGuid = searchSessionGuid
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Request to search members of contact groups.
        /// </summary>
        /// <param name="groupIds">Group IDs to search members of.</param>
        /// <param name="searchSessionGuid">The search session guid.</param>
        public void RequestContactGroupMembersSearch(long[] groupIds, string searchSessionGuid)
        {
            // The group ids are not logged, only the fact of the request.
            LogLib.Log.D(Tag, () => $"Search group members request");

            if (!this.IsRemoteDeviceConnected)
            {
                return;
            }

            // The ids travel comma-joined in SearchString: {5, 12} becomes "5,12", and an empty
            // array becomes an empty string.
            var groupIdsSerialized = string.Join(",", groupIds.Select(x => x.ToString()));
            var command = new SearchContactGroupMembersRequestCommand
            {
                SearchString = groupIdsSerialized,
                SearchSessionGuid = searchSessionGuid
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Data object refresh request. Uses all existing messages in the conversation regarding received messages (SMS and MMS).
        /// </summary>
        /// <param name="androidConversationId"></param>
        public void RequestConversationMessagesUpdate(long androidConversationId)
        {
            LogLib.Log.D(Tag, () => $"Conversation messages update (conversationId: {androidConversationId})");

            if (this.CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            // Find repository conversation id using android conversation id
            ISmsMmsConversationsRepository conversationsRepository = this._beldeRixRepositoryFactory.SmsMmsConversationsRepository;

            SmsMmsConversationEntity conversationEntity = conversationsRepository
                .GetByRegisteredDeviceAndAndroidConversationId(
                    this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    androidConversationId);

            // Returns before the nonce is advanced, so a missing conversation leaves any running
            // chain valid.
            if (conversationEntity == null)
            {
                LogLib.Log.D(Tag, () => $"Conversation messages update: conversation not found, aId={androidConversationId}");
                // We don't have the conversation in repository. No messages can be found, so leave.
                return;
            }

            // Get conversation metadata
            ISmsMmsMessagesRepository messagesRepository = this._beldeRixRepositoryFactory.SmsMmsMessagesRepository;

            long lastAndroidSmsId = messagesRepository.GetConversationLastIncrementalSyncSmsId(conversationEntity.Id);
            long lastAndroidMmsId = messagesRepository.GetConversationLastIncrementalSyncMmsId(conversationEntity.Id);
            long knownMessagesCount = messagesRepository.GetConversationIncrementalSyncMessageCount(conversationEntity.Id);

            // Each request starts a new chain, so batches still arriving for earlier requests
            // become stale.
            long refreshNonce = this.GetNextRefreshNonce(androidConversationId);
            LogLib.Log.D(Tag, () => $"Conversation messages update: rId={conversationEntity.Id}, aId={androidConversationId}, lastSmsId={lastAndroidSmsId}, lastMmsId={lastAndroidMmsId}, knownMessagesCount={knownMessagesCount}, refreshNonce={refreshNonce}");

            // Create command
            ConversationMessagesUpdateRequestCommand command = new ConversationMessagesUpdateRequestCommand
            {
                ConversationId = androidConversationId,
                LastSmsId = lastAndroidSmsId,
                LastMmsId = lastAndroidMmsId,
                KnownMessagesCount = knownMessagesCount,
                RefreshNonce = refreshNonce
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Request (existing) call log update (aka refresh).
        /// </summary>
        public void RequestCallLogUpdate(long lastCallLogId, int requestedCount, string searchSessionGuid)
        {
            LogLib.Log.D(Tag, () => $"CallLog messages update request");

            if (this.CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            var command = new CallLogUpdateRequestCommand
            {
                SearchSessionGuid = searchSessionGuid,
                LastCallLogId = lastCallLogId,
                RequestedCount = requestedCount
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Will ask Android for the recent conversation list.
        /// </summary>
        public void RequestConversationListUpdate(
            long lastConversationId, 
            DateTime lastConversationDate, 
            long knownConversationCount, 
            long firstConversationId, 
            DateTime firstConversationDate)
        {
            LogLib.Log.D(Tag, () => $"Conversation list update (" +
                $"lastConversationId: {lastConversationId}, " + 
                $"lastConversationDate: {lastConversationDate}, " + 
                $"knownConversationCount: {knownConversationCount}, " + 
                $"firstConversationId: {firstConversationId}, " + 
                $"firstConversationDate: {firstConversationDate})");

            if (this.CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            // Create command
            ConversationsUpdateRequestCommand command = new ConversationsUpdateRequestCommand
            {
                LastConversationId = lastConversationId,
                KnownConversationCount = knownConversationCount,
                LastConversationDate = lastConversationDate,
                FirstConversationId = firstConversationId,
                FirstConversationDate = firstConversationDate
            };

            // Send command
            this.CommunicationService.EnqueueOutputCommand(command);
        }

        /// <summary>
        /// Records the conversation and a local SMS first, so the UI shows it at once, then queues
        /// the send with the local message's repository id. Only SMS is supported.
        /// </summary>
        public async Task SendActiveConversationMessageAsync(ComposedMessageData composedMessageData, int? customThrottlingDelay, string scAddress, int? subscriptionId)
        {
            LogLib.Log.D(Tag, () => $"Send new message, messageType: {composedMessageData.MessageType}, length: {composedMessageData.MessageText.Length}");

            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return;
            }

            // Null addresses or a null Android id throw. A null id means no conversation is open.
            var addresses = this.ConversationMessagesDataViewModelProvider.ViewModel.Addresses ?? throw new Exception($"Failed to send conversation message: recipient addresses is NULL");
            long? androidConversationId = this.ConversationMessagesDataViewModelProvider.ViewModel.AndroidConversationId;

            if (androidConversationId == null)
            {  
                throw new Exception($"Failed to send conversation message: android conversation id is NULL: no conversation is started (existing or new).");
            }
            
            LogLib.Log.D(Tag, () => $"Send message request data: AndroidConversationId: {androidConversationId}, recipients: {addresses.AsDebugString()}");

            // Create ConversationData (update the existing, or find one in the repository, or create a new one)
            SmsMmsConversationEntity conversationDataRepositoryEntity = androidConversationId == -1
                // Find by address
                ? GetSmsMmsConversationEntityByAddressMatch(this.ConversationMessagesDataViewModelProvider.ViewModel.Addresses.Select(x => x.Address).ToArray(), GetConversationByAddressMatchLookupType.AllConversations)
                // Find by android conversation id
                : _beldeRixRepositoryFactory.SmsMmsConversationsRepository.GetByRegisteredDeviceAndAndroidConversationId(
                    this.CommunicationService.ConnectedRemoteDeviceInfo.RegisteredDeviceId,
                    (uint) androidConversationId);
            
            // This time of "now" will be the time of the conversation in the repository and the time of the message in the repository (and in the view model.)
            DateTime now = DateTime.Now;

            // An unmatched conversation gets a null Android id. The count starts at 1 or adds one
            // to the stored value, for example 7 becomes 8.
            ConversationData conversationData = new ConversationData
            {
                Id = conversationDataRepositoryEntity?.AndroidConversationId,
                Date = now,
                LastMessagePreview = composedMessageData.MessageText,
                MessageCount = (conversationDataRepositoryEntity == null ? 1 : conversationDataRepositoryEntity.MessageCount + 1), // set initial message count, or increment existing count
                Read = true,
                Addresses = this.ConversationMessagesDataViewModelProvider.ViewModel.Addresses
                    .Select(x => new CanonicalAddressData { Id = null, ConversationAddress = x }).ToArray()
            };

            // Add or Update conversation data in the repository and in the view model
            uint conversationRepositoryId = await ConversationListDataViewModelProvider.AddOrUpdateItemAsync(
                conversationData, DataObjectSyncStyle.RandomSync);

            long? messageId;

            // Create a "fake" new message data to be displayed using Data Source binding in the UI (before being sent to Android)
            switch (composedMessageData.MessageType)
            {
                case MessageType.Sms:
                {
                    // The local message has no Android id. Its conversation id is null while the
                    // conversation is still -1. The returned repository id becomes the command's
                    // MessageId.
                    messageId = ConversationMessagesDataViewModelProvider.AddOrUpdateItem(
                        new SmsMessageData
                        {
                            Id = null,
                            ConversationId = androidConversationId == -1 ? null : androidConversationId,
                            Body = composedMessageData.MessageText, 
                            Date = now, 
                            MessageFolderType = MessageFolderType.Sent, 
                            Read = true
                        }, 
                        DataObjectSyncStyle.RandomSync,
                        DataObjectRelativePosition.LastMessage,
                        repositoryConversationId: conversationRepositoryId,
                        batchMetadata: ConversationMessagesBatchMetadata.Default);
                    break;
                }
                default:
                    // Thrown after the conversation has already been updated above.
                    throw new NotSupportedException("We do not support outgoing MMS, sorry.");
            }

            // Send the SMS message request to android
            string[] recipients = addresses.Select(x => x.Address).ToArray();

            SendMessage(recipients, composedMessageData, messageId, null, customThrottlingDelay, scAddress, subscriptionId);
        }

        /// <summary>
        /// Returns false while disconnected. Otherwise the feature is checked against the version
        /// reported by the connected device.
        /// </summary>
        public bool GetIsConnectedDeviceCompatible(BeldeRixCompatibility.CompatibilityFeature feature)
        {
            if (CommunicationService.ConnectionState != RemoteDeviceConnectionState.Connected)
            {
                return false;
            }

            return BeldeRixCompatibility.IsCompatible(
                BeldeRixVersion.From(CommunicationService.ConnectedRemoteDeviceInfo), 
                feature);
        }

        /// <summary>
        /// Sets both values together. A null handler turns off toasts and notification clearing.
        /// </summary>
        public void SetMessageNotifications(IToastNotificationHandler notificationHandler, MessageNotificationLevel notificationsLevel)
        {
            this.ToastNotificationHandler = notificationHandler;
            this.MessageNotificationLevel = notificationsLevel;
        }
        
        /// <summary>
        /// Reads the section from the app config on each call. No copy is cached here.
        /// </summary>
        public OptionsConfigSection GetOptionsConfig()
        {
            return App.BeldeRixConfig.GetConfigSection<OptionsConfigSection>(OptionsConfigSection.SectionName);
        }

        /// <summary>
        /// Applies only the keep-alive flag and the link extraction flags. The new parser replaces
        /// the provider's parser; other options keep their values from startup.
        /// </summary>
        public void UpdateOptionsConfig(OptionsConfigSection optionsConfig)
        {
            this.CommunicationService.SetKeepAliveEnabled(optionsConfig.IsKeepAliveEnabled);
            
            ConversationMessagesDataViewModelProvider.FormattedTextBlockParser = new ConversationListItemTextBlockParser(
                new ConversationListItemTextBlockParserOptions
                {
                    ExtractUrls = optionsConfig.IsExtractUrlLinksEnabled, ExtractEmails = optionsConfig.IsExtractEmailLinksEnabled
                });
        }

        /// <summary>
        /// Wraps the values into event args and raises OnLogMessageReceived; nothing is logged
        /// locally.
        /// </summary>
        public void LogRemoteLogMessage(LogLib.Log.LogLevel logLevel, DateTime timeStamp, string source, string message, string data)
        {
            var args = new Icl.Commands.LogMessageReceivedEventArgs(logLevel, timeStamp, source, message, data);
            this.OnLogMessageReceived?.Invoke(this, args);
        }

        /// <summary>
        /// Failures are logged and not rethrown, so callers such as RefreshConversationListAsync
        /// carry on.
        /// </summary>
        public void CompressDatabase()
        {
            LogLib.Log.D(Tag, () => "Compressing database");

            try
            {
                _iclRepositoryFactory.MetadataRepository.CompressDatabase();
            }
            catch (Exception e)
            {
                LogLib.Log.E(Tag, e.Message, e);
            }
        }

        /// <summary>
        /// Gets the registered device options.
        /// </summary>
        /// <param name="registeredDeviceId">The rd identifier.</param>
        public RegisteredDeviceOptions GetRegisteredDeviceOptions(uint registeredDeviceId)
        {
            try
            {
                return GetRegisteredDeviceOptionsFromEntity(
                    _beldeRixRepositoryFactory.RegisteredDeviceOptionsRepository.GetByRegisteredDeviceId(registeredDeviceId));
            }
            catch (Exception)
            {
                return new RegisteredDeviceOptions();
            }

        }

        /// <summary>
        /// Gets the registered device options.
        /// </summary>
        /// <param name="registeredDeviceGuid">The rd guid.</param>
        public RegisteredDeviceOptions GetRegisteredDeviceOptions(string registeredDeviceGuid)
        {
            try
            {
                return GetRegisteredDeviceOptionsFromEntity(
                    _beldeRixRepositoryFactory.RegisteredDeviceOptionsRepository.GetByRegisteredDeviceGuid(registeredDeviceGuid));
            }
            catch (Exception)
            {
                return new RegisteredDeviceOptions();
            }
        }

        /// <summary>
        /// Sets the registered device options.
        /// </summary>
        /// <param name="registeredDeviceGuid">The rd guid.</param>
        /// <param name="registeredDeviceOptions">The registered device options.</param>
        public void SetRegisteredDeviceOptions(string registeredDeviceGuid, RegisteredDeviceOptions registeredDeviceOptions)
        {
            RegisteredDeviceOptionsEntity entity = _beldeRixRepositoryFactory.RegisteredDeviceOptionsRepository.GetByRegisteredDeviceGuid(registeredDeviceGuid);
            RegisteredDeviceOptionsConfigSection config = new RegisteredDeviceOptionsConfigSection(registeredDeviceOptions);

            if (entity == null)
            {
                // The device's numeric id is needed for the new options row.
                RegisteredDeviceEntity rd = _iclRepositoryFactory.RegisteredDevicesRepository.GetRegisteredDeviceByGuid(registeredDeviceGuid);

                entity = new RegisteredDeviceOptionsEntity
                {
                    RegisteredDeviceId = rd.Id,
                    OptionsConfigData = config.GetConfigAsXElement().ToString()
                };

                // Insert
                _beldeRixRepositoryFactory.RegisteredDeviceOptionsRepository.Add(entity);
            }
            else
            {
                entity.OptionsConfigData = config.GetConfigAsXElement().ToString(global::System.Xml.Linq.SaveOptions.DisableFormatting);

                // Update
                _beldeRixRepositoryFactory.RegisteredDeviceOptionsRepository.Update(entity);
            }
        }

        /// <summary>
        /// Converts registered device options entity to RegisteredDeviceOptions
        /// </summary>
        private static RegisteredDeviceOptions GetRegisteredDeviceOptionsFromEntity(RegisteredDeviceOptionsEntity registeredDeviceOptionsEntity)
        {
            if (registeredDeviceOptionsEntity == null ||
                string.IsNullOrEmpty(registeredDeviceOptionsEntity.OptionsConfigData))
            {
                return new RegisteredDeviceOptions
                {
                    DefaultSimCardIndex = 1,
                    ThrottlingDelay = BeldeRixConstants.ThrottlingDelayDefaultValue
                };
            }

            RegisteredDeviceOptionsConfigSection config = new RegisteredDeviceOptionsConfigSection(registeredDeviceOptionsEntity.OptionsConfigData);
            return config.AsRegisteredDeviceOptions();
        }
    }
}

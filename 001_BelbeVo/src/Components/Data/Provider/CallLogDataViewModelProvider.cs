/*
 * Fills a call-log list view model with entries the remote device sends in batches. InitCallLog
 * starts a session with a new SearchSessionGuid and requests the first page. AddFromBulk accepts
 * entries only while a session exists, converts each one through Add and keeps its Id as the
 * cursor GetMoreCallLogItems sends for the next page. DisposeCallLog ends the session and empties
 * the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Service;
using BelbeVo.Components.Util;
using BelbeVo.Extensions;
using BelbeVo.UI.Controls.CallLog;
using BelbeVo.UI.Controls.CallLog.ViewModel;
using IntercomLib.Communication;
using LogLib;

namespace BelbeVo.Components.Data.Provider
{
  public class CallLogDataViewModelProvider
  {
    #region Private Members

    private const string Tag = "CallLgDataModelProvider";

    private readonly BeldeRixService _beldeRixService;

    /// <summary>
    /// Static, so every provider instance serializes its Add calls on this one lock, which keeps
    /// the duplicate check and the insert together.
    /// </summary>
    private static readonly object AddItemLock = new object();

    /// <summary>
    /// Id of the last entry given to AddFromBulk, or -1 before any; it is sent as the starting
    /// point of each request.
    /// </summary>
    private long _lastCallLogIdReceived = -1;

    #endregion // Private Members


    #region Constructors

    public CallLogDataViewModelProvider(BeldeRixService beldeRixService)
    {
      _beldeRixService = beldeRixService;

      ViewModel = new CallLogViewModel
      {
        Items = new ObservableCollection<CallLogItemViewModel>()
      };
    }

    #endregion // Constructors


    #region public methods

    public string SearchSessionGuid { get; private set; }

    public CallLogViewModel ViewModel { get; }

    public void UnselectCallLogItem()
    {
      ViewModel.SelectedItem = null;
    }

    #endregion // public methods

    #region Public methods

    public void Add(CallLogData callLogData)
    {
      try
      {
        lock (AddItemLock)
        {
          // Entries are keyed by Id, so an entry already in the list, for example from a page
          // delivered twice, is ignored.
          var existingCallLogItemViewModel = ViewModel.Items.FirstOrDefault(x => x.Id == callLogData.Id);

          if (existingCallLogItemViewModel != null)
          {
            return;
          }

          // The badge colour comes from the cached name, or from the number when no name is
          // cached.
          var callLogItemViewModel = new CallLogItemViewModel
          {
            Id = callLogData.Id,
            DateTime = callLogData.DateTime,
            Recipient = new RecipientAddress
            {
              DisplayName = callLogData.CachedName,
              AddressType = PhoneNumberHelpers.PhoneNumberTypeToString(callLogData.CachedNumberType,
                callLogData.CachedNumberLabel),
              Address = callLogData.Number
            },
            Type = callLogData.Type,
            Duration = callLogData.Duration,
            InitialsRgb = RecipientsHelpers.GenerateBadgeColorHexString(callLogData.CachedName ??
                                                                        callLogData.Number),
            IsSelected = false,
            IsFocused = false
          };

          ViewModel.Items.AddOnUiThread(callLogItemViewModel);

          // Sleep a bit to let the UI catch up.
          Thread.Sleep(10);
        }
      }
      catch (Exception e)
      {
        Log.E(Tag, "Failed to add ContactData item.", e);
      }
    }

    public void AddFromBulk(CallLogData callLogData, bool isLastInBatch)
    {
      if (SearchSessionGuid == null)
      {
        return;
      }

      // State is set per entry: ReceivingResults while a batch streams in, and ShowingResults once
      // the entry flagged as last arrives.
      ViewModel.CallLogState = isLastInBatch ? CallLogState.ShowingResults : CallLogState.ReceivingResults;
      Add(callLogData);

      // Updated even when Add skipped a duplicate or logged a failure, so the next page still
      // starts after this entry.
      _lastCallLogIdReceived = callLogData.Id;
    }

    public void InitCallLog(int requestedCount, int delay = 0)
    {
      // Replaced before the connection check, so AddFromBulk accepts entries for this session even
      // when no request is sent.
      SearchSessionGuid = Guid.NewGuid().ToString("N");
      _lastCallLogIdReceived = -1;

      if (_beldeRixService.CommunicationService.ConnectionState !=
        RemoteDeviceConnectionState.Connected)
      {
        return;
      }

      if (delay > 0)
      {
        // The continuation reads _lastCallLogIdReceived and SearchSessionGuid when the delay ends,
        // not when InitCallLog was called.
        Task.Delay(delay).ContinueWith(_ =>
        {
          _beldeRixService.RequestCallLogUpdate(_lastCallLogIdReceived,
            requestedCount, SearchSessionGuid);
        });
      }
      else
      {
        _beldeRixService.RequestCallLogUpdate(_lastCallLogIdReceived,
          requestedCount, SearchSessionGuid);
      }
    }

    public void GetMoreCallLogItems(int requestedCount)
    {
      if (_beldeRixService.CommunicationService.ConnectionState !=
        RemoteDeviceConnectionState.Connected)
      {
        return;
      }

      ViewModel.CallLogState = CallLogState.WaitingForResults;

      _beldeRixService.RequestCallLogUpdate(_lastCallLogIdReceived,
        requestedCount, SearchSessionGuid);
    }

    public void DisposeCallLog()
    {
      SearchSessionGuid = null;
      ViewModel.Items.ClearOnUiThread();
      ViewModel.CallLogState = CallLogState.WaitingForResults;
    }

    #endregion // Public methods
  }
}

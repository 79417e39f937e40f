/*
 * Fixed sample call log in the receiving-results state with two entries: an incoming call from now
 * and a selected outgoing call from one day earlier.
 */
using System;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.UI.Controls.CallLog.ViewModel.Design;

public class CallLogDesignModel : CallLogViewModel
{
    private static CallLogDesignModel _instance;
    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static CallLogDesignModel Instance => _instance ??= new CallLogDesignModel();

    public CallLogDesignModel()
    {
        CallLogState = CallLog.CallLogState.ReceivingResults;
        // Assigning a new list replaces the base's Items wholesale rather than adding to any
        // existing entries.
        Items =
        [
            new CallLogItemViewModel
            {
                // Evaluated when the instance is built, so the sample timestamps are relative to
                // the first access of Instance.
                DateTime = DateTime.Now,
                Duration = 65,
                InitialsRgb = "FFEE00",
                Recipient = new RecipientAddress
                {
                    Address = "800123456", DisplayName = "John Doe", AddressType = "Mobile"
                },
                IsSelected = false,
                IsFocused = false,
                Type = CallLogType.Incoming
            },
            new CallLogItemViewModel
            {
                DateTime = DateTime.Now.AddDays(-1),
                Duration = 40,
                InitialsRgb = "FFEE00",
                Recipient = new RecipientAddress
                {
                    Address = "555-444-333", DisplayName = "Jane Smith", AddressType = "Work"
                },
                IsSelected = true,
                IsFocused = false,
                Type = CallLogType.Outgoing
            }
        ];
    }
}

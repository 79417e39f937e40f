/*
 * A single sample incoming call log entry with duration 65 and fixed contact data, exposed through
 * a shared instance created on first access, with the timestamp taken at that moment.
 */
using System;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Data.Messaging;

namespace BelbeVo.UI.Controls.CallLog.ViewModel.Design;

public class CallLogItemDesignModel : CallLogItemViewModel
{
    private static CallLogItemDesignModel _instance;
    public static CallLogItemDesignModel Instance => _instance ??= new CallLogItemDesignModel();

    public CallLogItemDesignModel()
    {
        DateTime = DateTime.Now;
        Duration = 65;
        InitialsRgb = "FFEE00";
        Recipient = new RecipientAddress { Address = "800123456", DisplayName = "John Doe", AddressType = "Work" };
        IsSelected = false;
        IsFocused = false;
        Type = CallLogType.Incoming;
    }
}

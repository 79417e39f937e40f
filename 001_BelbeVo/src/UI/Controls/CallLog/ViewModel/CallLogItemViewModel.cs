/*
 * Id, time, call type and duration of one call log entry, on top of the base's initials and
 * selection state.
 */
using System;
using BelbeVo.Components.Data.CallLog;

namespace BelbeVo.UI.Controls.CallLog.ViewModel;

public class CallLogItemViewModel : InitialsSelectableListItemViewModel<CallLogItemViewModel>
{
    public long Id { get; set; }
    public DateTime DateTime { get; set; }
    public CallLogType Type { get; set; }
    public long Duration { get; set; }
}

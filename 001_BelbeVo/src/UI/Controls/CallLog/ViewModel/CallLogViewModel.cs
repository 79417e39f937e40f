/*
 * Call log list kept sorted by CallLogItemByDateDescComparer, plus a loading state that starts as
 * waiting for results and notifies only on a real change.
 */
using BelbeVo.Components.Data.Collections;

namespace BelbeVo.UI.Controls.CallLog.ViewModel;

public class CallLogViewModel : SelectableSortedListViewModel<CallLogItemViewModel>
{
    public CallLogViewModel() : base(new CallLogItemByDateDescComparer()) { }

    private CallLogState _callLogState = CallLog.CallLogState.WaitingForResults;
    public CallLogState CallLogState
    {
        get => _callLogState;
        set
        {
            if (value == _callLogState)
                return;
            _callLogState = value;
            OnPropertyChanged(nameof(CallLogState));
        }
    }
}

/*
 * Holds two visibility flags for the call log item command area. Each flag raises a property
 * change only when its value actually changes.
 */
using BelbeVo.Components;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls.CallLog.ViewModel
{
    public class CallLogItemsCommandsViewModel : ViewModelBase
    {
        private bool _isWaitingForResultsVisible;
        private bool _isGetMoreCallLogItemsVisible;

        public bool IsWaitingForResultsVisible
        {
            get { return _isWaitingForResultsVisible; }
            set
            {
                // Assigning the same value returns early, so bindings get no redundant
                // notification.
                if (_isWaitingForResultsVisible == value) return;
                _isWaitingForResultsVisible = value;
                OnPropertyChanged("IsWaitingForResultsVisible");
            }
        }

        public bool IsGetMoreCallLogItemsVisible
        {
            get { return _isGetMoreCallLogItemsVisible; }
            set
            {
                if (_isGetMoreCallLogItemsVisible == value) return;
                _isGetMoreCallLogItemsVisible = value;
                OnPropertyChanged("IsGetMoreCallLogItemsVisible");
            }
        }

    }
}

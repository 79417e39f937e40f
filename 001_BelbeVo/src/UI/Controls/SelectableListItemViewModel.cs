/*
 * Base for list items that track selection and focus as two separate bindable flags, each raising
 * PropertyChanged only on a real change. TItem is the deriving item type itself.
 */
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls
{
    public abstract class SelectableListItemViewModel<TItem> : ViewModelBase
        where TItem: SelectableListItemViewModel<TItem>
    {
        private bool _isSelected;

        private bool _isFocused;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                if (value == _isFocused) return;
                _isFocused = value;
                OnPropertyChanged();
            }
        }
    }
}

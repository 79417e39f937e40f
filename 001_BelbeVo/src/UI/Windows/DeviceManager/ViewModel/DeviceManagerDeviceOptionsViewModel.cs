/*
 * Holds the state bound by the device options dialog: two lists of label and value choices, and
 * the selected value for each. Every setter returns early when the value is unchanged. Otherwise
 * it stores the value and raises a change notification through the base class, so bindings refresh
 * only on real changes.
 */
using System.Collections.ObjectModel;
using BelbeVo.Components.Wpf;
using BelbeVo.UI.Controls;

namespace BelbeVo.UI.Windows.DeviceManager.ViewModel;

public class DeviceManagerDeviceOptionsViewModel : ViewModelBase
{
    #region Fields, Constants

    /// <summary>
    /// Selections hold the chosen entry's value, not its position in the list. With the dialog's
    /// SIM list, SelectedSimCardIndex is 1 or 2.
    /// </summary>
    private ObservableCollection<KeyValueViewModel<int>> _simCardsAvailable;
    private int _selectedSimCardIndex;
    private ObservableCollection<KeyValueViewModel<int>> _throttlingDelaysAvailable;
    private int _selectedThrottlingDelay;

    #endregion Fields, Constants

    #region Public Properties

    public ObservableCollection<KeyValueViewModel<int>> SimCardsAvailable
    {
        get => _simCardsAvailable;
        set
        {
            // ObservableCollection does not override Equals, so this compares references.
            // Replacing a list with a new one holding the same items still notifies.
            if (Equals(value, _simCardsAvailable)) return;
            _simCardsAvailable = value;
            OnPropertyChanged();
        }
    }

    public int SelectedSimCardIndex
    {
        get => _selectedSimCardIndex;
        set
        {
            if (value == _selectedSimCardIndex) return;
            _selectedSimCardIndex = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<KeyValueViewModel<int>> ThrottlingDelaysAvailable
    {
        get => _throttlingDelaysAvailable;
        set
        {
            if (Equals(value, _throttlingDelaysAvailable)) return;
            _throttlingDelaysAvailable = value;
            OnPropertyChanged();
        }
    }

    public int SelectedThrottlingDelay
    {
        get => _selectedThrottlingDelay;
        set
        {
            if (value == _selectedThrottlingDelay) return;
            _selectedThrottlingDelay = value;
            OnPropertyChanged();
        }
    }

    #endregion Public Properties
}

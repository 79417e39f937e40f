/*
 * Holds the recent devices list; replacing the collection raises PropertyChanged, while adds and
 * removes inside it are reported by ObservableCollection itself.
 */
using System.Collections.ObjectModel;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls.RecentDevices.ViewModel
{
    public class RecentDevicesViewModel : ViewModelBase
    {
        private ObservableCollection<RecentDeviceItemViewModel> _items;

        public ObservableCollection<RecentDeviceItemViewModel> Items
        {
            get { return _items; }
            set
            {
                if (_items == value) return;
                _items = value;
                OnPropertyChanged();
            }
        }
    }
}

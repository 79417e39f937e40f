using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelbeVo.Components.Wpf
{
    /// <summary>
    /// Base class for view models: raises PropertyChanged for the calling property, or for the
    /// name given.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * A bindable key and value pair whose setters raise PropertyChanged only when the stored value
 * actually changes.
 */
using System.Runtime.CompilerServices;
using BelbeVo.Components.Wpf;

namespace BelbeVo.UI.Controls
{
    public class KeyValueViewModel<TItem> : ViewModelBase
    {
        private string _key;
        private TItem _value;

        public KeyValueViewModel()
        {
        }

        public KeyValueViewModel(string key, TItem value)
        {
            Key = key;
            Value = value;
        }

        public string Key
        {
            get { return _key; }
            set
            {
                if (value == _key) return;
                _key = value;
                OnPropertyChanged();
            }
        }

        public TItem Value
        {
            get { return _value; }
            set
            {
                // object.Equals is used because TItem may be a value type or null; two nulls count
                // as equal and raise nothing.
                if (Equals(value, _value)) return;
                _value = value;
                OnPropertyChanged();
            }
        }
    }
}

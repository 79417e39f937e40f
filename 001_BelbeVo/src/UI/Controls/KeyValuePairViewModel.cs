namespace BelbeVo.UI.Controls
{
    public class KeyValuePairViewModel<TItem> : Components.Wpf.ViewModelBase
    {
        private string _key;
        private TItem _value;

        public KeyValuePairViewModel()
        {
        }

        public KeyValuePairViewModel(string key, TItem value)
        {
            Key = key;
            Value = value;
        }

        public string Key
        {
            get => _key;
            set
            {
                // String == compares by value, so assigning an equal string raises no change
                // notification.
                if (value == _key) return;
                _key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        public TItem Value
        {
            get => _value;
            set
            {
                // Static Equals handles null on either side and boxed value types, so an unchanged
                // value skips notification.
                if (Equals(value, _value)) return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
    }
}

/*
 * Holds one message recipient and derives its display text. Changing Address or DisplayName also
 * raises a change notification for NormalizedDisplayValue, because that value depends on both.
 */
using BelbeVo.Components.Wpf;

#nullable enable
namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    public class RecipientViewModel : ViewModelBase
    {
        private string? _address;
        private string? _addressType;
        private string? _displayName;

        public string? Address
        {
            get => _address;
            set
            {
                if (value == _address) return;
                _address = value;
                OnPropertyChanged(nameof(Address));
                OnPropertyChanged(nameof(NormalizedDisplayValue));
            }
        }

        public string? AddressType
        {
            get => _addressType;
            set
            {
                if (value == _addressType) return;
                _addressType = value;
                OnPropertyChanged(nameof(AddressType));
            }
        }

        public string? DisplayName
        {
            get => _displayName;
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(NormalizedDisplayValue));
            }
        }

        /// <summary>
        /// Without a display name, the bare address is used. Otherwise, quotes in the name are
        /// escaped and the result has the form "name" &lt;address&gt;. Example: the name Ann "A"
        /// with the address 555 gives "Ann \"A\"" &lt;555&gt;. A name with a null address gives
        /// "Ann" &lt;&gt;, and a null address with no name gives "".
        /// </summary>
        public string? NormalizedDisplayValue => (string.IsNullOrEmpty(DisplayName)
            ? Address
            : "\"" + DisplayName!.Replace("\"", "\\\"") + "\" <" + Address + ">") ?? "";
    }
}

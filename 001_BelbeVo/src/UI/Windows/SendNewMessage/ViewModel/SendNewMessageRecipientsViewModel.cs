/*
 * Manages the recipient list of a new message. AddPhoneNumberCommand parses the typed text into a
 * recipient and asks for confirmation when the address does not look like a mobile number. It then
 * appends the recipient and clears the input. Recipients is not created here and must be assigned
 * before either command runs.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BelbeVo.Components.Util;
using BelbeVo.Components.Wpf;
using BelbeVo.Components.Wpf.Commands;

#nullable enable
namespace BelbeVo.UI.Windows.SendNewMessage.ViewModel
{
    public class SendNewMessageRecipientsViewModel : ViewModelBase
    {
        private ObservableCollection<RecipientViewModel>? _recipients;
        private string? _phoneNumberInputText;

        public SendNewMessageRecipientsViewModel()
        {
            AddPhoneNumberCommand = new RelayCommand(() =>
            {
                // Blank or whitespace-only input is ignored, and so is text for which
                // ParseRecipient returns null.
                if (string.IsNullOrWhiteSpace(PhoneNumberInputText)) return;
                RecipientViewModel? recipient = RecipientsHelpers.ParseRecipient(PhoneNumberInputText);
                if (recipient == null) return;

                if (!PhoneNumberHelpers.IsPossibleMobileNumber(recipient.Address))
                {
                    // The dialog defaults to No. Answering No keeps the typed text so it can be
                    // corrected.
                    if (MessageBox.Show($"The value of {recipient.Address} does not seem to be a valid phone number, do you want to add it anyway?", "Phone number validation error", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) ==
                        MessageBoxResult.No)
                        return;
                }

                Recipients.Add(recipient);
                // The input is cleared only after a recipient has been added.
                PhoneNumberInputText = "";
            });
            // Removes every recipient but leaves the typed input unchanged.
            ClearAllCommand = new RelayCommand(() => { Recipients.Clear(); });
        }

        public ObservableCollection<RecipientViewModel>? Recipients
        {
            get => _recipients;
            set
            {
                if (value == _recipients) return;
                _recipients = value;
                OnPropertyChanged(nameof(Recipients));
            }
        }

        public string? PhoneNumberInputText
        {
            get => _phoneNumberInputText;
            set
            {
                if (value == _phoneNumberInputText) return;
                _phoneNumberInputText = value;
                OnPropertyChanged(nameof(PhoneNumberInputText));
            }
        }

        public ICommand AddPhoneNumberCommand { get; }

        public ICommand ClearAllCommand { get; }
    }
}

/*
 * Shows a modal Yes/No question box and returns true only when the user picks Yes.
 */
using System.Windows;

namespace BelbeVo.Components.Service {
  public class DialogService : IDialogService {
    public bool ShowConfirmation(string message, string caption) {
      return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }
  }
}

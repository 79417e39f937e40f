/*
 * Forwards the tip panel's two button clicks to the commands of a TipsPanelViewModel DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeVo.UI.Controls.Messaging.ViewModel;

namespace BelbeVo.UI.Controls.Messaging
{
    public partial class TipsPanelControl : UserControl
    {
        public TipsPanelControl()
        {
            InitializeComponent();
        }

        private void Tip_OnCta1Click(object sender, RoutedEventArgs args)
        {
            if (DataContext is TipsPanelViewModel viewModel)
            {
                viewModel.Cta1Command?.Execute(null);
            }

            // Marked handled even when the DataContext is not that view model, so the click stops
            // bubbling to ancestors.
            args.Handled = true;
        }

        private void Tip_OnNextClick(object sender, RoutedEventArgs args)
        {
            if (DataContext is TipsPanelViewModel viewModel)
            {
                viewModel.NextCommand?.Execute(null);
            }

            args.Handled = true;
        }
    }
}

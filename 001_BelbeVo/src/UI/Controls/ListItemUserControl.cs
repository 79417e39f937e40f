/*
 * A user control base exposing ClickCommand as a dependency property, so it can be set by binding
 * or style; the default is null and this class never executes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelbeVo.UI.Controls
{
    public class ListItemUserControl : UserControl
    {
        private static readonly DependencyProperty ClickCommandProperty =
            DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(ListItemUserControl));

        public ICommand ClickCommand
        {
            get { return (ICommand) GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }
    }
}

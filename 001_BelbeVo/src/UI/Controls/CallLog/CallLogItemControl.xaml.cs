/*
 * Code-behind for one call log entry view; it only loads its XAML.
 */
namespace BelbeVo.UI.Controls.CallLog;

public partial class CallLogItemControl : ListItemUserControl
{
    public CallLogItemControl()
    {
        InitializeComponent();
    }
}

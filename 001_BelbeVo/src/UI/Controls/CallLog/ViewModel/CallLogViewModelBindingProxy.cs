/*
 * Types the generic binding proxy to the call log view model.
 */
using System.Windows;

namespace BelbeVo.UI.Controls.CallLog.ViewModel;

public class CallLogViewModelBindingProxy : BindingProxy<CallLogViewModel>
{
}

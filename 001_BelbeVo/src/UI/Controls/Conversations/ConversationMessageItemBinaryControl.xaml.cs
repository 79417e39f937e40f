/*
 * Code-behind for a message attachment shown as a generic file. Both click handlers read FileName,
 * ContentType and Data from the bound view model and pass them to MmsFileHelpers. The hyperlink
 * either opens the item directly or, when OpenByShellEnabled is false, uses the same save-as call
 * as the context menu. Every exception from those calls is logged under LogTag and shown in a
 * message box, so a failed save or open does not escape the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LogLib;
using BelbeVo.Components.Util;
using BelbeVo.UI.Controls.Conversations.ViewModel;

namespace BelbeVo.UI.Controls.Conversations
{
    public partial class ConversationMessageItemBinaryControl : UserControl
    {
        private const string LogTag = "ConversationMessageItemBinaryControl";

        public ConversationMessageItemBinaryControl()
        {
            InitializeComponent();
        }

        private void ContextMenuSaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            // DataContext must be a ConversationMessageItemBinaryViewModel; the cast sits outside
            // the try, so any other type throws from the handler itself.
            var viewModel = (ConversationMessageItemBinaryViewModel) DataContext;

            try
            {
                MmsFileHelpers.SaveMmsItemAs(viewModel.FileName, viewModel.ContentType, viewModel.Data);
            }
            catch (Exception exception)
            {
                var errorString = "Error occured while saving file: " + exception.Message;
                Log.E(LogTag, errorString, exception);
                MessageBox.Show(errorString);
            }
        }

        private void ContentTypeHyperLink_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConversationMessageItemBinaryViewModel)DataContext;

            // The flag picks the action: true opens the data directly, false offers a save dialog
            // through the same call as Save As.
            if (viewModel.OpenByShellEnabled)
            {
                try
                {
                    MmsFileHelpers.DirectOpenMmsItem(viewModel.FileName, viewModel.ContentType, viewModel.Data);
                }
                catch (Exception exception)
                {
                    string errorString = "Error occured while opening file: " + exception.Message;
                    Log.E(LogTag, errorString, exception);
                    MessageBox.Show(errorString);
                }
            }
            else
            {
                try
                {
                    MmsFileHelpers.SaveMmsItemAs(viewModel.FileName, viewModel.ContentType, viewModel.Data);
                }
                catch (Exception exception)
                {
                    var errorString = "Error occured while saving file: " + exception.Message;
                    Log.E(LogTag, errorString, exception);
                    MessageBox.Show(errorString);
                }
            }
        }

    }
}

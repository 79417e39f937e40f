/*
 * Code-behind for an image attachment in a conversation. Whenever the DataContext changes, the
 * bytes are decoded asynchronously by AsyncImageLoader. The result is cached on the view model's
 * ImageSource and shown in PartImage only if the control still belongs to that view model. The
 * click handler opens the item, and the context menu copies it to the clipboard or saves it. Each
 * handler reports failures by logging and a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LogLib;
using BelbeVo.Components.ImageLoader;
using BelbeVo.Components.Util;
using BelbeVo.UI.Controls.Conversations.ViewModel;

namespace BelbeVo.UI.Controls.Conversations
{
    public partial class ConversationMessageItemImageControl : UserControl
    {
        private const string LogTag = "ConversationMessageItemImageControl";

        public ConversationMessageItemImageControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// The picture is decoded off the UI thread and shown when ready, so long conversations
        /// with many images keep scrolling smoothly.
        /// </summary>
        private async void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared first so a control given a new item does not keep the previous picture while
            // the new one decodes, or when the new item has no data.
            PartImage.Source = null;

            // Continues only for an image view model whose Data is non-null and non-empty;
            // anything else leaves the image blank.
            if (!(DataContext is ConversationMessageItemImageViewModel { Data.Length: > 0 } viewModel))
            {
                return;
            }

            try
            {
                var image = await AsyncImageLoader.Instance.DecodeImageAsync(viewModel.Data);
                viewModel.ImageSource = image;
                // The await lets DataContext change meanwhile; if the control now shows another
                // message, the decoded image stays cached on its own view model but is not
                // displayed here.
                if (ReferenceEquals(DataContext, viewModel))
                {
                    PartImage.Source = image;
                }
            }
            catch (Exception exception)
            {
                Log.E(LogTag, "Failed to decode image: " + exception.Message, exception);
            }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConversationMessageItemImageViewModel) DataContext;

            try
            {
                MmsFileHelpers.DirectOpenMmsItem(viewModel.FileName, viewModel.ContentType, viewModel.Data);
            }
            catch (Exception exception)
            {
                string errorString = "Error occurred while opening image: " + exception.Message;
                Log.E(LogTag, errorString, exception);
                MessageBox.Show(errorString);
            }
        }

        private void ContextMenuCopyToClipboard_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConversationMessageItemImageViewModel)DataContext;

            try
            {
                // ImageSource is set only after a successful decode, so it can still be null here
                // while decoding is pending or after it failed.
                MmsFileHelpers.CopyImageToClipboard(viewModel.FileName, viewModel.ContentType, viewModel.Data, viewModel.ImageSource);
            }
            catch (Exception exception)
            {
                string errorString = "Error occurred while copying image: " + exception.Message;
                Log.E(LogTag, errorString, exception);
                MessageBox.Show(errorString);
            }
        }

        private void ContextMenuSaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConversationMessageItemImageViewModel)DataContext;

            try
            {
                MmsFileHelpers.SaveMmsItemAs(viewModel.FileName, viewModel.ContentType, viewModel.Data);
            }
            catch (Exception exception)
            {
                string errorString = "Error occurred while saving image: " + exception.Message;
                Log.E(LogTag, errorString, exception);
                MessageBox.Show(errorString);
            }
        }

    }
}

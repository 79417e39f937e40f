using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BelbeVo.UI.Controls.Conversations.ViewModel;

namespace BelbeVo.UI.Controls.Conversations
{
    /// <summary>
    /// The messages of the open conversation, oldest at the top. Scrolling onto the top raises
    /// ScrolledToTopEvent (load older messages); the view follows the view model's scroll
    /// behaviour and target message.
    /// </summary>
    public partial class ConversationMessagesControl : ListUserControl
    {
        private ConversationMessagesViewModel _viewModel;

        /// <summary>
        /// The target message already brought into view, so later changes (older messages loaded
        /// above it) do not pull the view back to it.
        /// </summary>
        private uint? _shownTarget;

        public ConversationMessagesControl()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            // The messages view model is shared by the pages of every connection, so an unloaded
            // control lets go of it and takes it back when loaded again.
            Loaded += (_, _) => SetViewModel(DataContext as ConversationMessagesViewModel);
            Unloaded += (_, _) => SetViewModel(null);
        }

        /// <summary>
        /// Brings the message with this repository id into view; false when it is not loaded.
        /// </summary>
        public bool ScrollToMessage(long messageRepositoryId)
        {
            var item = _viewModel?.Items.FirstOrDefault(x => x.RepositoryId == messageRepositoryId);
            if (item == null || !(MessagesItemsControl.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement container))
            {
                return false;
            }

            container.BringIntoView();
            return true;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetViewModel(DataContext as ConversationMessagesViewModel);
        }

        private void SetViewModel(ConversationMessagesViewModel viewModel)
        {
            if (_viewModel != null)
            {
                _viewModel.Items.CollectionChanged -= Items_OnCollectionChanged;
                _viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;
            }

            _viewModel = viewModel;

            if (_viewModel != null)
            {
                _viewModel.Items.CollectionChanged += Items_OnCollectionChanged;
                _viewModel.PropertyChanged += ViewModel_OnPropertyChanged;
            }
        }

        private void ViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConversationMessagesViewModel.TargetMessageRepositoryId))
            {
                _shownTarget = null;
                AfterLayout(() => ScrollToTarget());
            }
        }

        private void Items_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AfterLayout(() =>
            {
                if (ScrollToTarget())
                {
                    return;
                }

                if (_viewModel?.ScrollBehaviour == ScrollViewerOnScrollBehaviour.ScrollToBottom)
                {
                    MessagesScrollViewer.ScrollToEnd();
                }
            });
        }

        private bool ScrollToTarget()
        {
            if (!(_viewModel?.TargetMessageRepositoryId is uint target) || target == _shownTarget || !ScrollToMessage(target))
            {
                return false;
            }

            _shownTarget = target;
            return true;
        }

        /// <summary>
        /// Older messages put in above the visible ones keep those in place instead of pushing
        /// them down.
        /// </summary>
        private void MessagesScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange > 0 && e.VerticalChange == 0 &&
                _viewModel?.ScrollBehaviour == ScrollViewerOnScrollBehaviour.ScrollToExtentHeightChange)
            {
                MessagesScrollViewer.ScrollToVerticalOffset(e.VerticalOffset + e.ExtentHeightChange);
            }

            ScrollViewer_OnScrollChanged(sender, e);
        }

        private void AfterLayout(Action action)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, action);
        }
    }
}

/*
 * Shows a banner with text and an optional action link. A change to CtaText or CtaCommand goes
 * through OnActionContentChanged into UpdateActionVisibility, which recomputes IsActionVisible and
 * ActionVisibility together, so a template can bind to either a bool or a Visibility. The
 * constructor runs the same update once, so the action starts in a computed state before either
 * input is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelbeVo.UI.Controls.Messaging
{
    /// <summary>
    /// Interaction logic for ConversationBannerControl.xaml
    /// </summary>
    public partial class ConversationBannerControl : UserControl
    {
        public static readonly DependencyProperty InnerPaddingProperty = DependencyProperty.Register("InnerPadding", typeof(Thickness), typeof(ConversationBannerControl), new PropertyMetadata(new Thickness(0)));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ConversationBannerControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Only this property and CtaCommand carry the change callback, because
        /// UpdateActionVisibility reads these two inputs and nothing else.
        /// </summary>
        public static readonly DependencyProperty CtaTextProperty = DependencyProperty.Register("CtaText", typeof(string), typeof(ConversationBannerControl), new PropertyMetadata(string.Empty, OnActionContentChanged));

        public static readonly DependencyProperty CtaCommandProperty = DependencyProperty.Register("CtaCommand", typeof(ICommand), typeof(ConversationBannerControl), new PropertyMetadata(null, OnActionContentChanged));

        /// <summary>
        /// The defaults describe the no-action state, and UpdateActionVisibility always writes this
        /// property and ActionVisibility as a pair.
        /// </summary>
        public static readonly DependencyProperty IsActionVisibleProperty = DependencyProperty.Register("IsActionVisible", typeof(bool), typeof(ConversationBannerControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ActionVisibilityProperty = DependencyProperty.Register("ActionVisibility", typeof(Visibility), typeof(ConversationBannerControl), new PropertyMetadata(Visibility.Collapsed));

        public ConversationBannerControl()
        {
            InitializeComponent();
            // WPF does not run change callbacks for default values, so this call is what first
            // computes the derived flags; with empty text and a null command it yields false and
            // Collapsed.
            UpdateActionVisibility();
        }

        /// <summary>
        /// Vnitřní odsazení panelu, doprostřed banneru.
        /// </summary>
        public Thickness InnerPadding
        {
            get { return (Thickness)GetValue(InnerPaddingProperty); }
            set { SetValue(InnerPaddingProperty, value); }
        }

        /// <summary>
        /// Text oznámení.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Text volitelného odkazu umožňujícího vyvolat akci, která obsloužíí oznámení, pokud existuje.
        /// </summary>
        public string CtaText
        {
            get { return (string)GetValue(CtaTextProperty); }
            set { SetValue(CtaTextProperty, value); }
        }

        /// <summary>
        /// Volitelná command, kterou je voláno zvolení akce daného oznámení.
        /// </summary>
        public ICommand CtaCommand
        {
            get { return (ICommand)GetValue(CtaCommandProperty); }
            set { SetValue(CtaCommandProperty, value); }
        }

        /// <summary>
        /// Udává, zda je akce viditelná (vždy když je nastaven text a command).
        /// </summary>
        public bool IsActionVisible
        {
            get { return (bool)GetValue(IsActionVisibleProperty); }
            // The setter is private, so inside this class UpdateActionVisibility is the only
            // writer through the wrapper.
            private set { SetValue(IsActionVisibleProperty, value); }
        }

        /// <summary>
        /// A direct visibility property, intended for simple binding in the WPF template.
        /// </summary>
        public Visibility ActionVisibility
        {
            get { return (Visibility)GetValue(ActionVisibilityProperty); }
            private set { SetValue(ActionVisibilityProperty, value); }
        }

        /// <summary>
        /// One static callback serves both inputs and forwards to the instance, so the visibility
        /// rule lives in a single method.
        /// </summary>
        private static void OnActionContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConversationBannerControl)d).UpdateActionVisibility();
        }

        private void UpdateActionVisibility()
        {
            // Whitespace counts as no text. CtaText " " with a command set still gives Collapsed,
            // and so does readable text with a null command; only non-blank text plus a non-null
            // command gives Visible.
            var hasAction = !string.IsNullOrWhiteSpace(CtaText) && CtaCommand != null;
            IsActionVisible = hasAction;
            ActionVisibility = hasAction ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * A WPF user control that serves as a conversation's top menu bar. It exposes a contact display
 * name and hint, enable flags and five commands as dependency properties, so a hosting view can
 * bind or set them. Each CLR property below is a thin wrapper that reads and writes through
 * GetValue and SetValue rather than a backing field. The control itself runs no command logic and
 * changes none of these values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelbeVo.UI.Controls.Messaging
{
    public partial class ConversationMessagesTopMenuBarControl : UserControl
    {
        /// <summary>
        /// Each registration ties a property name, its value type and this owner type. Without
        /// metadata, the default value is the type's default: null for the strings and commands,
        /// false for the bools.
        /// </summary>
        private static readonly DependencyProperty ConversationContactDisplayNameProperty = DependencyProperty.Register(nameof(ConversationContactDisplayName), typeof(string), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty ConversationContactDisplayNameHintProperty = DependencyProperty.Register(nameof(ConversationContactDisplayNameHint), typeof(string), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty ButtonsEnabledProperty = DependencyProperty.Register(nameof(ButtonsEnabled), typeof(bool), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty CallEnabledProperty = DependencyProperty.Register(nameof(CallEnabled), typeof(bool), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty CallContactCommandProperty = DependencyProperty.Register(nameof(CallContactCommand), typeof(ICommand), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty RefreshConversationCommandProperty = DependencyProperty.Register(nameof(RefreshConversationCommand), typeof(ICommand), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty ToggleConversationSearchCommandProperty = DependencyProperty.Register(nameof(ToggleConversationSearchCommand), typeof(ICommand), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty CopyContactToClipboardCommandProperty = DependencyProperty.Register(nameof(CopyContactToClipboardCommand), typeof(ICommand), typeof(ConversationMessagesTopMenuBarControl));
        private static readonly DependencyProperty DebugClearConversationCommandProperty = DependencyProperty.Register(nameof(DebugClearConversationCommand), typeof(ICommand), typeof(ConversationMessagesTopMenuBarControl));
        /// <summary>
        /// This is the only registration that passes explicit metadata. Its false default matches
        /// what a bool would get anyway.
        /// </summary>
        private static readonly DependencyProperty IsDebugModeProperty = DependencyProperty.Register(nameof(IsDebugMode), typeof(bool), typeof(ConversationMessagesTopMenuBarControl), new PropertyMetadata(false));


        public ConversationMessagesTopMenuBarControl()
        {
            // InitializeComponent builds the control's content from its markup. Elements declared
            // there exist only after this call returns.
            InitializeComponent();
        }

        /// <summary>
        /// Each command stays null until the host assigns one, so anything that invokes it has to
        /// allow for null.
        /// </summary>
        public ICommand CallContactCommand
        {
            // The value comes from the dependency property system, so it may be a binding result,
            // a style value or a local value.
            get { return (ICommand)GetValue(CallContactCommandProperty); }
            set { SetValue(CallContactCommandProperty, value); }
        }

        public ICommand RefreshConversationCommand
        {
            get { return (ICommand)GetValue(RefreshConversationCommandProperty); }
            set { SetValue(RefreshConversationCommandProperty, value); }
        }

        public ICommand ToggleConversationSearchCommand
        {
            get { return (ICommand)GetValue(ToggleConversationSearchCommandProperty); }
            set { SetValue(ToggleConversationSearchCommandProperty, value); }
        }

        public ICommand CopyContactToClipboardCommand
        {
            get { return (ICommand)GetValue(CopyContactToClipboardCommandProperty); }
            set { SetValue(CopyContactToClipboardCommandProperty, value); }
        }

        public ICommand DebugClearConversationCommand
        {
            get { return (ICommand)GetValue(DebugClearConversationCommandProperty); }
            set { SetValue(DebugClearConversationCommandProperty, value); }
        }

        /// <summary>
        /// The getter returns null until a value is set, because the registration gives no string
        /// default.
        /// </summary>
        public string ConversationContactDisplayName { get { return (string)GetValue(ConversationContactDisplayNameProperty); } set { SetValue(ConversationContactDisplayNameProperty, value); } }

        public string ConversationContactDisplayNameHint { get { return (string)GetValue(ConversationContactDisplayNameHintProperty); } set { SetValue(ConversationContactDisplayNameHintProperty, value); } }

        /// <summary>
        /// The (bool) cast cannot fail on an unset value, because the registered default is false
        /// rather than null.
        /// </summary>
        public bool ButtonsEnabled { get { return (bool)GetValue(ButtonsEnabledProperty); } set { SetValue(ButtonsEnabledProperty, value); } }
        
        /// <summary>
        /// This flag is stored apart from ButtonsEnabled, and setting either one never changes the
        /// other.
        /// </summary>
        public bool CallEnabled { get { return (bool)GetValue(CallEnabledProperty); } set { SetValue(CallEnabledProperty, value); } }

        /// <summary>
        /// The getter reads false until something sets the property, as given by the
        /// PropertyMetadata in its registration.
        /// </summary>
        public bool IsDebugMode { get { return (bool)GetValue(IsDebugModeProperty); } set { SetValue(IsDebugModeProperty, value); } }
    }
}

/*
 * A message-entry control whose dependency properties carry the draft message, the send command,
 * the active SIM subscriptions and brush, thickness and line-count settings. One key handler
 * filters input in the text box: the configured send shortcut runs the command and raises
 * SendMessageButtonClick, Backspace and Delete remove a whole text element (such as a surrogate
 * pair or a letter with combining marks) instead of one UTF-16 unit, and Ctrl+1 to Ctrl+5 pick a
 * subscription by SIM slot. Pasting is limited to Unicode text. The emoji button focuses the box
 * and synthesises the system emoji chord. A context menu, rebuilt each time it opens, lists the
 * subscriptions to choose from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BelbeVo.Components.Data.Messaging;
using BelbeVo.Components.Telephony;
using BelbeVo.UI.Windows.Options;

namespace BelbeVo.UI.Controls.Messaging
{
    public partial class ComposeMessageControl : UserControl
    {
        /// <summary>
        /// Optional command run by the keyboard send shortcut. When it is null, CanExecute yields
        /// null, which is != false, so only the emptiness of the text decides whether a send
        /// happens.
        /// </summary>
        public static readonly DependencyProperty SendMessageCommandProperty =
            DependencyProperty.Register(nameof(SendMessageCommand), typeof(ICommand), typeof(ComposeMessageControl));

        public ComposeMessageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised by both the Send button and the keyboard send shortcut. For the shortcut, the
        /// sender is the text box and the arguments are its KeyEventArgs.
        /// </summary>
        public event RoutedEventHandler? SendMessageButtonClick;

        public ICommand? SendMessageCommand
        {
            get { return (ICommand?)GetValue(SendMessageCommandProperty); }
            set { SetValue(SendMessageCommandProperty, value); }
        }

        /// <summary>
        /// The draft being edited; the send shortcut reads its MessageText to refuse an empty
        /// message.
        /// </summary>
        public static readonly DependencyProperty ComposedMessageProperty = DependencyProperty.Register(
            nameof(ComposedMessage), typeof(ComposedMessageData), typeof(ComposeMessageControl),
            new FrameworkPropertyMetadata(new ComposedMessageData(),
                FrameworkPropertyMetadataOptions.AffectsRender));

        public ComposedMessageData ComposedMessage
        {
            get { return (ComposedMessageData)GetValue(ComposedMessageProperty); }
            set { SetValue(ComposedMessageProperty, value); }
        }

        /// <summary>
        /// Only matters when SendMessageShortcut is Enter. Under the default CtrlEnter shortcut,
        /// Ctrl+Enter sends whatever this flag holds. Under Enter, setting it to false lets plain
        /// Enter fall through to the text box's own handling.
        /// </summary>
        public static readonly DependencyProperty SendMessageOnEnterEnabledProperty = DependencyProperty.Register(
            nameof(SendMessageOnEnterEnabled), typeof(bool), typeof(ComposeMessageControl), new PropertyMetadata(true));

        public bool SendMessageOnEnterEnabled
        {
            get { return (bool)GetValue(SendMessageOnEnterEnabledProperty); }
            set { SetValue(SendMessageOnEnterEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsInputEnabledProperty = DependencyProperty.Register(
            nameof(IsInputEnabled), typeof(bool), typeof(ComposeMessageControl), new PropertyMetadata(true));

        public bool IsInputEnabled
        {
            get { return (bool)GetValue(IsInputEnabledProperty); }
            set { SetValue(IsInputEnabledProperty, value); }
        }

        public static readonly DependencyProperty MaxTextLengthProperty = DependencyProperty.Register(
            nameof(MaxTextLength), typeof(int), typeof(ComposeMessageControl), new PropertyMetadata(int.MaxValue));

        public int MaxTextLength
        {
            get { return (int)GetValue(MaxTextLengthProperty); }
            set { SetValue(MaxTextLengthProperty, value); }
        }

        public static readonly DependencyProperty MinLinesProperty = DependencyProperty.Register(
            nameof(MinLines), typeof(int), typeof(ComposeMessageControl), new PropertyMetadata(1));

        public int MinLines
        {
            get { return (int)GetValue(MinLinesProperty); }
            set { SetValue(MinLinesProperty, value); }
        }

        public static readonly DependencyProperty MaxLinesProperty = DependencyProperty.Register(
            nameof(MaxLines), typeof(int), typeof(ComposeMessageControl), new PropertyMetadata(10));

        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }

        /// <summary>
        /// Null and empty are told apart. The subscription menu shows "Subscriptions not supported"
        /// for null and "No active SIM" for an empty sequence, and Ctrl+digit selection changes
        /// nothing in either case.
        /// </summary>
        public static readonly DependencyProperty ActiveSubscriptionsProperty = DependencyProperty.Register(
            nameof(ActiveSubscriptions), typeof(IEnumerable<ActiveSubscriptionInfo>), typeof(ComposeMessageControl),
            new PropertyMetadata(new List<ActiveSubscriptionInfo>()));

        /// <summary>
        /// Changed by Ctrl+1 to Ctrl+5 and by the subscription menu; both assign only instances
        /// taken from ActiveSubscriptions.
        /// </summary>
        public static readonly DependencyProperty SelectedActiveSubscriptionProperty =
            DependencyProperty.Register(
                nameof(SelectedActiveSubscription), typeof(ActiveSubscriptionInfo), typeof(ComposeMessageControl));

        public ActiveSubscriptionInfo SelectedActiveSubscription
        {
            get { return (ActiveSubscriptionInfo)GetValue(SelectedActiveSubscriptionProperty); }
            set { SetValue(SelectedActiveSubscriptionProperty, value); }
        }

        public IEnumerable<ActiveSubscriptionInfo> ActiveSubscriptions
        {
            get { return (IEnumerable<ActiveSubscriptionInfo>)GetValue(ActiveSubscriptionsProperty); }
            set { SetValue(ActiveSubscriptionsProperty, value); }
        }

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(
            nameof(BorderBrush), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.ActiveBorderBrush));

        public Brush? BorderBrush
        {
            get { return (Brush?)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public static readonly DependencyProperty TextBoxBackgroundProperty = DependencyProperty.Register(
            nameof(TextBoxBackground), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.WindowBrush));

        public Brush? TextBoxBackground
        {
            get { return (Brush?)GetValue(TextBoxBackgroundProperty); }
            set { SetValue(TextBoxBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TextBoxForegroundProperty = DependencyProperty.Register(
            nameof(TextBoxForeground), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.ControlTextBrush));

        public Brush? TextBoxForeground
        {
            get { return (Brush?)GetValue(TextBoxForegroundProperty); }
            set { SetValue(TextBoxForegroundProperty, value); }
        }

        public static readonly DependencyProperty TextBoxDisabledBackgroundProperty = DependencyProperty.Register(
            nameof(TextBoxDisabledBackground), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.ControlBrush));

        public Brush? TextBoxDisabledBackground
        {
            get { return (Brush?)GetValue(TextBoxDisabledBackgroundProperty); }
            set { SetValue(TextBoxDisabledBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TextBoxDisabledForegroundProperty = DependencyProperty.Register(
            nameof(TextBoxDisabledForeground), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.GrayTextBrush));

        public Brush? TextBoxDisabledForeground
        {
            get { return (Brush?)GetValue(TextBoxDisabledForegroundProperty); }
            set { SetValue(TextBoxDisabledForegroundProperty, value); }
        }

        public static readonly DependencyProperty ButtonHoverBackgroundProperty = DependencyProperty.Register(
            nameof(ButtonHoverBackground), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.ControlBrush));

        public Brush? ButtonHoverBackground
        {
            get { return (Brush?)GetValue(ButtonHoverBackgroundProperty); }
            set { SetValue(ButtonHoverBackgroundProperty, value); }
        }

        public static readonly DependencyProperty TextBoxBorderBrushProperty = DependencyProperty.Register(
            nameof(TextBoxBorderBrush), typeof(Brush), typeof(ComposeMessageControl),
            new PropertyMetadata(SystemColors.ActiveBorderBrush));

        public Brush? TextBoxBorderBrush
        {
            get { return (Brush?)GetValue(TextBoxBorderBrushProperty); }
            set { SetValue(TextBoxBorderBrushProperty, value); }
        }

        public static readonly DependencyProperty TextBoxBorderThicknessProperty = DependencyProperty.Register(
            nameof(TextBoxBorderThickness), typeof(Thickness), typeof(ComposeMessageControl),
            new PropertyMetadata(new Thickness(0)));

        public Thickness TextBoxBorderThickness
        {
            get { return (Thickness)GetValue(TextBoxBorderThicknessProperty); }
            set { SetValue(TextBoxBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Defaults to CtrlEnter; MessageText_OnKeyDown shows how it combines with
        /// SendMessageOnEnterEnabled.
        /// </summary>
        public static readonly DependencyProperty SendMessageShortcutProperty = DependencyProperty.Register(
            nameof(SendMessageShortcut), typeof(SendMessageShortcut), typeof(ComposeMessageControl),
            new PropertyMetadata(SendMessageShortcut.CtrlEnter));

        public SendMessageShortcut SendMessageShortcut
        {
            get { return (SendMessageShortcut)GetValue(SendMessageShortcutProperty); }
            set { SetValue(SendMessageShortcutProperty, value); }
        }

        public static readonly DependencyProperty IsSpellCheckEnabledProperty = DependencyProperty.Register(
            nameof(IsSpellCheckEnabled), typeof(bool), typeof(ComposeMessageControl),
            new PropertyMetadata(false));

        public bool IsSpellCheckEnabled
        {
            get { return (bool)GetValue(IsSpellCheckEnabledProperty); }
            set { SetValue(IsSpellCheckEnabledProperty, value); }
        }

        /// <summary>
        /// The change callback applies the new tag at once, but it can only act once the template
        /// holds the text box.
        /// </summary>
        public static readonly DependencyProperty SpellCheckLanguageProperty = DependencyProperty.Register(
            nameof(SpellCheckLanguage), typeof(string), typeof(ComposeMessageControl),
            new PropertyMetadata(null, (d, _) => ((ComposeMessageControl)d).ApplySpellCheckLanguage()));

        public string? SpellCheckLanguage
        {
            get { return (string?)GetValue(SpellCheckLanguageProperty); }
            set { SetValue(SpellCheckLanguageProperty, value); }
        }

        public static readonly DependencyProperty DisabledTextProperty = DependencyProperty.Register(
            nameof(DisabledText), typeof(string), typeof(ComposeMessageControl), new PropertyMetadata(null));

        public string? DisabledText
        {
            get { return (string?)GetValue(DisabledTextProperty); }
            set { SetValue(DisabledTextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Covers a SpellCheckLanguage set before the template existed, when the change
            // callback found no text box to update.
            ApplySpellCheckLanguage();
        }

        /// <summary>
        /// Sets the text box's Language, which WPF spell checking uses to choose its dictionary. A
        /// null or empty tag leaves the current language in place rather than clearing it, and a
        /// missing or non-TextBox MessageText template part makes this a no-op.
        /// </summary>
        private void ApplySpellCheckLanguage()
        {
            if (string.IsNullOrEmpty(SpellCheckLanguage))
            {
                return;
            }

            if (GetTemplateChild("MessageText") is not TextBox textBox)
            {
                return;
            }

            try
            {
                // XmlLanguage.GetLanguage throws for a malformed tag, which the catch below
                // absorbs.
                textBox.Language = System.Windows.Markup.XmlLanguage.GetLanguage(SpellCheckLanguage);
            }
            catch
            {
                // Invalid language tag — keep the current language.
            }
        }

        /// <summary>
        /// Returns how many UTF-16 units the text element ending at position spans, so Backspace
        /// can remove it whole.
        /// </summary>
        private static int GetGraphemeClusterLengthBefore(string text, int position)
        {
            System.Globalization.TextElementEnumerator enumerator =
                System.Globalization.StringInfo.GetTextElementEnumerator(text);

            // Walks elements from the start, remembering the last one that begins before position;
            // the loop stops at the first element starting at or after position.
            int prevIndex = 0, prevLength = 0;
            while (enumerator.MoveNext())
            {
                int currentIndex = enumerator.ElementIndex;
                int currentLength = ((string)enumerator.Current).Length;

                if (currentIndex >= position)
                {
                    break;
                }

                prevIndex = currentIndex;
                prevLength = currentLength;
            }

            // Example: for "a" followed by a two-unit emoji, position 3 remembers the emoji at
            // index 1 with length 2, and 1 + 2 == 3 gives 2. Position 2 falls inside the emoji, 1
            // + 2 != 2 gives 1. Position 0 gives 0, which the caller never asks for because it
            // requires CaretIndex > 0.
            return (prevIndex + prevLength == position) ? prevLength : 1;
        }

        /// <summary>
        /// Returns the UTF-16 length of the text element starting exactly at position, or 1 when
        /// position falls inside an element or past the last one.
        /// </summary>
        private static int GetGraphemeClusterLengthAfter(string text, int position)
        {
            System.Globalization.TextElementEnumerator enumerator =
                System.Globalization.StringInfo.GetTextElementEnumerator(text);

            while (enumerator.MoveNext())
            {
                if (enumerator.ElementIndex == position)
                {
                    return ((string)enumerator.Current).Length;
                }
            }

            return 1;
        }

        /// <summary>
        /// Checks run in this order: send shortcut, whole-element deletion, then SIM selection by
        /// Ctrl+digit. Each branch that acts returns, and any key no branch claims is left
        /// unhandled for the TextBox.
        /// </summary>
        private void MessageText_OnKeyDown(object sender, KeyEventArgs e)
        {
            Key key = e.Key;
            bool isCtrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control,
                isShiftDown = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift,
                isAltDown = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;

            if (key == Key.Return)
            {
                // Plain Enter sends only under the Enter shortcut with the flag on and no modifier
                // held. Under CtrlEnter, Ctrl must be down, and Shift or Alt held as well do not
                // block sending. Shift+Enter under the Enter shortcut falls through unhandled.
                if ((SendMessageOnEnterEnabled && SendMessageShortcut == SendMessageShortcut.Enter &&
                     !isShiftDown && !isCtrlDown && !isAltDown) ||
                    (SendMessageShortcut == SendMessageShortcut.CtrlEnter && isCtrlDown))
                {
                    // An empty message, or a bound command that cannot execute (which disables the
                    // Send button), sends nothing. The key is still marked handled, so the send
                    // shortcut never inserts a line break. Otherwise both the bound command and the
                    // event fire.
                    if (!string.IsNullOrEmpty(ComposedMessage.MessageText) && SendMessageCommand?.CanExecute(null) != false)
                    {
                        // The command runs before the event is raised, so event handlers see
                        // whatever state Execute left behind.
                        SendMessageCommand?.Execute(null);
                        SendMessageButtonClick?.Invoke(sender, e);
                    }

                    e.Handled = true;
                    return;
                }
            }

            // Applies only with no selection; with text selected, the TextBox's own delete removes
            // the selection.
            if (key is Key.Back or Key.Delete)
            {
                TextBox textBox = (TextBox)sender;
                if (textBox.SelectionLength == 0)
                {
                    if (key == Key.Back && textBox.CaretIndex > 0)
                    {
                        int clusterLength = GetGraphemeClusterLengthBefore(textBox.Text, textBox.CaretIndex);
                        // A length of 0 or 1 is an ordinary single unit, so the key is left to the
                        // default Backspace.
                        if (clusterLength <= 1) return;

                        // Example: "a" plus a two-unit emoji with the caret at 3 gives
                        // clusterLength 2, so units 1 and 2 are removed and the caret lands at 1.
                        int newCaretIndex = textBox.CaretIndex - clusterLength;
                        textBox.Text = textBox.Text.Remove(newCaretIndex, clusterLength);
                        textBox.CaretIndex = newCaretIndex;
                        // Marked handled so the TextBox does not delete one more unit after the
                        // replacement.
                        e.Handled = true;
                        return;
                    }
                    else if (key == Key.Delete && textBox.CaretIndex < textBox.Text.Length)
                    {
                        int clusterLength = GetGraphemeClusterLengthAfter(textBox.Text, textBox.CaretIndex);
                        // A single unit, or a caret inside an element, is left to the default
                        // Delete.
                        if (clusterLength <= 1) return;

                        // Setting Text moves the caret to the start, so it is put back where it was.
                        int caretIndex = textBox.CaretIndex;
                        textBox.Text = textBox.Text.Remove(caretIndex, clusterLength);
                        textBox.CaretIndex = caretIndex;
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Ctrl with a top-row or keypad digit 1 to 5 picks the subscription whose SimSlotIndex
            // equals that digit, matched by value rather than by position in the list.
            if (isCtrlDown && (key >= Key.D1 && key <= Key.D5 || key >= Key.NumPad1 && key <= Key.NumPad5))
            {
                int? simIndex = null;
                switch (e.Key)
                {
                    case Key.D1:
                    case Key.NumPad1:
                        simIndex = 1;
                        break;
                    case Key.D2:
                    case Key.NumPad2:
                        simIndex = 2;
                        break;
                    case Key.D3:
                    case Key.NumPad3:
                        simIndex = 3;
                        break;
                    case Key.D4:
                    case Key.NumPad4:
                        simIndex = 4;
                        break;
                    case Key.D5:
                    case Key.NumPad5:
                        simIndex = 5;
                        break;
                }

                ActiveSubscriptionInfo? matched =
                    ActiveSubscriptions?.FirstOrDefault(x => x.SimSlotIndex == simIndex);
                // When no subscription has that slot, or the list is null, the current selection
                // stays as it is.
                if (matched != null)
                {
                    SelectedActiveSubscription = matched;
                }
            }
        }

        /// <summary>
        /// Raises only the event, with no empty-text or CanExecute check; the keyboard path also
        /// executes SendMessageCommand itself.
        /// </summary>
        private void SendMessageButton_OnClick(object sender, RoutedEventArgs e)
        {
            SendMessageButtonClick?.Invoke(sender, e);
        }

        // --- Native input for Win+. --------------------------------------
        // Synthesises the <<Win>> <<.>> key chord with SendInput while the
        // message box has keyboard focus, so the Windows emoji panel inserts
        // the picked emoji directly into the box.
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

        /// <summary>
        /// Managed mirror of the Win32 INPUT record: a type tag followed by a union of
        /// device-specific data.
        /// </summary>
        private struct INPUT
        {
            public uint Type;
            public INPUT_UNION Data;
        }

        /// <summary>
        /// Both members overlay offset 0. The Mouse member is never set here, but it makes the
        /// union as large as MOUSEINPUT, the larger of the two, so Marshal.SizeOf(typeof(INPUT))
        /// gives the size SendInput checks through cbSize.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct INPUT_UNION
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public MOUSEINPUT Mouse;

            [System.Runtime.InteropServices.FieldOffset(0)]
            public KEYBDINPUT Keyboard;
        }

        private struct MOUSEINPUT { public int dx, dy; public uint mouseData, dwFlags, time; public IntPtr dwExtraInfo; }
        private struct KEYBDINPUT { public ushort VirtualKey, ScanCode; public uint Flags, Time; public IntPtr ExtraInfo; }

        /// <summary>
        /// INPUT_KEYBOARD tags a record as keyboard input. A KEYBDINPUT with Flags 0 is a key
        /// press, while KEYEVENTF_KEYUP makes it a release.
        /// </summary>
        private const uint INPUT_KEYBOARD = 1;
        private const ushort VK_LWIN = 0x5B;
        private const ushort VK_OEM_PERIOD = 0xBE;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        private void EmojiPickerButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The emoji panel inserts wherever typing focus lands, so focus
            // the box first and post the chord once the click has settled.
            (GetTemplateChild("MessageText") as TextBox)?.Focus();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Win down, period down, period up, Win up: the period is pressed while Win is
                // still held, and releasing in reverse order leaves no key down.
                var inputs = new INPUT[]
                {
                    new INPUT { Type = INPUT_KEYBOARD, Data = new INPUT_UNION { Keyboard = new KEYBDINPUT { VirtualKey = VK_LWIN } } },
                    new INPUT { Type = INPUT_KEYBOARD, Data = new INPUT_UNION { Keyboard = new KEYBDINPUT { VirtualKey = VK_OEM_PERIOD } } },
                    new INPUT { Type = INPUT_KEYBOARD, Data = new INPUT_UNION { Keyboard = new KEYBDINPUT { VirtualKey = VK_OEM_PERIOD, Flags = KEYEVENTF_KEYUP } } },
                    new INPUT { Type = INPUT_KEYBOARD, Data = new INPUT_UNION { Keyboard = new KEYBDINPUT { VirtualKey = VK_LWIN, Flags = KEYEVENTF_KEYUP } } },
                };
                // cbSize must equal the native INPUT size; the four events are inserted in array
                // order.
                SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT)));
            }), DispatcherPriority.Input);
        }

        /// <summary>
        /// Lets a paste through only when the data holds Unicode text or can be converted to it
        /// (the true argument allows conversion). It then forces that format, so rich content
        /// arrives as plain text, and cancels anything else, such as an image alone.
        /// </summary>
        private void MessageText_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                e.FormatToApply = DataFormats.UnicodeText;
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Opens the button's context menu on a left press, handing it the button's DataContext
        /// first. A sender that isn't a Button, or a button without a ContextMenu, does nothing.
        /// </summary>
        private void SubscriptionSelectorButton_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button? button = sender as Button;
            if (button == null)
            {
                return;
            }

            if (button.ContextMenu == null)
            {
                return;
            }

            button.ContextMenu.DataContext = button.DataContext;
            button.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Rebuilds the items from ActiveSubscriptions on every opening, so the menu reflects the
        /// current list; clearing first keeps items from piling up across openings.
        /// </summary>
        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            if (sender is not ContextMenu contextMenu)
            {
                return;
            }

            contextMenu.Items.Clear();

            if (ActiveSubscriptions == null)
            {
                MenuItem noSubscriptionsMenuItem = new MenuItem { Header = "Subscriptions not supported", IsEnabled = false };
                contextMenu.Items.Add(noSubscriptionsMenuItem);
                return;
            }

            if (!ActiveSubscriptions.Any())
            {
                MenuItem noSubscriptionsMenuItem = new MenuItem { Header = "No active SIM", IsEnabled = false };
                contextMenu.Items.Add(noSubscriptionsMenuItem);
                return;
            }

            foreach (ActiveSubscriptionInfo activeSubscription in ActiveSubscriptions)
            {
                // Tag carries the subscription so the click handler reads it back from the clicked
                // item.
                MenuItem menuItem = new MenuItem { Header = activeSubscription.SimSlotDescription, Tag = activeSubscription };
                menuItem.Click += (o, _) =>
                {
                    SelectedActiveSubscription = (ActiveSubscriptionInfo)((MenuItem)o).Tag;
                };
                contextMenu.Items.Add(menuItem);
            }
        }
    }
}

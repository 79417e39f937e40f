/*
 * Renders one notification panel item with an optional title, body text and up to three optional
 * buttons, and turns clicks on its buttons into the control's own bubbling Button1Click,
 * Button2Click and Button3Click routed events. The inputs are dependency properties, but the
 * layout flags derived from them (title visibility, button visibility and left or right placement)
 * are plain getters, so the control also implements INotifyPropertyChanged. Change callbacks on
 * Title and on each button's text and alignment raise PropertyChanged for the derived names, which
 * is how bindings on those getters know to re-read them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelbeVo.UI.Controls.Messaging
{
    /// <summary>
    /// Interaction logic for NotificationPanelItemControl.xaml
    /// </summary>
    public partial class NotificationPanelItemControl : UserControl, INotifyPropertyChanged
    {
        #region Routed events

        /// <summary>
        /// These events bubble, so a handler on any ancestor can react to a button press of any
        /// item without subscribing to each control. They use RoutedEventHandler, so which button
        /// was pressed is told by the event itself, not by extra data.
        /// </summary>
        public static readonly RoutedEvent Button1ClickEvent = EventManager.RegisterRoutedEvent("Button1Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotificationPanelItemControl));
        public static readonly RoutedEvent Button2ClickEvent = EventManager.RegisterRoutedEvent("Button2Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotificationPanelItemControl));
        public static readonly RoutedEvent Button3ClickEvent = EventManager.RegisterRoutedEvent("Button3Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotificationPanelItemControl));

        #endregion

        #region Dependency properties

        /// <summary>
        /// The item starts visible; the other layout defaults are no margin, padding 6, border
        /// thickness 1, square corners and system control colours.
        /// </summary>
        public static readonly DependencyProperty IsNotificationVisibleProperty = DependencyProperty.Register("IsNotificationVisible", typeof(bool), typeof(NotificationPanelItemControl), new PropertyMetadata(true));
        public static readonly DependencyProperty NotificationMarginProperty = DependencyProperty.Register("NotificationMargin", typeof(Thickness), typeof(NotificationPanelItemControl), new PropertyMetadata(new Thickness(0)));
        /// <summary>
        /// Thickness(6) applies 6 to all four sides, while the TitleMargin default puts 4 only at
        /// the bottom of the title.
        /// </summary>
        public static readonly DependencyProperty NotificationPaddingProperty = DependencyProperty.Register("NotificationPadding", typeof(Thickness), typeof(NotificationPanelItemControl), new PropertyMetadata(new Thickness(6)));
        public static readonly DependencyProperty NotificationBorderThicknessProperty = DependencyProperty.Register("NotificationBorderThickness", typeof(Thickness), typeof(NotificationPanelItemControl), new PropertyMetadata(new Thickness(1)));
        public static readonly DependencyProperty NotificationCornerRadiusProperty = DependencyProperty.Register("NotificationCornerRadius", typeof(CornerRadius), typeof(NotificationPanelItemControl), new PropertyMetadata(new CornerRadius(0)));
        public static readonly DependencyProperty NotificationBackgroundProperty = DependencyProperty.Register("NotificationBackground", typeof(Brush), typeof(NotificationPanelItemControl), new PropertyMetadata(SystemColors.ControlBrush));
        public static readonly DependencyProperty NotificationBorderBrushProperty = DependencyProperty.Register("NotificationBorderBrush", typeof(Brush), typeof(NotificationPanelItemControl), new PropertyMetadata(SystemColors.ActiveBorderBrush));
        public static readonly DependencyProperty NotificationForegroundProperty = DependencyProperty.Register("NotificationForeground", typeof(Brush), typeof(NotificationPanelItemControl), new PropertyMetadata(SystemColors.ControlTextBrush));
        /// <summary>
        /// Title has its own callback because IsTitleVisible is derived from it; Text has none,
        /// since nothing is derived from it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(NotificationPanelItemControl), new PropertyMetadata(string.Empty, OnTitleChanged));
        public static readonly DependencyProperty TitleMarginProperty = DependencyProperty.Register("TitleMargin", typeof(Thickness), typeof(NotificationPanelItemControl), new PropertyMetadata(new Thickness(0, 0, 0, 4)));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(NotificationPanelItemControl), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Each button's text and alignment callbacks all do the same job: they re-announce every
        /// derived button flag, because HasAnyRightAlignedButton depends on all three buttons.
        /// </summary>
        public static readonly DependencyProperty Button1TextProperty = DependencyProperty.Register("Button1Text", typeof(string), typeof(NotificationPanelItemControl), new PropertyMetadata(string.Empty, OnButton1TextChanged));
        public static readonly DependencyProperty Button2TextProperty = DependencyProperty.Register("Button2Text", typeof(string), typeof(NotificationPanelItemControl), new PropertyMetadata(string.Empty, OnButton2TextChanged));
        public static readonly DependencyProperty Button3TextProperty = DependencyProperty.Register("Button3Text", typeof(string), typeof(NotificationPanelItemControl), new PropertyMetadata(string.Empty, OnButton3TextChanged));
        /// <summary>
        /// Defaults to Left, so a button given only text appears in the left slot.
        /// </summary>
        public static readonly DependencyProperty Button1AlignmentProperty = DependencyProperty.Register("Button1Alignment", typeof(HorizontalAlignment), typeof(NotificationPanelItemControl), new PropertyMetadata(HorizontalAlignment.Left, OnButton1AlignmentChanged));
        public static readonly DependencyProperty Button2AlignmentProperty = DependencyProperty.Register("Button2Alignment", typeof(HorizontalAlignment), typeof(NotificationPanelItemControl), new PropertyMetadata(HorizontalAlignment.Left, OnButton2AlignmentChanged));
        /// <summary>
        /// With all three buttons labelled and no alignment set, every button sits on the left and
        /// HasAnyRightAlignedButton is false.
        /// </summary>
        public static readonly DependencyProperty Button3AlignmentProperty = DependencyProperty.Register("Button3Alignment", typeof(HorizontalAlignment), typeof(NotificationPanelItemControl), new PropertyMetadata(HorizontalAlignment.Left, OnButton3AlignmentChanged));

        #endregion

        public NotificationPanelItemControl()
        {
            InitializeComponent();
        }

        #region Click events

        /// <summary>
        /// AddHandler and RemoveHandler let XAML and C# attach to the routed event as if it were a
        /// normal event on this control.
        /// </summary>
        public event RoutedEventHandler Button1Click
        {
            add { AddHandler(Button1ClickEvent, value); }
            remove { RemoveHandler(Button1ClickEvent, value); }
        }

        public event RoutedEventHandler Button2Click
        {
            add { AddHandler(Button2ClickEvent, value); }
            remove { RemoveHandler(Button2ClickEvent, value); }
        }

        public event RoutedEventHandler Button3Click
        {
            add { AddHandler(Button3ClickEvent, value); }
            remove { RemoveHandler(Button3ClickEvent, value); }
        }

        #endregion

        #region Notification panel item associated properties

        /// <summary>
        /// Udává, zda je oznámení viditelné.
        /// </summary>
        public bool IsNotificationVisible
        {
            get { return (bool)GetValue(IsNotificationVisibleProperty); }
            // No callback is registered here, so setting this raises no PropertyChanged of its
            // own; bindings to the dependency property still update through WPF.
            set { SetValue(IsNotificationVisibleProperty, value); }
        }

        /// <summary>
        /// Okraje oznámení.
        /// </summary>
        public Thickness NotificationMargin
        {
            get { return (Thickness)GetValue(NotificationMarginProperty); }
            set { SetValue(NotificationMarginProperty, value); }
        }

        /// <summary>
        /// Vnitřní vzdálenost textu od okraje oznámení, odsazení.
        /// </summary>
        public Thickness NotificationPadding
        {
            get { return (Thickness)GetValue(NotificationPaddingProperty); }
            set { SetValue(NotificationPaddingProperty, value); }
        }

        /// <summary>
        /// Tloušťka okraje oznámení.
        /// </summary>
        public Thickness NotificationBorderThickness
        {
            get { return (Thickness)GetValue(NotificationBorderThicknessProperty); }
            set { SetValue(NotificationBorderThicknessProperty, value); }
        }

        /// <summary>
        /// Zakulacení rohů oznámení.
        /// </summary>
        public CornerRadius NotificationCornerRadius
        {
            get { return (CornerRadius)GetValue(NotificationCornerRadiusProperty); }
            set { SetValue(NotificationCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Barva pozadí oznámení.
        /// </summary>
        public Brush NotificationBackground
        {
            // The default brush comes from SystemColors, so an unstyled item uses the system
            // control colours.
            get { return (Brush)GetValue(NotificationBackgroundProperty); }
            set { SetValue(NotificationBackgroundProperty, value); }
        }

        /// <summary>
        /// Barva linky kolem oznámení.
        /// </summary>
        public Brush NotificationBorderBrush
        {
            get { return (Brush)GetValue(NotificationBorderBrushProperty); }
            set { SetValue(NotificationBorderBrushProperty, value); }
        }

        /// <summary>
        /// Barva popisku tlačítek a textu oznámení.
        /// </summary>
        public Brush NotificationForeground
        {
            get { return (Brush)GetValue(NotificationForegroundProperty); }
            set { SetValue(NotificationForegroundProperty, value); }
        }

        /// <summary>
        /// Volitelný titulek oznámení.
        /// </summary>
        public string Title
        {
            // Title defaults to the empty string rather than null, so IsTitleVisible starts false.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Odsazení titulku oznámení.
        /// </summary>
        public Thickness TitleMargin
        {
            get { return (Thickness)GetValue(TitleMarginProperty); }
            set { SetValue(TitleMarginProperty, value); }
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
        /// Text prvního tlačítka v dolní části okna.
        /// </summary>
        public string Button1Text
        {
            get { return (string)GetValue(Button1TextProperty); }
            // Null and empty text both hide the button, because Button1Visible uses
            // string.IsNullOrEmpty; the change callback then re-announces the placement flags.
            set { SetValue(Button1TextProperty, value); }
        }

        /// <summary>
        /// Text druhého tlačítka v dolní části okna.
        /// </summary>
        public string Button2Text
        {
            get { return (string)GetValue(Button2TextProperty); }
            set { SetValue(Button2TextProperty, value); }
        }

        /// <summary>
        /// Text třetího tlačítka v dolní části okna.
        /// </summary>
        public string Button3Text
        {
            get { return (string)GetValue(Button3TextProperty); }
            set { SetValue(Button3TextProperty, value); }
        }

        /// <summary>
        /// Umístění tlačítka 1 v dolní části okna (vlevo/vpravo).
        /// </summary>
        public HorizontalAlignment Button1Alignment
        {
            // Only Left and Right map to a slot. With Button1Text "OK" and alignment Center,
            // Button1Visible is true but Button1LeftVisibility and Button1RightVisibility are both
            // false, so the button appears in neither slot.
            get { return (HorizontalAlignment)GetValue(Button1AlignmentProperty); }
            set { SetValue(Button1AlignmentProperty, value); }
        }

        /// <summary>
        /// Umístění tlačítka 2 v dolní části okna (vlevo/vpravo).
        /// </summary>
        public HorizontalAlignment Button2Alignment
        {
            get { return (HorizontalAlignment)GetValue(Button2AlignmentProperty); }
            set { SetValue(Button2AlignmentProperty, value); }
        }

        /// <summary>
        /// Umístění tlačítka 3 v dolní části okna (vlevo/vpravo).
        /// </summary>
        public HorizontalAlignment Button3Alignment
        {
            get { return (HorizontalAlignment)GetValue(Button3AlignmentProperty); }
            set { SetValue(Button3AlignmentProperty, value); }
        }

        /// <summary>
        /// Udává, zda je tlačítko 1 v dolní části okna popisku.
        /// </summary>
        public bool Button1Visible => !string.IsNullOrEmpty(Button1Text);

        /// <summary>
        /// Udává, zda je tlačítko 2 v dolní části okna popisku.
        /// </summary>
        public bool Button2Visible => !string.IsNullOrEmpty(Button2Text);

        /// <summary>
        /// Udává, zda je tlačítko 3 v dolní části okna popisku.
        /// </summary>
        public bool Button3Visible => !string.IsNullOrEmpty(Button3Text);

        /// <summary>
        /// Udává, zda je titul viditelný.
        /// </summary>
        public bool IsTitleVisible => !string.IsNullOrEmpty(Title);

        /// <summary>
        /// Udává, zda je tlačítko 1 viditelné vlevo.
        /// </summary>
        public bool Button1LeftVisibility => Button1Visible && Button1Alignment == HorizontalAlignment.Left;

        /// <summary>
        /// Udává, zda je tlačítko 1 viditelné vpravo.
        /// </summary>
        public bool Button1RightVisibility => Button1Visible && Button1Alignment == HorizontalAlignment.Right;

        /// <summary>
        /// Udává, zda je tlačítko 2 viditelné vlevo.
        /// </summary>
        public bool Button2LeftVisibility => Button2Visible && Button2Alignment == HorizontalAlignment.Left;

        /// <summary>
        /// Udává, zda je tlačítko 2 viditelné vpravo.
        /// </summary>
        public bool Button2RightVisibility => Button2Visible && Button2Alignment == HorizontalAlignment.Right;

        /// <summary>
        /// Udává, zda je tlačítko 3 viditelné vlevo.
        /// </summary>
        public bool Button3LeftVisibility => Button3Visible && Button3Alignment == HorizontalAlignment.Left;

        /// <summary>
        /// Udává, zda je tlačítko 3 viditelné vpravo.
        /// </summary>
        public bool Button3RightVisibility => Button3Visible && Button3Alignment == HorizontalAlignment.Right;

        /// <summary>
        /// Udává, zda existuje alespoň jedno tlačítko vpravo v dolní části okna.
        /// </summary>
        public bool HasAnyRightAlignedButton => (Button1Visible && Button1Alignment == HorizontalAlignment.Right) || (Button2Visible && Button2Alignment == HorizontalAlignment.Right) || (Button3Visible && Button3Alignment == HorizontalAlignment.Right);
        #endregion
        #region INotifyPropertyChanged members

        /// <summary>
        /// This event is needed only for the plain getters; dependency properties notify their
        /// bindings on their own.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass names explicitly because they run from static callbacks, where
        /// CallerMemberName would supply the calling method's name instead.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When nothing is listening, PropertyChanged is null and the call is skipped.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A change to any one button input can change HasAnyRightAlignedButton, so every such
        /// change re-raises all six placement flags plus that one, even for buttons that did not
        /// change. For example, moving Button2 with text "Yes" from Left to Right turns
        /// Button2LeftVisibility false and both Button2RightVisibility and HasAnyRightAlignedButton
        /// true.
        /// </summary>
        private void RaiseButtonVisibilityPropertiesChanged()
        {
            OnPropertyChanged(nameof(Button1LeftVisibility));
            OnPropertyChanged(nameof(Button1RightVisibility));
            OnPropertyChanged(nameof(Button2LeftVisibility));
            OnPropertyChanged(nameof(Button2RightVisibility));
            OnPropertyChanged(nameof(Button3LeftVisibility));
            OnPropertyChanged(nameof(Button3RightVisibility));
            // HasAnyRightAlignedButton repeats the three Right checks, so it is true exactly when
            // at least one of the RightVisibility flags is true.
            OnPropertyChanged(nameof(HasAnyRightAlignedButton));
        }

        #endregion

        #region Property change handlers

        /// <summary>
        /// WPF calls this only when the value really changes, so assigning the same text twice
        /// raises nothing; the type test simply skips any object that is not this control type.
        /// </summary>
        private static void OnButton1TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NotificationPanelItemControl pnl) pnl.RaiseButtonVisibilityPropertiesChanged();
        }

        private static void OnButton2TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NotificationPanelItemControl pnl) pnl.RaiseButtonVisibilityPropertiesChanged();
        }

        private static void OnButton3TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NotificationPanelItemControl pnl) pnl.RaiseButtonVisibilityPropertiesChanged();
        }

        /// <summary>
        /// Alignment needs the same re-announcement as text, because each placement flag reads
        /// both. For example, changing a labelled Button1 from Right to Center clears
        /// Button1RightVisibility and can clear HasAnyRightAlignedButton.
        /// </summary>
        private static void OnButton1AlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NotificationPanelItemControl pnl) pnl.RaiseButtonVisibilityPropertiesChanged();
        }

        private static void OnButton2AlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NotificationPanelItemControl pnl) pnl.RaiseButtonVisibilityPropertiesChanged();
        }

        private static void OnButton3AlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NotificationPanelItemControl pnl) pnl.RaiseButtonVisibilityPropertiesChanged();
        }

        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only IsTitleVisible depends on Title, so only that name is raised: an empty or null
            // Title hides the title, and any other text shows it.
            if (d is NotificationPanelItemControl pnl) pnl.OnPropertyChanged(nameof(IsTitleVisible));
        }

        #endregion


        /// <summary>
        /// RaiseEvent makes this control the source of the new event. The incoming event is not
        /// marked handled, so it keeps bubbling alongside the one raised here.
        /// </summary>
        private void Button1_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(Button1ClickEvent));
        }

        /// <summary>
        /// Same pattern as Button1, with Button2ClickEvent and default RoutedEventArgs.
        /// </summary>
        private void Button2_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(Button2ClickEvent));
        }

        private void Button3_OnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(Button3ClickEvent));
        }
    }
}

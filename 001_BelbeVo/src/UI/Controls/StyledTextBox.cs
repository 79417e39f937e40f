/*
 * A TextBox with its own Background, Foreground, BorderBrush and BorderThickness dependency
 * properties, plus disabled-state brushes. All brushes default to system colors, and the border
 * defaults to zero. The CLR properties hide those inherited from Control, so values set through a
 * StyledTextBox reference go to the properties registered here, not to Control's, which keep their
 * own values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelbeVo.UI.Controls
{
    public class StyledTextBox : TextBox
    {
        /// <summary>
        /// Registering the same name is allowed because the owner type differs from Control's; the
        /// default is the system control brush.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(StyledTextBox),
                new PropertyMetadata(SystemColors.ControlBrush));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(StyledTextBox),
                new PropertyMetadata(SystemColors.ControlTextBrush));

        /// <summary>
        /// DisabledBackground and DisabledForeground are not read in this class; they are only
        /// stored for bindings or templates to use.
        /// </summary>
        public static readonly DependencyProperty DisabledBackgroundProperty =
            DependencyProperty.Register("DisabledBackground", typeof(Brush), typeof(StyledTextBox),
                new PropertyMetadata(SystemColors.ControlBrush));

        public static readonly DependencyProperty DisabledForegroundProperty =
            DependencyProperty.Register("DisabledForeground", typeof(Brush), typeof(StyledTextBox),
                new PropertyMetadata(SystemColors.GrayTextBrush));

        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(StyledTextBox),
                new PropertyMetadata(SystemColors.ActiveBorderBrush));

        /// <summary>
        /// Default border is zero thickness on all four sides.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(StyledTextBox),
                new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// Hides Control.Background; code holding the object as a TextBox or Control reaches the
        /// inherited property instead.
        /// </summary>
        public Brush Background
        {
            get { return (Brush) GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush) GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public Brush DisabledBackground
        {
            get { return (Brush) GetValue(DisabledBackgroundProperty); }
            set { SetValue(DisabledBackgroundProperty, value); }
        }

        public Brush DisabledForeground
        {
            get { return (Brush) GetValue(DisabledForegroundProperty); }
            set { SetValue(DisabledForegroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush) GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness) GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }
    }
}

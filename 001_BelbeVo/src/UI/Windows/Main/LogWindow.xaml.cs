using System.ComponentModel;
using System.Windows;
using BelbeVo.Components.Logging;
using LogLib;

namespace BelbeVo.UI.Windows.Main
{
    /// <summary>
    /// Shows the entries logged since startup and then every new one. App keeps one instance and
    /// shows it again, so closing only hides it.
    /// </summary>
    public partial class LogWindow : Window
    {
        public LogWindow(CircularLogBuffer logBuffer)
        {
            InitializeComponent();

            foreach (var entry in logBuffer.GetAll())
            {
                LogTextBox.AppendText(entry + "\r\n");
            }

            LogTextBox.ScrollToEnd();
            Log.AddSyslogWriter(new WpfTextBoxLogger(LogTextBox));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // App shuts down when the main window closes, so a hidden log window does not keep it
            // running.
            e.Cancel = true;
            Hide();
        }
    }
}

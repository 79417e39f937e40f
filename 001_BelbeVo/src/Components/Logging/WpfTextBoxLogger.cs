/*
 * Writes log text into a WPF TextBox by running each append on the application's UI dispatcher; if
 * no Application is running, the message is dropped.
 */
using System.Windows;
using System.Windows.Controls;
using LogLib;

namespace BelbeVo.Components.Logging;

public class WpfTextBoxLogger(TextBox textBox) : TextFormatLogWriter
{
    public override string Name => "WpfWindowsLogger";

    public override void Write(string message)
    {
        Application.Current?.Dispatcher.Invoke(() => textBox.AppendText(message));
    }

    public override void WriteLine(string message)
    {
        Application.Current?.Dispatcher.Invoke(() =>
        {
            textBox.AppendText($"{message}\r\n");
            // Keeps the newest line in view after each append.
            textBox.ScrollToEnd();
        });
    }
}

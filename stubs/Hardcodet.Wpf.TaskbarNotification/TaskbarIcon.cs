// Stand-in for the Hardcodet.NotifyIcon.Wpf package, which NuGet does not serve: only the members
// PelriVan uses. A WPF element that shows balloon tips through a Windows Forms NotifyIcon.
using System.Windows;
using System.Windows.Markup;
using Forms = System.Windows.Forms;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : FrameworkElement
    {
        private readonly Forms.NotifyIcon _notifyIcon = new Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application };

        public TaskbarIcon()
        {
            Visibility = Visibility.Collapsed;
            // The tray icon goes with the program.
            Dispatcher.ShutdownStarted += (sender, e) => _notifyIcon.Dispose();
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            _notifyIcon.Visible = true;
            _notifyIcon.ShowBalloonTip(10000, title, message, (Forms.ToolTipIcon)symbol);
        }
    }
}

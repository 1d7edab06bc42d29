// Stand-in for the maker's CommonControls library: its message box, shown as a WPF message box.
using System;
using System.Windows;

namespace Bravevia.Laser.CommonControls
{
    /// <summary>
    /// Message boxes with the given buttons. A WPF message box can't relabel its buttons, so the
    /// button texts are not shown. The icon is the name of a MessageBoxImage, such as "Error".
    /// </summary>
    public static class CustomMessageBox
    {
        public static MessageBoxResult ShowOK(string message, string caption, string okText, string icon = "None")
        {
            return Show(message, caption, MessageBoxButton.OK, icon);
        }

        public static MessageBoxResult ShowYesNo(string message, string caption, string yesText, string noText, string icon)
        {
            return Show(message, caption, MessageBoxButton.YesNo, icon);
        }

        public static MessageBoxResult ShowOKCancel(string message, string caption, string okText, string cancelText, string icon)
        {
            return Show(message, caption, MessageBoxButton.OKCancel, icon);
        }

        private static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, string icon)
        {
            return MessageBox.Show(message, caption, buttons, Enum.Parse<MessageBoxImage>(icon));
        }
    }
}

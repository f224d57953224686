/*
 * Changes to BoundPassword go through a change callback that writes the text into the PasswordBox
 * and then wires HandlePasswordChanged, which copies later typing back into BoundPassword.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelriVan
{
    /// <summary>
    /// PasswordBox.Password is not a dependency property, so it cannot be bound. The attached
    /// property BoundPassword can, and is kept in step with it both ways.
    /// </summary>
    public static class PasswordBoxAssistant
    {
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxAssistant),
                new FrameworkPropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPassword, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
            if (box == null) return;

            // Detaching first keeps the PasswordChanged event raised by the write below from
            // calling SetBoundPassword again. Re-adding after a -= also means repeated changes
            // never attach the handler twice.
            box.PasswordChanged -= HandlePasswordChanged;
            // A null bound value is shown as an empty box.
            var newPassword = (string)e.NewValue ?? string.Empty;
            // The box is only written when its text differs, so a value that came from the box
            // itself is not written back.
            if (box.Password != newPassword)
            {
                box.Password = newPassword;
            }
            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            SetBoundPassword(box, box.Password);
        }
    }
}

/*
 * Attached property that lets a WPF PasswordBox take part in data binding, since its Password is
 * not a dependency property. It also shows or hides a template TextBlock named Placeholder
 * depending on whether the box is empty. Changes flow both ways: a new bound value is written into
 * the box, and typing writes the box's text back to the bound value. The private IsUpdating flag
 * marks the typing case, so the change callback does not write that text straight back into the
 * box.
 */
using System.Windows;
using System.Windows.Controls;

namespace SwiftHub.Utils;

public static class PasswordBoxHelper
{
    // A null default makes the first bound value, even an empty one, a change, so the box is
    // subscribed to PasswordChanged from the start.
    public static readonly DependencyProperty BoundPassword =
        DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata(null, OnBoundPasswordChanged));

    public static string GetBoundPassword(DependencyObject obj) => (string)obj.GetValue(BoundPassword);
    public static void SetBoundPassword(DependencyObject obj, string value) => obj.SetValue(BoundPassword, value);

    /// <summary>
    /// Per-box flag, false by default, and true only while PasswordChanged pushes the typed text
    /// into BoundPassword.
    /// </summary>
    private static readonly DependencyProperty IsUpdating =
        DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

    private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PasswordBox passwordBox)
        {
            // Detaching first keeps the Password assignment below from raising PasswordChanged and
            // looping back into SetBoundPassword. Removing before adding also keeps the box from
            // being subscribed twice.
            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;

            // When the change came from typing, the box already holds the text, so it is left as
            // it is.
            if (!GetIsUpdating(passwordBox))
                passwordBox.Password = e.NewValue?.ToString() ?? string.Empty;

            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            
            UpdatePlaceholderVisibility(passwordBox);
        }
    }

    private static bool GetIsUpdating(DependencyObject obj) => (bool)obj.GetValue(IsUpdating);
    private static void SetIsUpdating(DependencyObject obj, bool value) => obj.SetValue(IsUpdating, value);

    private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox passwordBox)
        {
            // The flag is set around the write so OnBoundPasswordChanged, which runs inside
            // SetBoundPassword, skips reassigning Password.
            SetIsUpdating(passwordBox, true);
            SetBoundPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
            
            UpdatePlaceholderVisibility(passwordBox);
        }
    }
    
    private static void UpdatePlaceholderVisibility(PasswordBox passwordBox)
    {
        // If the template has no TextBlock named Placeholder, nothing changes.
        if (passwordBox.Template.FindName("Placeholder", passwordBox) is TextBlock placeholder)
        {
            placeholder.Visibility = string.IsNullOrEmpty(passwordBox.Password)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}

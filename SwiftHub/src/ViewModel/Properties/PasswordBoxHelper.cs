/*
 * Adds a bindable BoundPassword attached property to PasswordBox, whose Password is not a
 * dependency property. It keeps the two in step in both directions and shows the template element
 * named Placeholder only while the box is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace SwiftHub.ViewModel.Properties;

public static class PasswordBoxHelper
{
    // A null default makes the first bound value, even an empty one, a change, so the box is
    // subscribed to PasswordChanged from the start.
    public static readonly DependencyProperty BoundPasswordProperty =
        DependencyProperty.RegisterAttached(
            "BoundPassword",
            typeof(string),
            typeof(PasswordBoxHelper),
            new PropertyMetadata(null, OnBoundPasswordChanged));

    public static string GetBoundPassword(DependencyObject obj) =>
        (string)obj.GetValue(BoundPasswordProperty);

    public static void SetBoundPassword(DependencyObject obj, string value) =>
        obj.SetValue(BoundPasswordProperty, value);

    /// <summary>
    /// Pushes a bound value into the box. The handler is detached while Password is set, so the
    /// box's change event does not write the value straight back. Detaching before reattaching also
    /// keeps only one subscription, however often this runs.
    /// </summary>
    private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is PasswordBox passwordBox)
        {
            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;

            // Assigns only when the values differ, so a value that came from the box is not
            // written back into it.
            if (passwordBox.Password != (string)e.NewValue)
                passwordBox.Password = (string)e.NewValue;

            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;

            UpdatePlaceholderVisibility(passwordBox);
        }
    }

    /// <summary>
    /// Copies typed text to the attached property, which passes it to its binding.
    /// </summary>
    private static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox passwordBox)
        {
            SetBoundPassword(passwordBox, passwordBox.Password);
            UpdatePlaceholderVisibility(passwordBox);
        }
    }

    private static void UpdatePlaceholderVisibility(PasswordBox passwordBox)
    {
        // A template without an element named Placeholder is ignored.
        var placeholder = passwordBox.Template.FindName("Placeholder", passwordBox) as TextBlock;
        if (placeholder != null)
        {
            placeholder.Visibility = string.IsNullOrEmpty(passwordBox.Password)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}

/*
 * Window code-behind that exposes an AuthViewModel as a dependency property, copies the typed
 * password into it on each change, and minimizes or closes the window from its buttons.
 */
using SwiftHub.ViewModel.Auth;
using System.Windows;

namespace SwiftHub.View.Auth
{
    /// <summary>
    /// Логика взаимодействия для AuthWindow.xaml
    /// </summary>
    public partial class AuthWindow : Window
    {
        /// <summary>
        /// This default is one AuthViewModel made at registration, shared by every window that
        /// never sets ViewModel.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(AuthViewModel), typeof(AuthWindow),
                new PropertyMetadata((new AuthViewModel
                {
                    Command = new Commands.Auth.AuthCommand()
                })));

        public AuthWindow()
        {
            InitializeComponent();
            // Pushes every password edit into PasswordValue so the view model always holds the
            // latest text.
            UPassword.PasswordChanged += (s, e) =>
            {
                this.ViewModel.PasswordValue = UPassword.Password;
            };
        }

        public AuthViewModel ViewModel
        {
            get => (AuthViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e) { WindowState = WindowState.Minimized; }
        private void CloseButton_Click(object sender, RoutedEventArgs e) { Close(); }
    }
}

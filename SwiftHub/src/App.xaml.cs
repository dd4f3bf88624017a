using System.Windows;
using SwiftHub.View.Auth;

namespace SwiftHub
{
    public partial class App : Application
    {
        /// <summary>
        /// The program starts at the sign-in window; AuthCommand opens the main window from there.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new AuthWindow().Show();
        }
    }
}

/*
 * A BaseViewModel subclass that creates a StartingCommand in a private field and exposes a
 * routed-event handler that shows a message box with fixed text.
 */
using System.Windows;

namespace SwiftHub.ViewModel.Starting
{
    public class StartingViewModel : BaseViewModel
    {
        private Commands.Base.BaseCommand _command =
            new Commands.Starting.StartingCommand();

        public void StartChecking(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("asdasdasd");
        }
    }
}

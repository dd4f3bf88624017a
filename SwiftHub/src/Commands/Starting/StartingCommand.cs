using System.Windows;
using SwiftHub.Commands.Base;
using SwiftHub.ViewModel.Starting;

namespace SwiftHub.Commands.Starting;

/// <summary>
/// Runs the checking of the StartingViewModel passed as the parameter.
/// </summary>
public class StartingCommand : BaseCommand
{
    public override void Execute(object parameter)
    {
        (parameter as StartingViewModel)?.StartChecking(this, new RoutedEventArgs());
    }
}

using SwiftHub.Commands.Base;
using SwiftHub.ViewModel.Pages.Library;

namespace SwiftHub.Commands.Library;

/// <summary>
/// Closes the detailed view of the library app passed as the parameter.
/// </summary>
public class CloseLibraryAppCommand : BaseCommand
{
    public override void Execute(object parameter)
    {
        if (parameter is LibraryAppViewModel app)
            app.Parent.OpenedItem = null;
    }
}

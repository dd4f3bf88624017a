using SwiftHub.Commands.Base;
using SwiftHub.View.Library;
using SwiftHub.ViewModel.Pages.Library;

namespace SwiftHub.Commands.Library;

/// <summary>
/// Shows the detailed view of the library app passed as the parameter in its library page.
/// </summary>
public class OpenLibraryAppCommand : BaseCommand
{
    public override void Execute(object parameter)
    {
        if (parameter is LibraryAppViewModel app)
            app.Parent.OpenedItem = new LibraryAppDetailed(app);
    }
}

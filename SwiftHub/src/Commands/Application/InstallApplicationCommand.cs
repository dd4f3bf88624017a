/*
 * Installs a library app. Execute accepts only a LibraryAppViewModel and shows any failure as an
 * error status, since nothing awaits an async void. InstallAsync downloads the package to a
 * temporary zip, extracts it to the app's folder from ApplicationUtils and deletes the zip even
 * when a step fails.
 */
using SwiftHub.Commands.Base;
using SwiftHub.Enums;
using SwiftHub.Models;
using SwiftHub.Utils;
using SwiftHub.ViewModel.Pages.Library;

namespace SwiftHub.Commands.Application;

/// <summary>
/// Downloads the library app passed as the parameter and unpacks it into AppPathInstall under
/// its name without spaces, where ApplicationUtils looks for it.
/// </summary>
public class InstallApplicationCommand : BaseCommand
{
    public override async void Execute(object parameter)
    {
        if (!(parameter is LibraryAppViewModel app))
            return;

        try
        {
            await InstallAsync(app);
        }
        catch (Exception ex)
        {
            new Status { State = EStatus.Error, Message = "Не удалось установить приложение: " + ex.Message }.ShowMessage();
        }
    }

    public async Task InstallAsync(LibraryAppViewModel app)
    {
        var application = app.AppItem;
        // A fresh GUID in the name keeps repeated or parallel downloads of one app from sharing a
        // file.
        var zipPath = Path.Combine(Path.GetTempPath(), $"{application.Guid}-{Guid.NewGuid():N}.zip");
        try
        {
            await AppDefault.AppDefault.DownloadService.DownloadFileWithProgressAsync(null, application, AppDefault.AppDefault.ApiClient.GetUserToken(), zipPath);
            ZipUtils.ExtractZip(zipPath, ApplicationUtils.GetApplicationPath(application));
        }
        finally
        {
            File.Delete(zipPath);
        }
        // The installed state is read back from disk, not assumed.
        app.IsInstalled = ApplicationUtils.IsInstalledApplication(application);
    }
}

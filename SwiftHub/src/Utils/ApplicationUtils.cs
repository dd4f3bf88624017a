/*
 * Works out an application's install folder under the configured install root. From that folder it
 * decides whether the app is installed and whether its executable's file version differs from the
 * version in the app's metadata.
 */
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.AppDefault;

namespace SwiftHub.Utils;

public static class ApplicationUtils
{
    public static string GetApplicationPath(ApplicationDetailedResponse<string> app)
    {
        // Spaces are stripped from the name, so an app called My App lives in the folder MyApp
        // under AppPathInstall.
        return Path.Combine(AppDefault.AppDefault.AppPathInstall, app.Name.Replace(" ", ""));
    }

    public static bool IsInstalledApplication(ApplicationDetailedResponse<string> app)
    {
        var pathApp = GetApplicationPath(app);
        
        // Installed means only that the folder exists; its contents are not checked.
        if (Directory.Exists(pathApp))
            return true;

        return false;
    }
    
    public static bool IsNewerVersionAvailable(ApplicationDetailedResponse<string> app)
    {
        var pathApp = GetApplicationPath(app);

        if (Directory.Exists(pathApp))
        {
            // Only the first .exe in the top folder is examined. A folder with no executable
            // counts as having no update.
            var exeFile = Directory.GetFiles(pathApp, "*.exe").FirstOrDefault();

            if (exeFile == null)
                return false;

            var installedVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(exeFile);

            if (installedVersion.FileVersion != app.Metadata.Version)
            {
                return true;
            }
        }

        return false;
    }
}

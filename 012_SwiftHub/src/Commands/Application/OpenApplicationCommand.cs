using SwiftHub.Commands.Base;
using SwiftHub.Enums;
using SwiftHub.Models;
using SwiftHub.ViewModel.Pages.Library;
using SwiftProsessHelper.Validator;

namespace SwiftHub.Commands.Application;

/// <summary>
/// Opens the installed library app passed as the parameter through the validator.
/// </summary>
public class OpenApplicationCommand : BaseCommand
{
    public override async void Execute(object parameter)
    {
        if (!(parameter is LibraryAppViewModel app))
            return;

        try
        {
            await OpenAsync(app);
        }
        catch (Exception ex)
        {
            new Status { State = EStatus.Error, Message = "Не удалось открыть приложение: " + ex.Message }.ShowMessage();
        }
    }

    /// <summary>
    /// Starts the validator on the app's exe with is-open-app set and returns its answer.
    /// </summary>
    public async Task<string> OpenAsync(LibraryAppViewModel app)
    {
        var application = app.AppItem;
        var folder = Path.Combine(AppDefault.AppDefault.AppPathInstall, application.Name.Replace(" ", ""));
        var exe = Directory.GetFiles(folder, "*.exe").FirstOrDefault()
            ?? throw new FileNotFoundException("Исполняемый файл приложения не найден", folder);

        var validator = new ValidatorController(AppDefault.AppDefault.ValidatorPath);
        validator.RunApp(exe, application.Metadata.Version, application.Guid, AppDefault.AppDefault.ApiClient.GetUserToken(), isOpenApp: true);
        return await validator.GetValidationResult();
    }
}

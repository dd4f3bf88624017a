using Newtonsoft.Json.Linq;
using SwiftHub.Commands.Base;
using SwiftHub.Enums;
using SwiftHub.Models;
using SwiftHub.Utils;
using SwiftHub.ViewModel.Pages.Library;
using SwiftProsessHelper.Validator;

namespace SwiftHub.Commands.Application;

/// <summary>
/// Opens the installed library app passed as the parameter through the validator. A pass stays
/// silent; a refusal, or an app that was not started, shows the validator's message.
/// </summary>
public class OpenApplicationCommand : BaseCommand
{
    public Status Status { get; } = new Status();

    public override async void Execute(object parameter)
    {
        if (!(parameter is LibraryAppViewModel app))
            return;

        try
        {
            await OpenAsync(app);
            if (Status.State == EStatus.Error)
                Status.ShowMessage();
        }
        catch (Exception ex)
        {
            new Status { State = EStatus.Error, Message = "Не удалось открыть приложение: " + ex.Message }.ShowMessage();
        }
    }

    /// <summary>
    /// Starts the validator on the app's exe with is-open-app set and returns its answer. Status
    /// holds Success when the answer passed and started the app, else Error with its message.
    /// </summary>
    public async Task<string> OpenAsync(LibraryAppViewModel app)
    {
        var application = app.AppItem;
        var folder = ApplicationUtils.GetApplicationPath(application);
        var exe = Directory.GetFiles(folder, "*.exe").FirstOrDefault()
            ?? throw new FileNotFoundException("Исполняемый файл приложения не найден", folder);

        var validator = new ValidatorController(AppDefault.AppDefault.ValidatorPath);
        validator.RunApp(exe, application.Metadata.Version, application.Guid, AppDefault.AppDefault.ApiClient.GetUserToken(), isOpenApp: true);
        var answer = await validator.GetValidationResult();
        var reply = JObject.Parse(answer);
        Status.State = (bool?)reply["Passed"] == true && (bool?)reply["Started"] == true ? EStatus.Success : EStatus.Error;
        Status.Message = (string)(reply["Message"] ?? reply["ResponceMessage"]);
        return answer;
    }
}

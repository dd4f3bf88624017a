using System.Windows;
using SwiftHub.Commands.Base;
using SwiftHub.Enums;
using SwiftHub.Models;
using SwiftHub.Models.User;
using SwiftHub.View.Auth;
using SwiftHub.View.Main;
using SwiftHub.ViewModel.Auth;

namespace SwiftHub.Commands.Auth;

/// <summary>
/// Signs in with the sign-in window's fields; the parameter is that window. On success the main
/// window replaces it, on failure Status shows the server's message.
/// </summary>
public class AuthCommand : BaseCommand
{
    public Status Status { get; } = new Status();

    public override async void Execute(object parameter)
    {
        if (!(parameter is AuthWindow window))
            return;

        if (await SignInAsync(window.ViewModel))
            OpenMainWindow(window);
        else
            Status.ShowMessage();
    }

    /// <summary>
    /// Signs in through AppDefault's AuthService, then saves the fields when IsDontExit is set and
    /// forgets them when it is not, and keeps the signed-in user in AppDefault.User.
    /// </summary>
    public async Task<bool> SignInAsync(AuthViewModel viewModel)
    {
        try
        {
            var response = await AppDefault.AppDefault.AuthService.LoginAsync(viewModel.Login, viewModel.PasswordValue);
            if (response?.Data == null)
                return Fail(response?.Message ?? "Не удалось войти");
        }
        catch (Exception ex)
        {
            return Fail(ex.Message);
        }

        if (viewModel.IsDontExit)
            viewModel.AppDataManager.SaveData(new UserData { Login = viewModel.Login, Password = viewModel.PasswordValue, IsDontExit = true });
        else
            viewModel.AppDataManager.DeleteData();
        AppDefault.AppDefault.User = new UserData { Login = viewModel.Login, IsDontExit = viewModel.IsDontExit };

        Status.State = EStatus.Success;
        Status.Message = "Вход выполнен";
        return true;
    }

    private bool Fail(string message)
    {
        Status.State = EStatus.Error;
        Status.Message = message;
        return false;
    }

    private static void OpenMainWindow(Window window)
    {
        new MainWindow().Show();
        window.Close();
    }
}

/*
 * Holds the login form's fields for binding and fills them on construction from a saved UserData
 * record loaded through AppDataManager. Each setter raises a change notification under its own
 * property name.
 */
using System.Security;
using System.Windows.Controls;
using System.Windows.Threading;
using SwiftHub.Models.User;
using WeldeTor.Utils;
using SwiftHub.Commands.Auth;
using SwiftHub.Commands.Base;

namespace SwiftHub.ViewModel.Auth;

public class AuthViewModel : BaseViewModel
{
    /// <summary>
    /// AuthCommand is the default, and replacing Command notifies the view so bound controls pick
    /// up the new command.
    /// </summary>
    private BaseCommand _command = new AuthCommand();
    
    private string _login = "";
    private string _password = "";
    private bool _isDontExit = false;
    
    /// <summary>
    /// As a field initializer, this runs before the constructor body that reads the saved data from
    /// it.
    /// </summary>
    public AppDataManager AppDataManager = new(typeof(UserData).Name, "swiftlylink", "swifthub", true);
    
    public BaseCommand Command
    {
        get => _command;
        set
        {
            _command = value;
            Update(nameof(Command));
        }
    }

    public string Login 
    {
        get => _login;
        set
        {
            _login = value;
            Update(nameof(Login));
        }
    }
    
    public string PasswordValue
    {
        get => _password;
        set
        {
            _password = value;
            Update(nameof(PasswordValue));
        }
    }

    public bool IsDontExit
    {
        get => _isDontExit;
        set
        {
            _isDontExit = value;
            Update(nameof(IsDontExit));
        }
    }

    public AuthViewModel()
    {
        // The record's fields go through the property setters, so the view is notified of the
        // restored login, password and flag.
        var data = AppDataManager.LoadData<UserData>();
        
        Login = data.Login;
        PasswordValue = data.Password;
        IsDontExit = data.IsDontExit;
    }
}

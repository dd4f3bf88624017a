using SwiftHub.Enums;

namespace SwiftHub.Models.User;

/// <summary>
/// The signed-in user's saved sign-in fields and display currency.
/// </summary>
public class UserData
{
    public string Login { get; set; } = "";
    public string Password { get; set; } = "";
    public bool IsDontExit { get; set; }
    public ECurrency Currency { get; set; } = ECurrency.RUB;
}

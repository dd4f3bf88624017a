/*
 * Holds a state and a message and raises an event on every assignment, so a view model can follow
 * both. It can also show the message in a WPF message box whose icon follows the current state.
 */
using SwiftHub.Enums;
using System.Windows;

namespace SwiftHub.Models;

public class Status
{
    private EStatus _state;
    private string _message;

    public delegate void UpdateState(EStatus value);
    public delegate void UpdateMessage(string value);

    public event UpdateState OnStateUpdate;
    public event UpdateMessage OnMessageUpdate;
    
    /// <summary>
    /// The event fires on every set, even when the new value equals the old one, so handlers must
    /// tolerate repeats.
    /// </summary>
    public EStatus State
    {
        get => _state;
        set
        {
            _state = value;
            OnStateUpdate?.Invoke(value);
        }
    }

    public string Message
    {
        get => _message;
        set
        {
            _message = value;
            OnMessageUpdate?.Invoke(value);
        }
    }
    
    public void ShowMessage()
    {
        // The icon is picked from State at the moment of the call, so set State before calling
        // this.
        MessageBox.Show(Message, "Уведомление", MessageBoxButton.OK, GetIconAtState(State));
    }
    
    /// <summary>
    /// Success maps to the asterisk icon, Error to the hand and Warning to the exclamation, while
    /// None and any value outside the enum show no icon.
    /// </summary>
    private MessageBoxImage GetIconAtState(EStatus status)
    {
        return status switch
        {
            EStatus.None => MessageBoxImage.None,
            EStatus.Success => MessageBoxImage.Asterisk,
            EStatus.Error => MessageBoxImage.Hand,
            EStatus.Warning => MessageBoxImage.Exclamation,
            _ => MessageBoxImage.None
        };
    }
}

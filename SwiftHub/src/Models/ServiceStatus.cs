/*
 * Carries the outcome of a service operation as a message and a success flag, and the two static
 * factories build the success and error forms, so callers never set IsSeccess by hand.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace SwiftHub.Models;

public class ServiceStatus
{
    public string Message { get; set; }
    public bool IsSeccess { get; set; }
    
    public static ServiceStatus SeccessMessage(string message)
    {
        return new ServiceStatus()
        {
            Message = message,
            IsSeccess = true
        };
    }
    
    public static ServiceStatus ErrorMessage(string message)
    {
        return new ServiceStatus()
        {
            Message = message,
            IsSeccess = false
        };
    }
}

/*
 * Installs, uninstalls and reinstalls a Windows service from its executable through
 * ManagedInstallerClass, turning failures into a ServiceStatus instead of letting exceptions
 * escape. After an install, it looks for the service name among the services registered on the
 * machine and, if one matches, starts that service. Progress and errors on that start path go only
 * through the static OnServiceUpdate event, never into the returned status. Reinstall runs
 * uninstall and then install on the same path.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using SwiftHub.Models;

namespace SwiftHub.Service
{
    public class ServiceManager
    {
        public delegate void ServiceUpdated(string message);
        /// <summary>
        /// The event is static, so a handler receives messages from every call in the process and
        /// stays subscribed until it is removed.
        /// </summary>
        public static event ServiceUpdated OnServiceUpdate;
        public static ServiceStatus InstallService(string serviceExePath)
        {
            // For a missing file, install reports through both the event and the returned status,
            // while UninstallService reports only through the status.
            if (string.IsNullOrWhiteSpace(serviceExePath) || !File.Exists(serviceExePath))
            {
                OnServiceUpdate?.Invoke("Service executable not found.");
                return ServiceStatus.ErrorMessage("Service executable not found.");
            }

            try
            {
                // Runs the installer classes contained in the assembly at this path, as
                // installutil does; a failure arrives as an exception and is caught below.
                ManagedInstallerClass.InstallHelper(new[] { serviceExePath });

                // When no registered service matches, the name comes back null, or empty after a
                // lookup error, and the start is skipped.
                string serviceName = GetServiceNameFromExe(serviceExePath);
                if (!string.IsNullOrEmpty(serviceName))
                {
                    StartService(serviceName);
                }

                // StartService swallows its own failures, so the install is reported as successful
                // once InstallHelper returns.
                return ServiceStatus.SeccessMessage("Service installed and started successfully.");
            }
            catch (Exception ex)
            {
                return ServiceStatus.ErrorMessage("Error installing service: " + ex.Message);
            }
        }

        public static ServiceStatus UninstallService(string serviceExePath)
        {
            if (string.IsNullOrWhiteSpace(serviceExePath) || !File.Exists(serviceExePath))
            {
                return ServiceStatus.ErrorMessage("Service executable not found.");
            }

            try
            {
                // The /u switch makes the same helper run the uninstall path of those installer
                // classes.
                ManagedInstallerClass.InstallHelper(new[] { "/u", serviceExePath });
                return ServiceStatus.SeccessMessage("Service uninstalled successfully.");
            }
            catch (Exception ex)
            {
                return ServiceStatus.ErrorMessage("Error uninstalling service: " + ex.Message);
            }
        }
        
        public static ServiceStatus ReinstallService(string serviceExePath)
        {
            try
            {
                // Both calls return their result instead of throwing, so a failed uninstall, e.g.
                // when nothing is installed yet, does not stop the install. A failed install is
                // returned as it is.
                UninstallService(serviceExePath);
                var installStatus = InstallService(serviceExePath);
                if (!installStatus.IsSeccess)
                    return installStatus;
                return ServiceStatus.SeccessMessage("Service reinstalled successfully.");
            }
            catch (Exception ex)
            {
                return ServiceStatus.ErrorMessage("Error reinstalling service: " + ex.Message);
            }
        }
        
        private static void StartService(string serviceName)
        {
            try
            {
                using (var sc = new ServiceController(serviceName))
                {
                    // Only a Stopped service is started and a Paused one continued. Any other
                    // state, including StartPending, is reported as already running.
                    if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.Paused)
                    {
                        if (sc.Status == ServiceControllerStatus.Paused)
                            sc.Continue();
                        else
                            sc.Start();
                        // A wait longer than ten seconds throws a timeout exception, which the
                        // catch below turns into an event message.
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                        OnServiceUpdate?.Invoke($"Service '{serviceName}' started successfully.");
                    }
                    else
                    {
                        OnServiceUpdate?.Invoke($"Service '{serviceName}' is already running.");
                    }
                }
            }
            catch (Exception ex)
            {
                OnServiceUpdate?.Invoke($"Error starting service '{serviceName}': {ex.Message}");
            }
        }

        /// <summary>
        /// Matches by case-insensitive substring: for C:\svc\Agent.exe the name is Agent, which
        /// matches both Agent and AgentHost. The first service in the order GetServices returns
        /// wins.
        /// </summary>
        private static string GetServiceNameFromExe(string serviceExePath)
        {
            try
            {
                var exeName = Path.GetFileNameWithoutExtension(serviceExePath);
                
                var service = ServiceController.GetServices()
                    .FirstOrDefault(s => s.ServiceName.IndexOf(exeName, StringComparison.OrdinalIgnoreCase) >= 0);

                // This is null when no service name contains the executable name.
                return service?.ServiceName;
            }
            catch (Exception ex)
            {
                OnServiceUpdate?.Invoke($"Error getting service name: {ex.Message}");
            }

            // Reached only after an exception, and it gives the empty string rather than null.
            return string.Empty;
        }
    }
}

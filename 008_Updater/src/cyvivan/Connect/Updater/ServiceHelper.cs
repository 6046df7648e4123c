/*
 * Stops and starts a Windows service through a ServiceController, and after a stop makes sure the
 * service's process is really gone. The constructor records the service name and looks up the
 * service's process id, first through WMI and then by process name. StartService repeats that
 * lookup once the service runs, so a later StopService watches the current process. StopService
 * asks the service to stop and waits up to two minutes. It then kills configuration tool processes
 * found in the parent folder of this program's base directory. Finally it polls for the recorded
 * process and kills it if it outlives the polling limit.
 */
namespace cyvivan.Connect.Updater
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.ServiceProcess;
    using System.Threading;
    using log4net;

    using ServiceStack;

    /// <summary>
    /// A helper class to stop and start the cyvivan.Connect service.
    /// </summary>
    public class ServiceHelper : IDisposable
    {
        /// <summary>
        /// A <see cref="ILog"/> instance, which is used for logging.
        /// </summary>
        private static log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(ServiceHelper));

        /// <summary>
        /// Number of 5-second polls StopService allows before killing the process. The check is
        /// trialNum &gt; MAX_TRIALS, so the kill comes at trialNum 31, after 31 sleeps, about 155
        /// seconds.
        /// </summary>
        private const int MAX_TRIALS = 30;

        /// <summary>
        /// Timeout for waiting for the service to stop and also to restart.
        /// </summary>
        private static readonly TimeSpan s_timeOut = new TimeSpan(0, 2, 0);

        /// <summary>
        /// <see cref="ServiceController"/> instance for the cyvivan.Connect service.
        /// </summary>
        private ServiceController _serviceController;

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName { get; private set; }

        /// <summary>
        /// Gets the id of the process.
        /// </summary>
        /// <value>The id of the process.</value>
        public int ProcessId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceHelper"/> class.
        /// </summary>
        public ServiceHelper(string serviceName)
        {
            this.ServiceName = serviceName;
            this._serviceController = new ServiceController(serviceName);

            // Runs in the constructor so ProcessId is known before StopService. If both lookups
            // fail it stays 0, which StopService treats as unknown.
            this.DiscoverProcessId();
        }

        private void DiscoverProcessId()
        {
            try
            {
                // WMI reports ProcessId as an unsigned integer, hence the cast to uint before int.
                // Any failure here, such as an unknown service name, falls through to the search
                // by process name.
                ManagementObject getPIDWMI = new ManagementObject("Win32_service.Name='" + this.ServiceName + "'");
                object propertyValue = getPIDWMI.GetPropertyValue("ProcessId");
                this.ProcessId = (int)(uint)propertyValue;
                s_log.Debug(string.Format("Process id for service {0} discovered: {1}", this.ServiceName, this.ProcessId));
            }
            catch (Exception exc)
            {
                s_log.Warn("Could not discover process id by wmi search (service name: " + this.ServiceName + "). Search by process name instead.", exc);

                try
                {
                    Process[] processesByName = Process.GetProcessesByName("cyvivan.Connect");
                    // Only a single unambiguous match is used. With zero or several processes
                    // ProcessId keeps its earlier value, which is 0 on the first call or the
                    // previous id when called again from StartService.
                    if (processesByName != null && processesByName.Length == 1)
                    {
                        this.ProcessId = processesByName[0].Id;
                        s_log.Debug(string.Format("Process id for service {0} discovered: {1}", this.ServiceName, this.ProcessId));
                    }
                    else
                    {
                        s_log.Warn("Could not discover process id by search for process");
                    }
                }
                catch (Exception exc2)
                {
                    s_log.Warn("Could not discover process id by search for process", exc2);
                }
            }
        }

        public void StopService()
        {
            bool serviceStopped = false;
            // Stop is only requested when the service is neither stopped nor already stopping, but
            // the wait below runs in every case.
            if (this._serviceController.Status != ServiceControllerStatus.Stopped && this._serviceController.Status != ServiceControllerStatus.StopPending)
            {
                s_log.Debug("Stopping service.");
                this._serviceController.Stop();
                s_log.Debug("Waiting for service to stop.");
            }

            try
            {
                this._serviceController.WaitForStatus(ServiceControllerStatus.Stopped, s_timeOut);
                s_log.InfoFormat("Service '{0}' has been stopped.", this.ServiceName);
                serviceStopped = true;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // A timeout is only logged here. serviceStopped stays false, and the process check
                // below decides whether to throw.
                s_log.WarnFormat("Timeout: Could not stop service in {0}.", s_timeOut);
            }

            try
            {
                foreach (var configProcess in Process.GetProcessesByName("cyvivan.Connect.Configuration"))
                {
                    var procPath = configProcess.MainModule?.FileName;
                    // A process is killed when its path cannot be read or when its folder equals
                    // the parent of this program's base directory. Trailing separators are trimmed
                    // first so GetParent climbs one level, e.g. C:\App\Updater\ gives C:\App.
                    // Tools in other folders are left running.
                    if (string.IsNullOrWhiteSpace(procPath) ||
                        Path.GetDirectoryName(procPath) == Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)).FullName)
                    {
                        s_log.DebugFormat("Config tool open. Trying to kill process {0}-{1}".Fmt(configProcess.Id, configProcess.ProcessName));
                        configProcess.Kill();
                        s_log.DebugFormat("Process {0}-{1} has been killed.".Fmt(configProcess.Id, configProcess.ProcessName));
                    }
                    else
                    {
                        s_log.Debug("Ignore config tool in other folder: " + procPath);
                    }
                }
            }
            catch (Exception exc)
            {
                s_log.Warn("Could not kill config tool.", exc);
            }

            // With a known id, the process must disappear regardless of what the service
            // controller reported.
            if (this.ProcessId > 0)
            {
                int trialNum = 0;
                while (Process.GetProcesses().Any(pr => pr.Id == this.ProcessId))
                {
                    if (trialNum > MAX_TRIALS)
                    {
                        // The process is looked up again because it may have exited since the loop
                        // condition was checked. If it is gone, the exception below is thrown
                        // rather than the loop ending normally.
                        var proc = Process.GetProcesses().FirstOrDefault(pr => pr.Id == this.ProcessId);
                        if (proc != null)
                        {
                            s_log.WarnFormat("Could not stop process after {0} trials. Trying to kill process now.", trialNum);
                            proc.Kill();
                            s_log.Debug("Waiting shortly after killing process.");
                            // After Kill the process gets five seconds to vanish before one final
                            // check. If it is still listed, the method fails.
                            Thread.Sleep(5000);
                            if (Process.GetProcesses().Any(pr => pr.Id == this.ProcessId))
                            {
                                throw new Exception("Could not kill process.");
                            }

                            s_log.Debug("Process killed.");
                            break;
                        }
                        else
                        {
                            throw new Exception("Could not stop service because there are still running processes. Number of trials surpassed.");
                        }
                    }

                    s_log.Debug("cyvivan.Connect.exe process still running. Wait for a little bit longer and check again...");
                    Thread.Sleep(5000);
                    trialNum++;
                }
            }
            else
            {
                // Without an id, a stop confirmed by the controller is accepted, and only a
                // timed-out stop is an error.
                s_log.Warn("Did not check for running processes because process id could not be discovered earlier.");
                if (!serviceStopped)
                {
                    throw new Exception("Could not kill process manually because id could not be discovered.");
                }
            }
        }

        /// <summary>
        /// Starts the cyvivan.Connect service.
        /// </summary>
        public void StartService()
        {
            // Mirrors StopService: Start is only called when the service is neither running nor
            // starting, and the wait applies either way.
            if (this._serviceController.Status != ServiceControllerStatus.Running && this._serviceController.Status != ServiceControllerStatus.StartPending)
            {
                s_log.Debug("Starting service.");
                this._serviceController.Start();
                s_log.Debug("Waiting for service to start.");
            }

            try
            {
                this._serviceController.WaitForStatus(ServiceControllerStatus.Running, s_timeOut);
                s_log.InfoFormat("Service '{0}' has been started.", this.ServiceName);
                // Refreshes ProcessId for the newly started process so a later StopService does
                // not watch the old id.
                this.DiscoverProcessId();
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                s_log.Error("Timeout: Could not restart service.");
                // Unlike StopService, a timeout here is rethrown to the caller.
                throw;
            }
        }

        public void Dispose()
        {
        }
    }
}

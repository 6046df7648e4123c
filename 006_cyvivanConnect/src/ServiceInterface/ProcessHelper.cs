/*
 * Collects Windows process utilities for the host executable: detecting a launch by the service
 * control process, finding its service name, and checking elevation and the LocalSystem account.
 * It also reports build symbols, starts processes with the runas verb, and exchanges JSON with
 * console helper programs. Service-name lookup queries WMI for installed services and falls back
 * to a name built from the install directory. The console-app calls pass the request type's
 * assembly-qualified name as the command line and the request as JSON on standard input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Security.Principal;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using NVelocity;
using ServiceStack;
using ServiceStack.IO;
using ServiceStack.Logging;
using ServiceStack.Text;
using cyvivan.Connect.ServiceInterface.Migrations;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class ProcessHelper
    {
        private static ILog log = LogManager.GetLogger(typeof(ProcessHelper));
        private const string SERVICE_NAME = "cyvivan.Connect";

        /// <summary>
        /// Evaluated once, on first Value access, and cached. WMI returns the current process's
        /// record to get its parent id, and only a parent whose process name is "services" gives
        /// true. An InvalidOperationException or ArgumentException during the check gives false.
        /// </summary>
        public static readonly Lazy<bool> IsRunningAsAService = new Lazy<bool>(() =>
        {
            try
            {
                var mos = new ManagementObjectSearcher($"SELECT * FROM Win32_Process WHERE ProcessId = {Process.GetCurrentProcess().Id}");
                foreach (ManagementObject mo in mos.Get())
                {
                    var processName = mo["Name"].ToString();
                    var parentPid = StringHelper.ToInt(mo["ParentProcessId"]);
                    if (parentPid > 0)
                    {
                        log.DebugFormat("Parent process: {0} (1)", parentPid);
                        // If the parent has already exited, GetProcessById throws, and the
                        // check then falls back to false.
                        var parentProcess = Process.GetProcessById(parentPid);
                        // ProcessName omits the .exe extension, so this compares against the bare
                        // name.
                        if (parentProcess != null && parentProcess.ProcessName == "services")
                        {
                            log.Debug("Started by the Windows services process");
                            return true;
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentException)
            {
            }

            return false;
        });

        /// <summary>
        /// Uses the install directory name as the instance name. For example, a base directory
        /// ending in "\Site A\" gives "cyvivan.Connect(Site_A)". A directory named exactly like the
        /// constant gives the bare name.
        /// </summary>
        public static string GetDefaultServiceName()
        {
            // Starting from the constant means a failure to read the base directory returns the
            // bare constant.
            var serviceName = SERVICE_NAME;
            try
            {
                serviceName = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
                log.DebugFormat("Service name: {0}", serviceName);
            }
            catch (Exception ex)
            {
                log.Error("Could not determine base directory.", ex);
            }
            if (serviceName == SERVICE_NAME)
            {
                return SERVICE_NAME;
            }

            // Only spaces are replaced; other characters of the directory name pass through
            // unchanged.
            return $"{SERVICE_NAME}({serviceName})".Replace(' ', '_');
        }

        public static string GetActualServiceName()
        {
            try
            {
                // Lower-cased so the Contains check on each service's PathName ignores case;
                // PathName can hold quotes and arguments around the path, hence a substring test.
                var currentAssemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cyvivan.Connect.exe").ToLower();
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Service where Name like '%cyvivan.Connect%'");
                var objects = searcher.Get();
                foreach (ManagementObject service in objects)
                {
                    // With exactly one matching service it is taken even if its path differs; with
                    // several, the first whose path contains this executable wins.
                    if (service["PathName"].ToString().ToLower().Contains(currentAssemblyPath) || objects.Count == 1)
                    {
                        var serviceName = service["Name"].ToString();
                        log.DebugFormat("Current service name: {0}", serviceName);
                        return serviceName;
                    }
                }
                // Reached when no service matches the name filter, or when none of several points
                // at this executable.
                var defaultName = GetDefaultServiceName();
                log.WarnFormat("Could not discover service name via management object. Falling back to default: '{0}'",
                    defaultName);
                return defaultName;
            }
            catch (Exception ex)
            {
                log.Error("Could not determine service name. Falling back to default service naming convention.", ex);
                return GetDefaultServiceName();
            }
        }

        public static bool IsElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var principle = new WindowsPrincipal(identity);
                // Checks the current token's role; under UAC a non-elevated process of an
                // administrator reports false.
                return principle.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        public static bool IsLocalSystem()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return identity.IsSystem;
        }

        public static bool IsDebugging()
        {
            var debugging = false;
            CheckDebug(ref debugging);
            return debugging;
        }

        /// <summary>
        /// The Conditional attribute drops the CheckDebug call unless DEBUG is defined when this
        /// file compiles, so IsDebugging reports the build configuration, not an attached debugger.
        /// </summary>
        [Conditional("DEBUG")]
        static void CheckDebug(ref bool debugging)
        {
            debugging = true;
        }

        public static bool IsTesting()
        {
            var testing = false;
            CheckTest(ref testing);
            return testing;
        }

        /// <summary>
        /// Same mechanism with the TEST symbol.
        /// </summary>
        [Conditional("TEST")]
        static void CheckTest(ref bool testing)
        {
            testing = true;
        }

        public static void RestartAssemblyWithElevatedPriviliges(string assemblyPath, 
            Action<string> closeAssemblyInstance, 
            string parameters)
        {
            // Appends " --engage " and starts through the shell with the runas verb, which asks
            // for elevation; if that is declined Start throws and the callback is never reached.
            var startInfo = new ProcessStartInfo(assemblyPath, parameters + " --engage ") {UseShellExecute = true, Verb = "runas"};
            var proc = new Process {EnableRaisingEvents = true, StartInfo = startInfo};
            proc.Start();
            // Called right after Start returns, without waiting for the new instance.
            closeAssemblyInstance(assemblyPath);
        }

        /// <summary>
        /// Runs an executable as child process of the current executable.
        /// </summary>
        /// <param name="file">Path to the file that should be executed</param>
        /// <param name="elevate">True: try to start as Admin/Elevated, False: start as standard user</param>
        /// <param name="wait">True: Wait for the process to finish</param>
        /// <param name="args">Command line arguments that should be handed over to the started process</param>
        public static void ExecuteProcess(string file, bool elevate, bool wait, params string[] args)
        {
            // Args are joined with single spaces as given, so arguments containing spaces need
            // their own quotes; " --engage " is always appended.
            var arguments = string.Join(" ", args) + " --engage ";
            var startInfo = new ProcessStartInfo(file, arguments)
            {
                Verb = elevate ? "runas" : "",
                UseShellExecute = true,
                CreateNoWindow = false,
                WindowStyle = ProcessWindowStyle.Normal
            };

            var proc = new Process {EnableRaisingEvents = wait, StartInfo = startInfo};
            log.Debug($"Execute Process - File: {file}");
            log.Debug($"Execute Process - Parameters: {arguments}");
            proc.Start();
            // Without wait the method returns as soon as Start does.
            if (wait)
            {
                log.Debug("Wait for process to exit!");
                proc.WaitForExit();
                log.Debug("Process has finished!");
            }
        }

        public static TResponse CallConsoleApp<TRequest, TResponse>(string path, TRequest input)
        {
            using (var process = Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = typeof(TRequest).AssemblyQualifiedName,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8
            }))
            {
                // pipe input into console app
                using (var stream = process.StandardInput)
                {
                    // Disposing the writer closes the child's standard input, so a child reading
                    // to end of input can continue.
                    JsonSerializer.SerializeToWriter(input, stream);
                }
                // Standard output is read in the background while standard error is read to the
                // end. Any text on standard error becomes an exception.
                var output = process.StandardOutput.ReadToEndAsync();
                // Reading stdout in the background while stderr is read keeps either pipe from
                // filling and stalling the child.
                using (var error = process.StandardError)
                {
                    var strError = error.ReadToEnd();
                    if (!string.IsNullOrEmpty(strError))
                    {
                        // Any stderr text fails the call, even when stdout held a valid response.
                        throw new Exception(strError);
                    }
                }
                // read and convert the response of the console app
                return JsonSerializer.DeserializeFromString<TResponse>(output.Result);
            }
        }

        /// <summary>
        /// Starts the child, writes input as JSON if given, and returns at once without waiting or
        /// reading output; with null input, standard input is left open.
        /// </summary>
        public static void CallConsoleApp<TRequest>(string path, TRequest input = null) where TRequest : class
        {
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = false,
                CreateNoWindow = true,
                Arguments = typeof(TRequest).AssemblyQualifiedName,
                RedirectStandardInput = true
            });
            if (input != null)
            {
                using (var stream = process.StandardInput)
                {
                    JsonSerializer.SerializeToWriter(input, stream);
                }
            }
        }
    }
}

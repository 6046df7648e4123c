/*
 * Serves maintenance and diagnostic requests: pings that can sleep before answering, a test
 * addition with its validator, status gathering, log level changes, temp file clean-up, cache
 * flush, restart through an external updater, a list of validation error codes and a zipped log
 * download. The handlers are independent of each other, with one exception. The log level handler
 * calls the restart handler directly, so a level change must also pass the restart's permission
 * and updater checks. Status values are written into State, which the status response then
 * returns.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Net;
using ServiceStack;
using ServiceStack.Messaging;
using ServiceStack.FluentValidation;
using ServiceStack.OrmLite;
using IConfigurationManager = cyvivan.Connect.ServiceInterface.IConfigurationManager;
using cyvivan.Connect.ServiceInterface.Core;
using cyvivan.Connect.ServiceInterface.Core.Helper;
using cyvivan.Connect.ServiceModel;
using Ping = cyvivan.Connect.ServiceModel.Ping;
using System.Management;
using System.Net.NetworkInformation;
using System.IO;
using cyvivan.Connect.ServiceInterface.Localization;

namespace cyvivan.Connect.ServiceInterface
{
    public class MaintenanceService : ServiceBase
    {
        /// <summary>
        /// Read only by the restart handler, to decide whether the permission check is skipped.
        /// </summary>
        private readonly IConfigurationManager _configurationManager;

        public MaintenanceService(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
        }

        /// <summary>
        /// service ping interface
        /// </summary>
        public PingResponse Any(Ping request)
        {
            log.Debug("processing Ping request...");

            // Wait is passed to Thread.Sleep as milliseconds and blocks the request thread; zero
            // or a negative value skips the sleep.
            if( request.Wait > 0 )
                Thread.Sleep( request.Wait );

            return new PingResponse { Message = Booking.Pong, SendAt = DateTime.Now };
        }


        /// <summary>
        /// Ping service via multiple sends
        /// </summary>
        public PingResponse[] Any(Ping[] requests)
        {
            log.Debug("processing Ping request...");

            // Only the first element's Wait is used, and the whole batch sleeps once. For an empty
            // array fReq is null, the lifted comparison null > 0 is false, and an empty array is
            // returned.
            Ping fReq = requests.FirstOrDefault();
            if( fReq?.Wait > 0 )
                Thread.Sleep( fReq.Wait );

            // The index becomes a suffix, so three requests give messages ending in " (0)", " (1)"
            // and " (2)".
            return requests.Select(( req, idx ) => new PingResponse
                                                   {
                                                       Message = Booking.Pong + string.Format(" ({0})", idx),
                                                       SendAt = DateTime.Now
                                                   }
                                  ).ToArray();
        }


        /// <summary>
        /// Pingservice for authenticated user
        /// </summary>
        /// <returns>Returns the ping response with the message "PONG!
        /// AUTH!" and send date</returns>
        [RequireDbFilter]
        [AuthenticateUserAccount]
        public PingAuthenticatedResponse Any(PingAuthenticated request)
        {
            log.Debug("processing PingAuthenticated request...");

            return new PingAuthenticatedResponse { Message = "PONG! AUTH!", SendAt = DateTime.Now };
        }


        /// <summary>
        /// test service interface (that can throw specific exception)
        /// </summary>
        public AdditionResponse Any(Addition request)
        {
            // CauseError is checked before anything else. The next check rejects a pair only when
            // both values are negative, so A=-1, B=5 gets past it and would yield 4.
            if( request.CauseError )
                throw new cyvivanConnectException("TEST_ERROR", "AdditionResponse.CauseError==true -> Random error thrown.");

            if( request.A < 0 && request.B < 0 )
                throw new ArgumentException("Don't know how to add negative numbers :-(");

            if( request.Wait > 0 )
                Thread.Sleep( request.Wait );

            var ret = new AdditionResponse();
            ret.Guid = Guid.NewGuid();
            ret.Message = "You said: '{0}'".Fmt(request.Message);
            ret.Result = request.A + request.B;

            return ret;
        }


        public GetStatusResponse Any(GetStatus request)
        {
            // The two try blocks are independent, so a failure in one still lets the other run.
            // State is not reset, so a field whose gathering fails keeps its earlier value.
            try
            {
                Process thisProcess = Process.GetCurrentProcess();
                // Refresh discards the cached process snapshot, so the memory figure is current.
                thisProcess.Refresh();
                State.MemoryUsageSize = thisProcess.PrivateMemorySize64;
                State.FreeDiskSpace = PathHelper.FreeDiskSpace(AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception ex)
            {
                log.Error("Could not gather memory usage.", ex);
            }

            try
            {
                var system = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem")
                    .Get()
                    .OfType<ManagementObject>()
                    .Select(x => x.GetPropertyValue("Caption"))
                    .FirstOrDefault();

                // If the WMI query returns no rows, system is null and ToString throws. The catch
                // below handles it, and then machine name, processor count and runtime version are
                // left unchanged.
                State.OperatingSystem = system.ToString() + (Environment.Is64BitOperatingSystem ? "(64 Bit)" : "(32 Bit)");

                var domainName = IPGlobalProperties.GetIPGlobalProperties()
                    .DomainName;
                var hostName = Dns
                    .GetHostName();

                var machineName = "";

                // With host "srv01" and domain "corp.local" this gives "srv01.corp.local". A host
                // name that already contains the domain is used as is. An empty domain also takes
                // the else branch, because Contains("") is true.
                if (!hostName
                    .Contains(domainName))
                {
                    machineName = $"{hostName}.{domainName}";
                }
                else
                {
                    machineName = $"{hostName}";
                }

                State.MachineName = machineName;

                State.ProcessorCount = Environment.ProcessorCount;
                State.DotNetVersion = Environment.Version.ToString();
            }
            catch (Exception ex)
            {
                log.Error("Could not gather operating system information.", ex);
            }

            return new GetStatusResponse
            {
                Status = State
            };
        }


        public SetLogLevelResponse Any(SetLogLevel request)
        {
            // A null request and a blank level are both rejected here.
            if (string.IsNullOrWhiteSpace(request?.LogLevel))
            {
                throw new ArgumentNullException(nameof(request.LogLevel));
            }

            // The comparison ignores case through ToUpper, but the original casing is what gets
            // passed on to SetRootLogLevel.
            if (!request.LogLevel.ToUpper()
                .IsIn("DEBUG", "INFO", "WARN", "ERROR"))
            {
                throw new ArgumentException($"Invalid log level: {request?.LogLevel}. Has to be one of: DEBUG, INFO, WARN, ERROR", nameof(request.LogLevel));
            }

            ConfigurationExtensions.SetRootLogLevel(request.LogLevel, request.EnableCombitLog);

            // The restart runs in-process after the level has already been set. Its exceptions
            // (missing rights, missing updater) propagate to the caller, and its response is
            // discarded.
            Any(new RestartService());

            return new SetLogLevelResponse();
        }


        public CleanUpTempDirResponse Any(CleanUpTempDir request)
        {
            // Clean-up tempDir
            foreach (var path in Directory.GetFiles(PathHelper.CyvivanConnect_TempDir))
            {
                // Directory.GetFiles lists only the top level, so the Attachments subfolder is
                // handled separately with its own age limit. A missing temp directory makes
                // GetFiles throw.
                FileInfo fileInfo = new FileInfo(path);
                // Files whose creation time is more than one hour old are deleted. The cutoff is
                // recomputed on each iteration.
                if (fileInfo.CreationTime < DateTime.Now.AddHours(-1))
                {
                    try
                    {
                        // A file that cannot be deleted is logged and skipped, so one locked file
                        // does not stop the loop.
                        fileInfo.Delete();
                    }
                    catch (Exception e)
                    {
                        log.Warn($"Could not delete temporary file '{fileInfo.FullName}'", e);

                    }
                }
            }

            // Clean-up attachments in tempDir
            DirectoryInfo attachmentDir =
                new DirectoryInfo(System.IO.Path.Combine(PathHelper.CyvivanConnect_TempDir, "Attachments"));
            if (attachmentDir.Exists)
            {
                foreach (var file in attachmentDir.GetFiles())
                {
                    // Attachments are kept for 24 hours instead of one.
                    if (file.CreationTime < DateTime.Now.AddHours(-24))
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception e)
                        {
                            log.Warn($"Could not delete temporary attachment file '{file.FullName}'", e);
                        }
                    }
                }
            }

            return new CleanUpTempDirResponse();
        }


        public FlushCashResponse Any(FlushCash request)
        {
            Cache.FlushAll();
            return new FlushCashResponse();
        }


        /// <summary>
        /// Both operands must lie in 0..100 inclusive, so 100 passes and 101 fails.
        /// </summary>
        public class AdditionValidator : AbstractValidator<Addition>
        {
            public AdditionValidator()
            {
                RuleFor( x => x.A )
                    .InclusiveBetween(0, 100)
                    .WithLocalizedMessage(() => Booking.ValidationInclusiveBetween);
                RuleFor( x => x.B )
                    .InclusiveBetween(0, 100)
                    .WithLocalizedMessage(() => Booking.ValidationInclusiveBetween);
            }
        }


        /// <summary>
        /// Restarts this service
        /// </summary>
        public RestartServiceResponse Any(RestartService request)
        {
            // Steps run in this order: resolve the service name, check rights unless configured to
            // skip, fill in the request, make sure the updater exists, then launch it.
            var activeServiceName = ProcessHelper.GetActualServiceName();

            // Only check rights if the check is not turned off in configuration
            if (_configurationManager.Settings.GlobalOptions.SkipPermissionCheckOnRestart)
            {
                log.Warn("Skip permission check on restart");
            }
            else if (!PermissionsHelper.CanRestartService(activeServiceName))
            {
                throw new cyvivanConnectException("NoAdmin", $"Insufficient rights to restart service '{activeServiceName}'");
            }

            // The request is filled in before launch so the updater gets the service name and the
            // RabbitMQ settings through it.
            request.ServiceName = activeServiceName;
            request.RabbitMqConfig = ConfigurationManager.Settings.RabbitMqConfig;

            var updaterPath = UPDATER_PATH;
            if (!File.Exists(updaterPath))
            {
                throw new cyvivanConnectException(
                    "UpdaterMissing",
                    $"File '{updaterPath}' missing from application folder.");
            }

            log.Warn("Initiating restart");

            // The request object is handed to the updater, which does the actual restart outside
            // this handler.
            ProcessHelper.CallConsoleApp(updaterPath, request);

            // IsLastMessage is false because the only thing confirmed here is the handoff to the
            // updater, not a finished restart.
            return new RestartServiceResponse
            {
                IsLastMessage = false,
                Date = DateTime.Now,
                Message = "Restart request was passed to update tool."
            };
        }


        public GetValidationErrorsResponse Any(GetValidationErrors request)
        {
            return new GetValidationErrorsResponse
            {
                ValidationErrors = Enum.GetValues(typeof(ValidationErrorCode))
                    .Cast<ValidationErrorCode>()
                    .ToList()
            };
        }

        public GetLogsResponse Any(GetLogs req)
        {
            // "Logs" and the updater log path are relative, so they resolve against the process's
            // current directory. A missing Logs directory makes GetFiles throw.
            var directoryInfo = new DirectoryInfo("Logs");

            var files = directoryInfo.GetFiles()
                .ToList();

            var connect_connectUpdater = "Updater\\cyvivan.Connect.Updater.log";
            if (File.Exists(connect_connectUpdater))
            {
                files.Add(new FileInfo(connect_connectUpdater));
            }

            // This throws only when the Logs directory is empty and there is no updater log
            // either.
            if (files.IsNullOrEmpty())
            {
                throw new cyvivanConnectException("FilesNotFound",
                    "Log files could not be found!");
            }

            // A MaxFiles that is null, zero or negative keeps all files. MaxFiles=2 keeps the two
            // most recently written files, and one of them can be the updater log.
            if (req.MaxFiles != null)
            {
                if (req.MaxFiles.Value > 0)
                {
                    files = files.OrderByDescending(x => x.LastWriteTime)
                        .Take(req.MaxFiles.Value)
                        .ToList();
                }
            }

            // The zip is built fully in memory, and Base64 enlarges it by about four thirds before
            // it goes into the response.
            var zipBytes = ZipHelper.CreateZipBytes(files.Select(x => x.FullName));

            var bas64ZipString = Convert.ToBase64String(zipBytes);

            return new GetLogsResponse
            {
                Data64 = bas64ZipString,
                SendAt = DateTime.Now
            };
        }
    }
}

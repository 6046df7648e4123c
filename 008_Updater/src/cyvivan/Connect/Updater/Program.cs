/*
 * Runs as a helper process that takes a request type name as its first argument and reads a JSON
 * request from standard input. It then restarts a Windows service, updates it, or pings its local
 * HTTP endpoint. Main sets up logging and an assembly resolver, and ProcessRequest picks the
 * handler. RestartService and UpdateService build a RabbitMQ connection from the request's config,
 * publish progress and final responses to the caller's reply queue, write the final response to
 * stdout and write failures as JSON to stderr. UpdateService backs up files, stops the service,
 * migrates the database, swaps files, restarts and pings, and rolls back when a step after the
 * stop fails. The parent of the updater's own directory is treated as the service's install
 * directory.
 */
using log4net;
using RabbitMQ.Client;
using ServiceStack;
using ServiceStack.Text;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using cyvivan.Connect.MQ;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceInterface.Migrations;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Updater
{
    /// <summary>
    /// Static entry point. The only mutable state is the logger field; everything else is passed as
    /// arguments or read from disk.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Assigned in Main right after log4net is configured. Every other method assumes Main has
        /// already run.
        /// </summary>
        private static ILog s_log;

        /// <summary>
        /// Separator line written before and after the start and end messages, so each run is
        /// framed in the log.
        /// </summary>
        private const string SEP = "##############################";
        private const string CONFIG_PATH = @".\..\cyvivan.connect.exe.config";
        /// <summary>
        /// Subfolder of the install directory. UpdateService puts a folder per target version under
        /// it, such as BACKUP\2.5.0, and fills it with the files it is about to touch.
        /// </summary>
        private const string BACKUP_DIR = "BACKUP";
        /// <summary>
        /// These scheme prefixes are stripped from the proxy host in ToMqMessageFactory, because
        /// the proxy socket is given a bare host name.
        /// </summary>
        private const string HTTP_PREFIX = "http://";
        private const string HTTPS_PREFIX = "https://";

        /// <summary>
        /// Every exception is caught here, logged and written as JSON to stderr, so Main itself
        /// never throws. Callers learn the outcome from stdout, stderr and the MQ replies.
        /// </summary>
        static async Task Main(string[] args)
        {
            // Logging is configured first so that messages from every later step, the assembly
            // resolver included, reach the log.
            log4net.Config.XmlConfigurator.Configure();
            s_log = LogManager.GetLogger(typeof(Program));

            s_log.Info(SEP);
            s_log.Info("Starting cyvivan.Connect.Updater");
            s_log.Info(SEP);

            try
            {
                // Registered before the request is dispatched. Assemblies the runtime cannot find
                // next to the updater are then looked up in the install directory by
                // ResolveAssemblyInParentDir.
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssemblyInParentDir;

                s_log.Debug("CurrentDirectory: " + AppDomain.CurrentDomain.BaseDirectory);

                // A network base directory only produces a warning. Processing continues as
                // normal.
                if (PathHelper.IsNetworkPath(AppDomain.CurrentDomain.BaseDirectory))
                {
                    s_log.Warn($"CurrentDirectoy '{AppDomain.CurrentDomain.BaseDirectory}' is network path! (This could cause problems ...)");
                }

                // Identity details are diagnostic only, so any failure while reading them is
                // swallowed and does not stop the run.
                try
                {
                    var id = WindowsIdentity.GetCurrent();

                    if (id != null)
                    {
                        s_log.DebugFormat("Username: {0}", id.Name);
                        s_log.DebugFormat("IsSystem: {0}", id.IsSystem);
                        s_log.DebugFormat("IsAuthenticated: {0}", id.IsAuthenticated);
                        s_log.DebugFormat("AuthenticationType: {0}", id.AuthenticationType);
                    }
                }
                catch
                {
                    // Don't care => Just logging.
                }

                // With a debugger attached, the arguments and stdin are ignored. Only the local
                // HTTP ping against the install directory runs, and then Main returns.
                if (ProcessHelper.IsDebugging())
                {
                    var req = new RestartService
                    {
                        ServiceName = "cyvivan.Connect(Debug)",
                        RabbitMqConfig = new RabbitMqConfig
                        {
                            Host = "mq.sample-host.example",
                            VirtualHost = "cetest2",
                            Port = 5672,
                            Username = "guest",
                            Password = "guest"
                        }
                    };

                    // BaseDirectory ends with a separator, so GetParent returns the updater folder
                    // itself and .Parent moves one level up. For example, C:\App\Updater\ gives
                    // C:\App\Updater, which gives C:\App.
                    LocalPing(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName);
                    return;
                }

                // A missing argument becomes an exception, which the catch below logs and writes
                // to stderr.
                if (args == null || args.Length == 0)
                {
                    throw new ArgumentException("Arguments missing: Pass type of request object as parameter, write request object into input stream.");
                }

                // Only the first argument is used. The request body itself comes from standard
                // input and is read by ProcessRequest.
                var requestTypeName = args[0];

                s_log.DebugFormat("Incoming request type: {0}", requestTypeName);

                await ProcessRequest(requestTypeName);
            }
            catch (Exception ex)
            {
                // The exception is logged and then serialized to stderr. Nothing is written to
                // stdout on this path.
                s_log.Error("Unexpected error", ex);
                WriteExceptionToOut(ex);
            }
            finally
            {
                s_log.Info(SEP);
                s_log.Info("Ending cyvivan.Connect.Updater");
                s_log.Info(SEP);
            }
        }

        /// <summary>
        /// Uses ServiceStack's JSON serializer to write the whole exception to standard error,
        /// which is the channel callers read for failures.
        /// </summary>
        private static void WriteExceptionToOut(Exception ex)
        {
            JsonSerializer.SerializeToWriter(ex, Console.Error);
        }

        /// <summary>
        /// Chooses a handler with case-sensitive substring tests in a fixed order. A qualified name
        /// such as "Some.Namespace.RestartService, Some.Assembly" takes the first branch. Only the
        /// lowercase word "ping" matches the third branch, so "Ping" falls through to the
        /// unknown-type error.
        /// </summary>
        private static async Task ProcessRequest(string requestTypeName)
        {
            if (requestTypeName.Contains(typeof(RestartService).Name))
            {
                s_log.Debug("Request type: Restart Service");
                // The JSON request is deserialized straight from stdin, and all validation is left
                // to RestartService.
                RestartService(JsonSerializer.DeserializeFromReader<RestartService>(Console.In));
            }
            else if (requestTypeName.Contains(typeof(UpdateInfo).Name))
            {
                s_log.Debug("Request type: Update Service");
                var request = JsonSerializer.DeserializeFromReader<UpdateInfo>(Console.In);
                // PackageData is cleared before the request is logged, so the logged JSON leaves
                // out the package payload. UpdateService reads files from PackageDir, not from
                // PackageData.
                request.UpdateRequest.PackageData = null;
                s_log.DebugFormat("Request deserialized: {0}", request.ToJson());

                await UpdateService(request);
            }
            else if (requestTypeName.Contains("ping"))
            {
                s_log.Debug("Request type: Ping");

                // Uses the same two-level derivation as the debug branch, so this is the install
                // directory one level above the updater folder.
                var cyvivanConnectDir = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;

                LocalPing(cyvivanConnectDir);
            }
            else
            {
                s_log.Error("Request type: Unknown");
                // The exception reaches Main's catch, which writes it to stderr.
                throw new InvalidOperationException("Could not process request of (unknown) type: {0}".Fmt(requestTypeName));
            }
        }

        private static Assembly ResolveAssemblyInParentDir(object sender, ResolveEventArgs args)
        {
            // Returning null tells the runtime that this handler could not resolve the assembly.
            // Every failure path below also returns null, so the resolver never throws.
            if (args.Name.ToUpper().StartsWith("MSCOR"))
            {
                s_log.DebugFormat("Could not resolve assembly: {0} => SKIP.", args.Name);
                return null;
            }

            try
            {
                s_log.DebugFormat("Could not resolve assembly: {0}", args.Name);

                var cyvivanConnectDir = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
                var newAssemblyPath = Path.Combine(cyvivanConnectDir, args.Name.Split(new char[] { ',' })[0].Trim() + ".dll");
                s_log.DebugFormat("Trying to resolve assembly {0} from {1}.", args.Name, newAssemblyPath);

                if (File.Exists(newAssemblyPath))
                {
                    var tmpDir = PathHelper.GetSubFolder(cyvivanConnectDir, @"Temp", false);
                    var tmpPath = Path.Combine(tmpDir, Path.GetFileName(newAssemblyPath));
                    // Overwrite is on, so a copy left in Temp by an earlier run is replaced with
                    // the current file.
                    File.Copy(newAssemblyPath, tmpPath, true);
                    s_log.DebugFormat("Copy assembly to tmp path: {0}", tmpPath);

                    var newAssembly = Assembly.LoadFile(tmpPath);
                    s_log.DebugFormat("Assembly {0} loaded from {1}.", args.Name, newAssemblyPath);

                    return newAssembly;
                }

                s_log.Warn("Could not load assembly {0} from {1}.".Fmt(args.Name, newAssemblyPath));
                return null;
            }
            catch (Exception ex)
            {
                s_log.Warn("Could not load assembly {0}.".Fmt(args.Name), ex);
                return null;
            }
        }

        /// <summary>
        /// Maps a RabbitMqConfig to a RabbitMQ ConnectionFactory. Automatic recovery retries every
        /// 5 seconds. Heartbeat and timeout are set in seconds: a non-positive heartbeat leaves the
        /// library default, and a non-positive timeout becomes 15 seconds. The config's ProxyHost
        /// is changed in place when it carries a scheme.
        /// </summary>
        private static ConnectionFactory ToMqMessageFactory(RabbitMqConfig mqConfig)
        {
            var factory = new ConnectionFactory
            {
                ClientProvidedName = "cyvivan.Connect.Updater",
                HostName = mqConfig.Host,
                UserName = mqConfig.Username,
                Password = mqConfig.Password,
                AutomaticRecoveryEnabled = true,
                NetworkRecoveryInterval = TimeSpan.FromSeconds(5),
            };

            // An empty virtual host leaves the factory's own default in place.
            if (!string.IsNullOrEmpty(mqConfig.VirtualHost))
            {
                factory.VirtualHost = mqConfig.VirtualHost;
            }

            if (mqConfig.HeartBeatInterval > 0)
            {
                factory.RequestedHeartbeat = TimeSpan.FromSeconds(mqConfig.HeartBeatInterval);
            }

            if (mqConfig.ConnectionTimeout > 0)
            {
                factory.RequestedConnectionTimeout = TimeSpan.FromSeconds(mqConfig.ConnectionTimeout);
            }
            else
            {
                factory.RequestedConnectionTimeout = TimeSpan.FromSeconds(15);
            }

            // The port is chosen in this order: an explicit positive port wins, then 5671 when SSL
            // is on, then -1. For example, Port 0 with EnableSSL true gives 5671, and Port 0 with
            // EnableSSL false gives -1.
            if (mqConfig.Port > 0)
            {
                factory.Port = mqConfig.Port;
            }
            else if (mqConfig.EnableSSL)
            {
                factory.Port = 5671;
            }
            else
            {
                factory.Port = -1;   // => Default (5672)
            }

            factory.Ssl.Enabled = mqConfig.EnableSSL;

            if (!string.IsNullOrEmpty(mqConfig.SSLServerName))
            {
                factory.Ssl.ServerName = mqConfig.SSLServerName;
            }

            // No certificate policy error is accepted, so any name mismatch or chain error makes
            // the TLS handshake fail.
            factory.Ssl.AcceptablePolicyErrors = System.Net.Security.SslPolicyErrors.None;

            s_log.Debug("MQ-Host: " + factory.HostName);
            s_log.Debug("MQ-VirtualHost: " + factory.VirtualHost);
            s_log.Debug("MQ-Username: " + factory.UserName);
            s_log.Debug($"MQ-Port: {factory.Port}");
            s_log.Debug($"MQ-SSL: {factory.Ssl.Enabled}");
            s_log.Debug($"MQ-ConnectionTimeout: {factory.RequestedConnectionTimeout}");

            if (!mqConfig.ProxyHost.IsNullOrEmpty())
            {
                // Validate and remove http-prefix if used
                if (mqConfig.ProxyHost.ToLower().StartsWith(HTTP_PREFIX))
                {
                    s_log.Debug("Removing prefix from proxy host: " + mqConfig.ProxyHost);
                    mqConfig.ProxyHost = mqConfig.ProxyHost.Substring(HTTP_PREFIX.Length);
                    s_log.Debug("Result: " + mqConfig.ProxyHost);
                }
                else if (mqConfig.ProxyHost.ToLower().StartsWith(HTTPS_PREFIX))
                {
                    s_log.Debug("Removing prefix from proxy host: " + mqConfig.ProxyHost);
                    mqConfig.ProxyHost = mqConfig.ProxyHost.ToLower().Substring(HTTPS_PREFIX.Length);
                    s_log.Debug("Result: " + mqConfig.ProxyHost);
                }

                s_log.Debug("MQ-Proxy-Host: " + mqConfig.ProxyHost);
                s_log.Debug($"MQ-Proxy-Port: {mqConfig.ProxyPort}");
                s_log.Debug("MQ-Proxy-Username: " + mqConfig.ProxyUsername);
                s_log.Debug($"MQ-Proxy-Port: {mqConfig.ProxyPort}");
                s_log.Debug($"MQ-Proxy-ProxyEnableIPv6: {mqConfig.ProxyEnableIPv6}");

                // The factory calls this for each socket it opens, reconnects after recovery
                // included, with the address family it wants. NetworkHelper adjusts that family
                // for the proxy host and the IPv6 flag. The connection then runs through a
                // TunneledTcpClient to the proxy with the configured credentials.
                factory.SocketFactory = (family) =>
                {
                    var socketFamily = NetworkHelper.EnsureValidIPvXAddressFamiliy(family, mqConfig.ProxyHost, mqConfig.ProxyEnableIPv6);
                    s_log.Debug($"MQ-Proxy: Connecting to http proxy ({mqConfig.ProxyHost}): Creating socket factory (address family = {family})");

                    return new TunneledTcpClient(socketFamily, mqConfig.ProxyHost, mqConfig.ProxyPort, mqConfig.ProxyUsername, mqConfig.ProxyPassword);
                };
            }
            else
            {
                s_log.Debug("MQ-Proxy: --");
            }

            return factory;
        }

        /// <summary>
        /// The checks below throw before any MQ connection is made, so those errors reach Main
        /// instead of the reply queue. Once connected, the service is stopped and started. On
        /// success the response goes to stdout and then to ResponseQueueName. On failure the
        /// exception goes to stderr and a failure response is published, and nothing propagates to
        /// Main.
        /// </summary>
        private static void RestartService(RestartService request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("RestartService object is null");
            }

            if (string.IsNullOrEmpty(request.ServiceName))
            {
                throw new ArgumentNullException("RestartService.ServiceName is null or empty");
            }

            if (request.RabbitMqConfig == null)
            {
                throw new ArgumentNullException("RestartService.RabbitMqConfig is missing. Make sure to pass mq config.");
            }

            s_log.InfoFormat("Restarting service: {0}", request.ServiceName);

            // The channel factory and client are disposed at the end of this block, after the
            // final publish on either path.
            using (var chanelFactory = new MqChannelFactory(ToMqMessageFactory(request.RabbitMqConfig), default(CancellationToken)))
            using (var client = new JsonMqClient(chanelFactory, new[] { "mx.servicestack" }))
            {
                // Restart service
                try
                {
                    // Stop runs before Start. If stopping throws, Start never runs and the catch
                    // below reports the failure.
                    using (var helper = new ServiceHelper(request.ServiceName))
                    {
                        helper.StopService();
                        helper.StartService();

                        var resp = new RestartServiceResponse
                        {
                            IsLastMessage = true,
                            Date = DateTime.Now,
                            Message = "Service '{0}' has been started.".Fmt(request.ServiceName)
                        };

                        // First: Send response to stdout (if possible)
                        JsonSerializer.SerializeToWriter(resp, Console.Out);

                        // Then: Send response to via mq
                        client.Publish(resp, request.ResponseQueueName);
                    }
                }
                catch (Exception ex)
                {
                    s_log.Error("Could not restart service!", ex);

                    var resp = new RestartServiceResponse
                    {
                        IsLastMessage = true,
                        Date = DateTime.Now,
                        Message = "Could not restart service '{0}': {1}".Fmt(request.ServiceName, ex.Message)
                    };

                    // The failure path writes only to stderr, so a caller reading stdout gets no
                    // response object.
                    JsonSerializer.SerializeToWriter(ex, Console.Error);
                    client.Publish(resp, request.ResponseQueueName);
                }
            }
        }

        /// <summary>
        /// The checks here throw straight to Main. After the MQ client is open, any failure is
        /// published as a final failure response instead. The order matters: framework check,
        /// health ping, backup and config upgrade all run while the service is still up, and only
        /// then is it stopped. The stop marks the start of the section that is rolled back on
        /// error.
        /// </summary>
        private static async Task UpdateService(UpdateInfo request, CancellationToken ct = default)
        {
            if (request == null)
            {
                throw new ArgumentNullException("RestartService object is null");
            }

            if (string.IsNullOrEmpty(request.ServiceName))
            {
                throw new ArgumentNullException("RestartService.ServiceName is null or empty");
            }

            if (request.UpdateRequest == null)
            {
                throw new ArgumentNullException("RestartService.UpdateRequest is null or empty");
            }

            if (request.RabbitMqConfig == null)
            {
                throw new ArgumentNullException("RestartService.RabbitMqConfig is missing. Make sure to pass mq config.");
            }

            // PackageDir is the folder holding the unzipped package. It is the source of every
            // file copied during the update.
            if (string.IsNullOrEmpty(request.PackageDir))
            {
                throw new ArgumentNullException("PackagePath missing. Should be filled with name of directory of unzipped package");
            }

            if (request.FilesInfo == null)
            {
                throw new ArgumentNullException("FilesInfo missing.");
            }

            s_log.InfoFormat("Updating service: {0}", request.ServiceName);

            // Install directory, the same two-level derivation used in Main. Every file path in
            // FilesInfo is relative to it.
            var cyvivanConnectDir = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
            s_log.DebugFormat("cyvivan.Connect-directory: {0}", cyvivanConnectDir);

            using (var channelFactory = new MqChannelFactory(ToMqMessageFactory(request.RabbitMqConfig), default(CancellationToken)))
            using (var mqClient = new JsonMqClient(channelFactory, new[] { "mx.servicestack" }))
            {
                try
                {
                    // This requirement is checked before anything on disk is touched. A failure
                    // goes to the outer catch with all files unchanged.
                    var hasFramework472Result = Extensions.HasFramework472();

                    if (!hasFramework472Result.Valid) {
                        throw new Exception($".Net Framework 4.7.2 either not installed or could not be detected. (Reason: {hasFramework472Result.Reason})");
                    }

                    s_log.Debug(".Net Framework 4.7.2 detected.");

                    // Checks the running service's health over MQ before changing anything.
                    // FuncHelper handles the retries, with a count of 3 and a delay of 15000 ms. A
                    // reply counts as success only when it is non-null and has no ResponseStatus,
                    // so a returned error status counts as a failed ping.
                    await FuncHelper.TryAndCatchWhileAsync(
                        ct,
                        () => mqClient.RpcCall(new Ping()),
                        retryCount: 3,
                        onError: "Could not ping webservice before update.",
                        internalDelayMs: 15000,
                        checkSuccess: pr => pr != null && pr.ResponseStatus == null);

                    // Progress messages are sent only when the caller asked for them. They carry
                    // IsLastMessage false, so the receiver knows a final message is still to come.
                    if (request.UpdateRequest.ReceiveProgress)
                    {
                        var progresResp = new UpdateServiceResponse
                        {
                            IsLastMessage = false,
                            Date = DateTime.Now,
                            Message = "Update-Tool has been started."
                        };

                        mqClient.Publish(
                            response: progresResp,
                            replyTo: request.UpdateRequest.ReplyToQueue,
                            correlationId: null);
                    }

                    // Backup files
                    s_log.Debug("Backup afflicted files.");
                    // The folder is nested as install directory, then BACKUP, then NewWsVersion. A
                    // second run for the same version overwrites the backups already there.
                    var backupDir = Extensions.GetSubFolder(Extensions.GetSubFolder(cyvivanConnectDir, BACKUP_DIR, false), request.UpdateRequest.NewWsVersion, false);
                    s_log.DebugFormat("Backup dir: {0}", Path.GetFullPath(backupDir));

                    // Delete and copy lists are combined with RobustUnion. Entries starting with
                    // "Updater" are left out, so the updater's own files are never backed up,
                    // deleted, replaced or restored here. The test is case-sensitive, so
                    // "updater\x.dll" would still be included.
                    var filesToCopy = request.FilesInfo.DeleteFiles.RobustUnion(request.FilesInfo.CopyFiles).Where((x) => !x.StartsWith("Updater"));
                    foreach (var file in filesToCopy)
                    {
                        // CombineWithinDir throws for entries that resolve outside the directory,
                        // such as "..\x.dll". That exception goes to the outer catch before
                        // anything is deleted.
                        var sourcePath = CombineWithinDir(cyvivanConnectDir, file);
                        var targetPath = CombineWithinDir(backupDir, file);

                        // A file that does not exist yet in the install directory has no backup,
                        // so rollback later leaves it untouched.
                        if (File.Exists(sourcePath))
                        {
                            var destDir = Path.GetDirectoryName(targetPath);
                            if (!Directory.Exists(destDir))
                            {
                                Directory.CreateDirectory(destDir);
                            }

                            File.Copy(sourcePath, targetPath, true);
                            s_log.DebugFormat("File '{0}' backed up to '{1}'", file, targetPath);
                        }
                        else
                        {
                            s_log.DebugFormat("File '{0}' does not exist.", file);
                        }
                    }

                    if (request.UpdateRequest.ReceiveProgress)
                    {
                        var progresResp = new UpdateServiceResponse
                        {
                            IsLastMessage = false,
                            Date = DateTime.Now,
                            Message = "Files backed up."
                        };

                        mqClient.Publish(
                            response: progresResp,
                            replyTo: request.UpdateRequest.ReplyToQueue,
                            correlationId: null);
                    }

                    s_log.Debug("Backup of afflicted files completed.");

                    s_log.Debug("Check startup runtime in cyvivan.connect.exe.config");
                    // The service config is copied into the backup folder and then has its runtime
                    // version upgraded. This happens while the service is still running and before
                    // the rolled-back section starts.
                    var configFile = GetConfigPath(cyvivanConnectDir);
                    var backupConfigFile = Path.Combine(backupDir, Path.GetFileName(configFile));
                    File.Copy(configFile, backupConfigFile, true);
                    configFile.UpgradeAppConfig(".NETFramework,Version=v4.7.2");
                    s_log.Debug("Startup runtime in cyvivan.connect.exe.config checked.");

                    using (var helper = new ServiceHelper(request.ServiceName))
                    {
                        // Starts at version zero, so rollback skips the database downgrade unless
                        // MigrateToLatest actually returned versions.
                        SqlMigrationRunner.MigrationInfo migrationInfo = new SqlMigrationRunner.MigrationInfo(0L, 0L);

                        try
                        {
                            // From this stop onward, any exception is handled by the rollback
                            // catch below.
                            helper.StopService();

                            if (request.UpdateRequest.ReceiveProgress)
                            {
                                var progresResp = new UpdateServiceResponse
                                {
                                    IsLastMessage = false,
                                    Date = DateTime.Now,
                                    Message = "Service '{0}' has been stopped.".Fmt(request.ServiceName)
                                };

                                mqClient.Publish(
                                    response: progresResp,
                                    replyTo: request.UpdateRequest.ReplyToQueue,
                                    correlationId: null);
                            }

                            // Migrate database if there are changes
                            var tsc = LoadTargetSystemConfig(cyvivanConnectDir);
                            try
                            {
                                // Only SqlSetupMigrationException is logged and skipped, and the
                                // file update continues without a migration. Any other migration
                                // exception triggers rollback.
                                migrationInfo = SqlMigrationRunner.MigrateToLatest(tsc);
                            }
                            catch (SqlSetupMigrationException ex)
                            {
                                s_log.Warn("Could not setup sql migration => SKIP.", ex);
                            }

                            // cyvivan.Connect update
                            s_log.Debug("Starting file updates");

                            // 1) Delete files (by config)
                            if (request.FilesInfo.DeleteFiles != null)
                            {
                                foreach (var file in request.FilesInfo.DeleteFiles.Where((x) => !x.StartsWith("Updater")))
                                {
                                    var path = CombineWithinDir(cyvivanConnectDir, file);
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                        s_log.DebugFormat("File {0} deleted.", path);
                                    }
                                    else
                                    {
                                        s_log.DebugFormat("File {0} could not be found.", path);
                                    }
                                }
                            }

                            // 2) Copy Files (by config)
                            if (request.FilesInfo.CopyFiles != null)
                            {
                                // Each package file overwrites its install counterpart, and
                                // missing target folders are created first. A missing source file
                                // makes File.Copy throw, which triggers rollback.
                                foreach (var file in request.FilesInfo.CopyFiles.Where((x) => !x.StartsWith("Updater")))
                                {
                                    var targetPath = CombineWithinDir(cyvivanConnectDir, file);
                                    var sourcePath = CombineWithinDir(request.PackageDir, file);
                                    var destDir = Path.GetDirectoryName(targetPath);
                                    if (!Directory.Exists(destDir))
                                    {
                                        Directory.CreateDirectory(destDir);
                                    }

                                    File.Copy(sourcePath, targetPath, true);
                                    s_log.DebugFormat("File {0} exchanged.", targetPath);
                                }
                            }

                            s_log.Info("File updates complete");

                            // Restart service
                            FuncHelper.TryAndCatchWhile(
                                () =>
                                {
                                    // StartService is wrapped to return true because FuncHelper
                                    // takes a function with a result. The retry count is 3.
                                    helper.StartService();
                                    return true;
                                },
                                retryCount: 3,
                                onError: "Could not start service"
                            );

                            if (request.UpdateRequest.ReceiveProgress)
                            {
                                var progresResp = new UpdateServiceResponse
                                {
                                    IsLastMessage = false,
                                    Date = DateTime.Now,
                                    Message = "Service '{0}' has been restarted after update.".Fmt(request.ServiceName)
                                };

                                mqClient.Publish(
                                    response: progresResp,
                                    replyTo: request.UpdateRequest.ReplyToQueue,
                                    correlationId: null);
                            }

                            // Check if Service is up and running
                            s_log.Debug("Starting ping (MQ) to test webservice health.");
                            // The MQ ping runs first. If it throws, the service is checked over
                            // HTTP instead. If that also throws, the exception leaves this block
                            // and the update is rolled back.
                            try
                            {
                                await FuncHelper.TryAndCatchWhileAsync(
                                ct,
                                () => mqClient.RpcCall(new Ping()),
                                retryCount: 3,
                                onError: "Could not ping webservice",
                                internalDelayMs: 15000,
                                checkSuccess: pr => pr != null && pr.ResponseStatus == null);
                            }
                            catch (Exception ex)
                            {
                                s_log.Warn("Could not ping service via MQ.", ex);

                                // Retry via HTTP => Could only be fo interims (until restart of this restartservice app) due to caching, see https://www.servicestack.net/docs/releases/v3_9_48#typed-mq-clients-auto-adapt-to-topology-changes)
                                LocalPing(cyvivanConnectDir);
                            }

                            // This line is logged whichever of the two pings succeeded.
                            s_log.Info("Ping successful.");

                            // Logging && return Response
                            var messageText = "Service '{0}' has been updated to version '{1}'.".Fmt(request.ServiceName, request.UpdateRequest.NewWsVersion);
                            s_log.Info(messageText);

                            // IsLastMessage true marks the end of the conversation. It goes to
                            // stdout first and then to the reply queue.
                            var resp = new UpdateServiceResponse
                            {
                                IsLastMessage = true,
                                Date = DateTime.Now,
                                Message = messageText
                            };

                            // First: Send response to stdout (if possible)
                            JsonSerializer.SerializeToWriter(resp, Console.Out);

                            // Then: Send response to via mq
                            mqClient.Publish(
                                response: resp,
                                replyTo: request.UpdateRequest.ReplyToQueue,
                                correlationId: null);
                        }
                        catch (Exception ex)
                        {
                            // Rollback order is: stop the service, downgrade the database if it
                            // was migrated, restore backed-up files, restart, report progress,
                            // then throw an exception that wraps the original error.
                            s_log.Warn("Error during update process. Commencing rollback.", ex);

                            try
                            {
                                helper.StopService();

                                // Rollback migration if necessary
                                if (migrationInfo.OldVersion > 0 && migrationInfo.TargetVersion > migrationInfo.OldVersion)
                                {
                                    try
                                    {
                                        s_log.DebugFormat("Rollback database migration to {0}.", migrationInfo.OldVersion);
                                        SqlMigrationRunner.DowngradeTo(LoadTargetSystemConfig(cyvivanConnectDir), migrationInfo.OldVersion);
                                        s_log.DebugFormat("Rollback database migration to {0} succeeded.", migrationInfo.OldVersion);
                                    }
                                    catch (Exception migrationEx)
                                    {
                                        s_log.Warn("Could not rollback migration!", migrationEx);
                                    }
                                }

                                // restore files ...
                                foreach (var file in request.FilesInfo.DeleteFiles.RobustUnion(request.FilesInfo.CopyFiles).Where((x) => !x.StartsWith("Updater")))
                                {
                                    var fileDestPath = CombineWithinDir(cyvivanConnectDir, file);
                                    var fileSourcePath = CombineWithinDir(backupDir, file);

                                    if (File.Exists(fileSourcePath))
                                    {
                                        var destDir = Path.GetDirectoryName(fileSourcePath);
                                        if (!Directory.Exists(destDir))
                                        {
                                            Directory.CreateDirectory(destDir);
                                        }

                                        File.Copy(fileSourcePath, fileDestPath, true);
                                        s_log.DebugFormat("File '{0}' restored during rollback.", file);
                                    }
                                }

                                // restart service ...
                                s_log.Debug("Restarting service after rollback.");
                                // The restart uses the same wrapper and a retry count of 3, as
                                // after a successful update.
                                FuncHelper.TryAndCatchWhile(
                                    () =>
                                    {
                                        helper.StartService();
                                        return true;
                                    },
                                    retryCount: 3,
                                    onError: "Could not start service"
                                );
                                s_log.InfoFormat("Service '{0}' has been restarted after rollback.", request.ServiceName);


                                // Return error 
                                if (request.UpdateRequest.ReceiveProgress)
                                {
                                    var progresResp = new UpdateServiceResponse
                                    {
                                        IsLastMessage = false,
                                        Date = DateTime.Now,
                                        Message = "Service '{0}' has been restarted after rollback.".Fmt(request.ServiceName)
                                    };

                                    mqClient.Publish(
                                        response: progresResp,
                                        replyTo: request.UpdateRequest.ReplyToQueue,
                                        correlationId: null);
                                }

                                s_log.Warn("Rollback complete.");

                                // The original error becomes the inner exception. The filter below
                                // lets this exception through, because its InnerException is ex,
                                // so it reaches the outer catch as a failure response.
                                throw new Exception("Could not perform update. However, rollback was successfull.", ex);
                            }
                            catch (Exception restartEx) when (restartEx.InnerException != ex)
                            {
                                s_log.Error("Error during rollback", restartEx);
                                // If this start throws as well, that new exception replaces
                                // restartEx on its way to the outer catch.
                                helper.StartService();
                                throw;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure after the MQ client opened ends here. The exception goes to
                    // stderr, and a final failure response with IsLastMessage true goes to
                    // ReplyToQueue. Nothing is written to stdout.
                    s_log.Error("Could not perform update!", ex);

                    var resp = new RestartServiceResponse
                    {
                        IsLastMessage = true,
                        Date = DateTime.Now,
                        Message = "Could not perform update '{0}': {1}".Fmt(request.ServiceName, ex.Message)
                    };

                    JsonSerializer.SerializeToWriter(ex, Console.Error);
                    mqClient.Publish(
                        response: resp,
                        replyTo: request.UpdateRequest.ReplyToQueue,
                        correlationId: null);
                }
            }
        }

        private static void LocalPing(string cyvivanConnectDir)
        {
            var serviceConfigPath = Path.Combine(cyvivanConnectDir, "cyvivan.connect.exe.config");
            var serviceConfig = System.Xml.Linq.XDocument.Load(serviceConfigPath);

            var appSettings = serviceConfig.Root.Element("appSettings");

            var httpListenTo = appSettings.getSetting(
                    "HttpListenTo",
                    @"http://*:1337").Replace("*", "localhost").Replace("&quot;", string.Empty);

            var pingUrl = httpListenTo + "/json/reply/Ping";
            s_log.Debug("Attempt ping at: " + pingUrl);
            FuncHelper.TryAndCatchWhile(
                () => WebRequest.Create(pingUrl).GetResponse(),
                retryCount: 3,
                onError: "Could not ping webservice via HTTP"
            );
        }

        /// <summary>
        /// The file is opened with FileShare.ReadWrite, so it can be read while another process has
        /// it open for writing. A missing TargetSystemConfig setting yields an empty instance. The
        /// object is decrypted in place before it is returned. The method is called again for a
        /// rollback, so each use reads the current file.
        /// </summary>
        private static TargetSystemConfig LoadTargetSystemConfig(string cyvivanConnectDir)
        {
            var configPath = GetConfigPath(cyvivanConnectDir);
            s_log.DebugFormat("Loading config data from {0}", configPath);

            using (var fileStream = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var serviceConfig = System.Xml.Linq.XDocument.Load(fileStream);
                var appSettings = serviceConfig.Root.Element("appSettings");
                var targetSystemConfig = appSettings.getSetting<TargetSystemConfig>("TargetSystemConfig") ?? new TargetSystemConfig();
                s_log.Debug("Config was read successfully.");

                targetSystemConfig.Decrypt();
                s_log.Debug("Config was decrypted successfully.");

                return targetSystemConfig;
            }
        }

        /// <summary>
        /// Resolves relativePath under baseDir and rejects results outside it. The base is
        /// normalized to end in exactly one separator, so "C:\App" becomes "C:\App\" and the
        /// sibling "C:\App2\a.dll" cannot pass the prefix test. "lib\a.dll" gives C:\App\lib\a.dll.
        /// A rooted relativePath replaces the base in Path.Combine and is then checked the same
        /// way. The comparison ignores case.
        /// </summary>
        private static string CombineWithinDir(string baseDir, string relativePath)
        {
            var fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(fullBase, relativePath));

            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Path '{0}' is outside of directory '{1}'.".Fmt(relativePath, baseDir));
            }

            return fullPath;
        }

        /// <summary>
        /// Path of the service config inside the install directory. It is used for the backup, the
        /// runtime upgrade and LoadTargetSystemConfig.
        /// </summary>
        private static string GetConfigPath(string cyvivanConnectDir)
        {
            return Path.Combine(cyvivanConnectDir, "cyvivan.Connect.exe.config");
        }
    }
}

/*
 * Runs the service's administration jobs end to end over HTTP against one live service host, which
 * the nested AdminHost fixture builds once for the whole class and tears down afterwards. The
 * fixture prepares the program folder (updater files, config file with this test's settings,
 * template folders), makes it the current directory and starts the host on a free local port. Each
 * test posts request DTOs through Send, Call or Fail and checks the replies, the config file, the
 * database, the cache, the program folder or messages read from the broker. Tests that write files
 * remove them, and their archived copies, in finally blocks so later tests start from the same
 * folder state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.XPath;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ICSharpCode.SharpZipLib.Zip;
using RabbitMQ.Client;
using ServiceStack;
using ServiceStack.Caching;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// The administration jobs (jobs.md 6-14, 47-53) over HTTP against one running service on a Privoria database. The
    /// test's program folder is the service folder and the current directory, as for the service (the jobs read
    /// cyvivan.Connect.exe.config, Logs\ and Updater\ from there): it gets the service build's Updater\ and the
    /// settings of the test in cyvivan.Connect.exe.config (restored afterwards). The updater answers through the private
    /// broker of CYVIVAN_TEST_MQ.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class AdminTests : IClassFixture<AdminTests.AdminHost>
    {
        private readonly AdminHost _host;

        /// <summary>
        /// xUnit hands every test the same AdminHost instance, so all tests share one running
        /// service, one database and one config file and must undo what they change.
        /// </summary>
        public AdminTests(AdminHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Owns the running service for the class: the constructor prepares the folder and config
        /// and starts the host in that order, Dispose stops it and restores the folder. The host
        /// reads its config and relative folders at start, so every file step has to come before
        /// Host.Start.
        /// </summary>
        public sealed class AdminHost : IDisposable
        {
            /// <summary>
            /// The test binaries' folder doubles as the service's program folder; every relative
            /// path the jobs use resolves against it once it is the current directory.
            /// </summary>
            public readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
            /// <summary>
            /// The target database the saved settings point at; tests compare its connection string
            /// and open it directly to seed rows and read results.
            /// </summary>
            public readonly TargetSystemConfig Database = TestDatabases.CreatePrivoria("jobs_admin");
            /// <summary>
            /// Field initializer, so a missing variable makes the fixture's construction throw
            /// before any folder or config is touched. The URI's host, port and user info feed the
            /// broker settings below.
            /// </summary>
            public readonly Uri Broker = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")
                                                 ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh"));
            /// <summary>
            /// The trailing slash matters: Send appends paths such as "json/reply/Ping" directly to
            /// this string.
            /// </summary>
            public readonly string Url = $"http://127.0.0.1:{ServiceHostTests.FreePort()}/";
            internal readonly ServiceHostTests.TestServiceHost Host;
            /// <summary>
            /// Captured by a field initializer, which runs before the constructor body changes the
            /// current directory, so this holds the directory the test run started in.
            /// </summary>
            private readonly string _previousDir = Environment.CurrentDirectory;
            /// <summary>
            /// The config file's text before this fixture overwrites it; Dispose writes it back
            /// unchanged.
            /// </summary>
            private readonly string _shippedConfig;

            public AdminHost()
            {
                // Needs a release build of the service project in the repository; GetFiles throws
                // if that Updater folder is missing.
                var updater = Path.Combine(TestDatabases.RepositoryRoot(), "002_cyvivanConnect", "bin", "Release", "Updater");
                foreach (var file in Directory.GetFiles(updater, "*", SearchOption.AllDirectories))
                {
                    // Strips the source root and its separator to keep the relative path, e.g.
                    // ".../Updater/sub/a.dll" becomes "sub/a.dll" under Dir\Updater.
                    var target = Path.Combine(Dir, "Updater", file.Substring(updater.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    // Overwrite is on so a folder left by an earlier run does not make the copy
                    // fail.
                    File.Copy(file, target, true);
                }
                // The shipped config (log4net section, appSettings) with the settings of this test.
                _shippedConfig = File.ReadAllText(ConfigPath);
                // The user info must hold both parts, e.g. "guest:guest" gives ["guest", "guest"];
                // without a colon, credentials[1] throws.
                var credentials = Broker.UserInfo.Split(':');
                var settings = ServiceHostTests.CreateSettings(Database);
                settings.RabbitMqConfig = new RabbitMqConfig { Host = Broker.Host, Port = Broker.Port, Username = credentials[0], Password = credentials[1] };
                // One recipient whose pattern matches routing keys starting with "warn.admin.",
                // which the notification test relies on.
                settings.NotificationOptions.MailNotificationRecipients = new List<MailNotificationRecipient>
                {
                    new MailNotificationRecipient { Email = "admin@vhs.example", MatchPattern = @"^warn\.admin\." },
                };
                // Written before the host starts, so the service loads these settings and the jobs
                // that reread the file see them too.
                new AppConfigSettingsRepository(ConfigPath).Save(settings);

                // As on a fresh install: no mail templates in the program folder yet.
                if (Directory.Exists(Path.Combine(Dir, "MailTemplates")))
                    Directory.Delete(Path.Combine(Dir, "MailTemplates"), true);
                // As in an installed service: the report folder exists when the service starts, so it is watched.
                Directory.CreateDirectory(Path.Combine(Dir, "ReportTemplates", "de-DE", "Templates"));
                Directory.CreateDirectory(Path.Combine(Dir, "ScriptTemplates"));
                // The jobs use relative paths (config, Logs, Updater, template folders), so the
                // directory must change before the host is created.
                Environment.CurrentDirectory = Dir;
                // Set before any token is made or checked; Token signs with it and the host
                // validates against it.
                JwtHelper.Secret = "admin-jobs";
                // Host built on the config written above with enableMq off; the broker settings
                // saved earlier are still used by the jobs that publish to the broker, as the
                // restart, update and export tests show.
                Host = new ServiceHostTests.TestServiceHost(ConfigPath, enableMq: false);
                // Init must run before Start; the tests resolve services from the host only after
                // both.
                Host.Init();
                Host.Start(Url);
            }

            /// <summary>
            /// Read by the constructor, by SetLogLevel and SetConfig checks, and by Dispose; it is
            /// the file the service itself loads.
            /// </summary>
            public string ConfigPath => Path.Combine(Dir, "cyvivan.Connect.exe.config");

            /// <summary>A connection of the service's own factory (its dialect).</summary>
            public System.Data.IDbConnection Db() => Host.Resolve<ServiceStack.Data.IDbConnectionFactory>().OpenDbConnection();

            /// <summary>Posts the DTO to /json/reply/{Dto} (or the path) and returns the status and body.</summary>
            public (HttpStatusCode Status, string Body) Send(object dto, string token = null, string path = null)
            {
                // Without a path the ServiceStack JSON reply route for the DTO's type name is
                // used; arrays need an explicit path, since their type name "Ping[]" is passed
                // only when the caller sets it.
                var request = (HttpWebRequest)WebRequest.Create(Url + (path ?? "json/reply/" + dto.GetType().Name));
                request.Method = "POST";
                request.ContentType = MimeTypes.Json;
                if (token != null)
                    request.Headers["Authorization"] = "Bearer " + token;
                // Serializes with the runtime type, so an array or a DTO passed as object keeps
                // all its properties.
                var body = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(dto, dto.GetType()));
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                // A non-success status arrives as a WebException carrying the response; the catch
                // turns it into a normal (status, body) result. A WebException without a response,
                // such as a refused connection, still propagates.
                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                        return (response.StatusCode, new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse error)
                {
                    // The error response is disposed once its body has been read, like the success
                    // response above.
                    using (error)
                        return (error.StatusCode, new StreamReader(error.GetResponseStream()).ReadToEnd());
                }
            }

            /// <summary>The response of a request that succeeds.</summary>
            public T Call<T>(object dto, string token = null)
            {
                // Any non-200 status fails the test with the DTO name, numeric status and body in
                // the message, so a broken job shows its server error directly.
                var (status, body) = Send(dto, token);
                Assert.True(status == HttpStatusCode.OK, $"{dto.GetType().Name}: {(int)status} {body}");
                return body.FromJson<T>();
            }

            /// <summary>The status and error of a request that fails.</summary>
            public (HttpStatusCode Status, ResponseStatus Error) Fail(object dto, string token = null)
            {
                // Asserts only that the status is not 200; callers then check the exact status or
                // error code.
                var (status, body) = Send(dto, token);
                Assert.NotEqual(HttpStatusCode.OK, status);
                // The conditional access yields a null error when the body deserializes to
                // nothing, so callers that only read Status still work on bodies without a
                // ResponseStatus.
                return (status, body.FromJson<ErrorResponse>()?.ResponseStatus);
            }

            /// <summary>
            /// The finally block restores the directory, config and folders even when stopping the
            /// host throws.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Host.Stop();
                }
                finally
                {
                    // Restored first so the following file operations and later test classes use
                    // the original directory.
                    Environment.CurrentDirectory = _previousDir;
                    // Writes back the exact text read in the constructor, undoing the test
                    // settings and any changes made by SetLogLevel or SetConfig.
                    File.WriteAllText(ConfigPath, _shippedConfig);
                    Directory.Delete(Path.Combine(Dir, "Updater"), true);
                    Directory.Delete(Path.Combine(Dir, "ReportTemplates"), true);
                }
            }
        }

        /// <summary>
        /// A session for a fixed user id, valid for one hour from now and signed with the fixture's
        /// secret; the roles given decide which authenticated jobs accept it.
        /// </summary>
        private static string Token(params UserAccountRole[] roles) =>
            JwtHelper.CreateUserSession(new GlobalId("1", GlobalId.PersonType, "1"), "1", DateTime.Now.AddHours(1),
                new SessionData { UserName = "admin", ClientId = "web" }, roles);

        /// <summary>Waits up to 20 s for the next message in the queue.</summary>
        private static T Next<T>(IModel channel, string queue)
        {
            // 200 attempts with a 100 ms sleep after each miss give the 20 s limit; the sleep sits
            // in the increment so a hit returns without waiting.
            for (var i = 0; i < 200; i++, Thread.Sleep(100))
            {
                // autoAck removes the message from the queue as it is read, so each call returns
                // the next one.
                var msg = channel.BasicGet(queue, autoAck: true);
                if (msg != null)
                    return JsonSerializer.DeserializeFromString<T>(Encoding.UTF8.GetString(msg.Body.ToArray()));
            }
            // Reached only after all 200 polls came back empty.
            throw new TimeoutException("nothing arrived in " + queue);
        }

        // Job 6
        [Fact]
        public void HealthCheckAnswersPingsAndTestAdditions()
        {
            // A single Ping is answered with a fixed message.
            Assert.Equal("Pong", _host.Call<PingResponse>(new Ping()).Message);
            // A batch posted to the array route is answered per item, numbered by its position:
            // two pings give "Pong (0)" and "Pong (1)".
            var (status, body) = _host.Send(new[] { new Ping(), new Ping() }, path: "json/reply/Ping[]");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(new[] { "Pong (0)", "Pong (1)" }, body.FromJson<PingResponse[]>().Select(x => x.Message));

            // The authenticated ping accepts a plain user token and answers 401 without one.
            Assert.Equal("PONG! AUTH!", _host.Call<PingAuthenticatedResponse>(new PingAuthenticated(), Token(UserAccountRole.User)).Message);
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Fail(new PingAuthenticated()).Status);

            // 2 + 3 gives Result 5, and the message echoes the text sent.
            var sum = _host.Call<AdditionResponse>(new Addition { A = 2, B = 3, Message = "Hallo" });
            Assert.Equal(5, sum.Result);
            Assert.Equal("You said: 'Hallo'", sum.Message);
            // The validator rejects summands outside 0..100 before the service runs; CauseError throws on purpose.
            var (invalid, validation) = _host.Fail(new Addition { A = 101, B = 3 });
            // Only A is out of range, so exactly one field error comes back and it names A.
            Assert.Equal(HttpStatusCode.BadRequest, invalid);
            Assert.Equal("A", validation.Errors.Single().FieldName);
            Assert.Equal("TEST_ERROR", _host.Fail(new Addition { A = 1, B = 1, CauseError = true }).Error.ErrorCode);
        }

        // Job 7
        [Fact]
        public void DiagnosticsListErrorsZipTheLogsAndSetTheLogLevel()
        {
            // One entry comes back for each value of the ValidationErrorCode enum.
            Assert.Equal(Enum.GetValues(typeof(ValidationErrorCode)).Length,
                _host.Call<GetValidationErrorsResponse>(new GetValidationErrors()).ValidationErrors.Count);

            // The newest MaxFiles of Logs\*. (Updater\cyvivan.Connect.Updater.log is looked up with a backslash, which
            // Mono does not read as a separator: on Mono the updater's log is not in the zip.)
            var logs = Directory.CreateDirectory(Path.Combine(_host.Dir, "Logs")).FullName;
            // Three log files aged 2, 1 and 0 days by their write time; with MaxFiles 2 only the
            // two newest, ".log" and ".log.1", are expected in the zip.
            foreach (var (name, age) in new[] { ("cyvivan.Connect.log.2", 2), ("cyvivan.Connect.log.1", 1), ("cyvivan.Connect.log", 0) })
            {
                File.WriteAllText(Path.Combine(logs, name), name);
                File.SetLastWriteTime(Path.Combine(logs, name), DateTime.Now.AddDays(-age));
            }
            try
            {
                // The job returns the zip as base64 text; the test decodes it and reads it from
                // memory.
                var zip = Convert.FromBase64String(_host.Call<GetLogsResponse>(new GetLogs { MaxFiles = 2 }).Data64);
                using (var archive = new ZipFile(new MemoryStream(zip)))
                    Assert.Equal(new[] { "cyvivan.Connect.log", "cyvivan.Connect.log.1" },
                        archive.Cast<ZipEntry>().Select(e => Path.GetFileName(e.Name)).OrderBy(x => x));
            }
            finally
            {
                // Logs is removed in finally, together with any archived copies, so the fake files
                // never reach other tests.
                RemoveFromProgramFolder("Logs");
            }

            // SetLogLevel rewrites the config file: the log4net root priority takes the level and
            // EnableCombitLog sets the "ListLabel EnableDebug" app setting to "1".
            _host.Call<SetLogLevelResponse>(new SetLogLevel { LogLevel = "debug", EnableCombitLog = true });
            var config = XDocument.Load(_host.ConfigPath);
            Assert.Equal("debug", config.XPathSelectElement("/configuration/log4net/root/priority").Attribute("value").Value);
            Assert.Equal("1", config.XPathSelectElement("/configuration/appSettings/add[@key='ListLabel EnableDebug']").Attribute("value").Value);
            // A level outside the accepted set is rejected with 400 before anything is written.
            Assert.Equal(HttpStatusCode.BadRequest, _host.Fail(new SetLogLevel { LogLevel = "TRACE" }).Status);
        }

        // Job 7
        [Fact]
        public void CleanUpRemovesOldTempFilesAndFlushesTheCache()
        {
            // Two files in the service's temp folder: one backdated two hours in both creation and
            // write time, one created now. The cleanup must delete the first and keep the second.
            var old = Path.Combine(PathHelper.CyvivanConnect_TempDir, "admin-old.tmp");
            var recent = Path.Combine(PathHelper.CyvivanConnect_TempDir, "admin-recent.tmp");
            File.WriteAllText(old, "");
            File.SetCreationTime(old, DateTime.Now.AddHours(-2));
            File.SetLastWriteTime(old, DateTime.Now.AddHours(-2));
            File.WriteAllText(recent, "");
            try
            {
                _host.Call<CleanUpTempDirResponse>(new CleanUpTempDir());
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
            }
            finally
            {
                // Delete does not throw for a file that is already gone, so this covers both
                // outcomes of the cleanup.
                File.Delete(old);
                File.Delete(recent);
            }

            // The host's own cache client, so the entry set here is the one FlushCash must clear.
            var cache = _host.Host.Resolve<ICacheClient>();
            cache.Set("admin-key", "value", TimeSpan.FromHours(1));
            _host.Call<FlushCashResponse>(new FlushCash());
            Assert.Null(cache.Get<string>("admin-key"));
        }

        // Job 8
        [Fact]
        public void RestartHandsTheRequestToTheUpdater()
        {
            // The test connects to the same broker as the updater so it can read the updater's
            // reply.
            using (var connection = new ConnectionFactory { Uri = _host.Broker }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                // An empty name asks the broker for a generated one; the queue is exclusive and
                // auto-deleted, so it disappears with this connection.
                var queue = channel.QueueDeclare("", durable: false, exclusive: true, autoDelete: true).QueueName;
                // The service replies at once that it handed the request on; the updater's own
                // outcome arrives later on the queue named here.
                var response = _host.Call<RestartServiceResponse>(new RestartService { ResponseQueueName = queue });
                Assert.Equal("Restart request was passed to update tool.", response.Message);

                // The updater got the service's name and broker; on Mono it stops at the missing service control manager.
                var reply = Next<RestartServiceResponse>(channel, queue);
                // A single reply is expected, and it is marked as the last one.
                Assert.True(reply.IsLastMessage);
                Assert.StartsWith($"Could not restart service '{ProcessHelper.GetDefaultServiceName()}'", reply.Message);
            }
        }

        // Job 9
        [Fact]
        public void UpdateCopiesAServicePackageItselfAndHandsTheOthersToTheUpdater()
        {
            // An in-memory update package: an _update.xml manifest listing one file to copy and
            // that file itself.
            var package = new MemoryStream();
            // IsStreamOwner is off, so disposing the zip writer finishes the archive but leaves
            // the package stream to be read by ToArray.
            using (var zip = new ZipOutputStream(package) { IsStreamOwner = false })
            {
                foreach (var (name, content) in new[]
                         {
                             ("_update.xml", new UpdateFilesInfo { CopyFiles = new List<string> { "admin-update.txt" } }.ToXml()),
                             ("admin-update.txt", "1.0.1"),
                         })
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    var bytes = Encoding.UTF8.GetBytes(content);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            // The service's current version; requests default to the next build number, e.g. 2.3.4
            // becomes 2.3.5, and require the current version.
            var current = typeof(cyvivan.Connect.cyvivanConnectAppHostExtensions).Assembly.GetName().Version;
            UpdateService Request(UpdateType type, Version version = null, string checksum = null) => new UpdateService
            {
                UpdateType = type, NewWsVersion = (version ?? new Version(current.Major, current.Minor, current.Build + 1)).ToString(),
                RequiredWsVersion = current.ToString(), RequiredPrivoriaVersion = "5.0",
                PackageDataBase64 = Convert.ToBase64String(package.ToArray()), Checksum = checksum,
            };
            // The service-local update copies the package's file into the program folder, where
            // this path expects it.
            var copied = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "admin-update.txt");
            // Snapshot of the temp folder, so the finally block deletes only files the update jobs
            // add.
            var tempFiles = Directory.GetFiles(PathHelper.CyvivanConnect_TempDir);
            using (var connection = new ConnectionFactory { Uri = _host.Broker }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                try
                {
                    // Offering the current version as the new one is refused with the
                    // AlreadyCurrentVersion error code.
                    Assert.Equal("AlreadyCurrentVersion", _host.Fail(Request(UpdateType.Service_localOnly, current)).Error.ErrorCode);
                    // A checksum that does not match the package is refused before anything is
                    // copied.
                    Assert.Equal("Could not verify update package.", _host.Fail(Request(UpdateType.Service_localOnly, checksum: "00")).Error.Message);

                    // Service_localOnly is applied by the service itself; the copied file then
                    // holds the package's content.
                    Assert.Equal("Update completed.", _host.Call<UpdateServiceResponse>(Request(UpdateType.Service_localOnly)).Message);
                    Assert.Equal("1.0.1", File.ReadAllText(copied));

                    // The updater's answers go to the type's in-queue (ReplyToQueue is no [DataMember]); on Mono it stops at
                    // its .NET 4.7.2 registry check.
                    channel.ExchangeDeclare("mx.servicestack", ExchangeType.Direct, durable: true);
                    var queue = channel.QueueDeclare("", durable: false, exclusive: true, autoDelete: true).QueueName;
                    // The bound routing key is the in-queue of RestartServiceResponse, which is
                    // where the updater's answers to an update arrive.
                    channel.QueueBind(queue, "mx.servicestack", "mq:RestartServiceResponse.inq");
                    // UpdateType.Both is not applied locally; the service only hands it to the
                    // updater and answers immediately.
                    Assert.Equal("Update request was passed to update tool.", _host.Call<UpdateServiceResponse>(Request(UpdateType.Both)).Message);
                    Assert.StartsWith($"Could not perform update '{ProcessHelper.GetDefaultServiceName()}'", Next<RestartServiceResponse>(channel, queue).Message);
                }
                finally
                {
                    // Removes the copied file and the unpacked package folder, with their archived
                    // copies.
                    RemoveFromProgramFolder("admin-update.txt", Path.Combine("Temp", "updatePackage"));
                    // Deletes only temp files absent from the earlier snapshot.
                    foreach (var zip in Directory.GetFiles(PathHelper.CyvivanConnect_TempDir).Except(tempFiles))
                        File.Delete(zip);
                }
            }
        }

        // Job 10
        [Fact]
        public void ConfigurationIsReadSavedAndExportedToThePlatform()
        {
            // The configuration read back matches the settings the fixture saved, down to the
            // connection string.
            var settings = _host.Call<GetConfigResponse>(new GetConfig()).Configuration;
            Assert.Equal(_host.Database.ConnectionString, settings.TargetSystemOptions.ConnectionString);
            settings.ExportOptions.UploadUserName = "vhs-muster";
            // SetConfig persists to the config file; reloading it through the repository proves
            // the new user name was written.
            _host.Call<SetConfigResponse>(new SetConfig { Configuration = settings });
            Assert.Equal("vhs-muster", new AppConfigSettingsRepository(_host.ConfigPath).Load().ExportOptions.UploadUserName);

            // Two discount rows; the second is flagged with sperreweb 'J', and the export later
            // contains only the first.
            using (var db = TestDatabases.Open(_host.Database))
                db.ExecuteSql("insert into ERMAESS (ID, TEXT, PROZENTE) values (1, 'Schüler', 50); insert into ERMAESS (ID, TEXT, PROZENTE, sperreweb) values (2, 'Personal', 100, 'J')");
            using (var connection = new ConnectionFactory { Uri = _host.Broker }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                // The platform's side: it answers the export in the queue configs with the vendor id.
                channel.QueueDeclare("configs", durable: false, exclusive: false, autoDelete: false);
                try
                {
                    // Plays the platform on a background task: polls "configs" for up to 20 s,
                    // answers the first export to its ReplyTo queue with a vendor id and returns
                    // the export it received. It starts before the Call because the service waits
                    // for this answer before replying.
                    var platform = System.Threading.Tasks.Task.Run(() =>
                    {
                        for (var i = 0; i < 200; i++, Thread.Sleep(100))
                        {
                            var msg = channel.BasicGet("configs", autoAck: true);
                            if (msg == null)
                                continue;
                            // Publishing to the default exchange with the ReplyTo name as routing
                            // key delivers straight to that queue.
                            channel.BasicPublish("", msg.BasicProperties.ReplyTo, channel.CreateBasicProperties(),
                                Encoding.UTF8.GetBytes(new ConfigExportResponse { VendorId = "4711" }.ToJson()));
                            return Encoding.UTF8.GetString(msg.Body.ToArray()).FromJson<ConfigExport>();
                        }
                        throw new TimeoutException("no config export");
                    });
                    Assert.Equal("4711", _host.Call<ConfigExportResponse>(new ConfigExport()).VendorId);
                    // Result waits for the task and rethrows its timeout, wrapped, if no export
                    // arrived.
                    var export = platform.Result;
                    Assert.Equal("vhs-muster", export.Username);
                    Assert.Equal("Schüler", export.Shared.UserDiscounts.Single().Justification);
                    // The vendor id from the platform's answer is kept by the service and reported
                    // in its status.
                    Assert.Equal("4711", _host.Call<GetStatusResponse>(new GetStatus()).Status.VendorId);
                }
                finally
                {
                    channel.QueueDelete("configs");
                }
            }
        }

        /// <summary>Deletes what a test wrote to the program folder: the files or folders and their archived copies in BACKUP.</summary>
        private static void RemoveFromProgramFolder(params string[] paths)
        {
            // Each path is made absolute under the program folder. A folder is deleted recursively
            // and a file directly; File.Delete does nothing for a missing path.
            foreach (var path in paths.Select(p => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p)))
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                File.Delete(path);
                // Archived copies are found by name: "*_" plus the file or folder name anywhere
                // under the backup folder, e.g. "*_QUERY_01_OpenCourses.sql".
                foreach (var backup in Directory.GetFiles(PathHelper.CyvivanConnect_BackupDir, "*_" + Path.GetFileName(path), SearchOption.AllDirectories))
                    File.Delete(backup);
            }
        }

        // Job 11
        [Fact]
        public void SqlTemplatesAreListedCreatedChangedAndDeleted()
        {
            // A built-in variable template is listed in its group and returned with its stored
            // statement.
            Assert.Contains(_host.Call<AllSqlTemplatesResponse>(new AllSqlTemplates { Group = "Variables" }).Templates, x => x.Name == "CourseIdWhere");
            Assert.Equal("k.InternetAktiv = 'J'", _host.Call<GetSqlTemplateResponse>(
                new GetSqlTemplate { Group = "Variables", Name = "CourseIdWhere", Type = SqlCommandType.Variable }).SqlCommand.Statement.Trim());
            try
            {
                var get = new GetSqlTemplate { Group = "Admin", Name = "OpenCourses" };
                // Saved twice with insert: the first call creates the custom template, the second
                // replaces it. After each save the cache is reset, so the read returns the new
                // statement marked as custom.
                foreach (var statement in new[] { "select NR from KURSE", "select NR from KURSE where InternetAktiv = 'J'" })
                {
                    _host.Call<SetSqlTemplateResponse>(new SetSqlTemplate
                    {
                        SqlCommand = new SqlCommand { Group = "Admin", Name = "OpenCourses", Statement = statement },
                        DbChangeAction = DbChangeAction.insert,
                    });
                    _host.Call<ResetSqlTemplatesCacheResponse>(new ResetSqlTemplatesCache());
                    var saved = _host.Call<GetSqlTemplateResponse>(get).SqlCommand;
                    Assert.Equal(statement, saved.Statement);
                    Assert.True(saved.IsCustom);
                }

                // Delete, then a cache reset, after which reading the template fails with
                // KeyNotFoundException as its error code.
                _host.Call<DeleteSqlTemplateResponse>(new DeleteSqlTemplate { Group = "Admin", Name = "OpenCourses" });
                _host.Call<ResetSqlTemplatesCacheResponse>(new ResetSqlTemplatesCache());
                Assert.Equal(nameof(KeyNotFoundException), _host.Fail(get).Error.ErrorCode);
                // The deleted file is archived.
                Assert.Equal("select NR from KURSE where InternetAktiv = 'J'", File.ReadAllText(Directory
                    .GetFiles(Path.Combine(PathHelper.CyvivanConnect_BackupDir, "SqlTemplates"), "*_QUERY_01_OpenCourses.sql").OrderBy(x => x).Last()));
            }
            finally
            {
                // The group folder and the template's file name are both passed so their archived
                // copies are removed too.
                RemoveFromProgramFolder(Path.Combine("SqlTemplates", "Admin"), "QUERY_01_OpenCourses.sql");
            }
        }

        // Job 12
        [Fact]
        public void MailTemplatesVariablesFilesAndReportsAreManaged()
        {
            try
            {
                // A template: the embedded one, then a custom copy, then the embedded one again.
                var template = _host.Call<GetMailTemplateResponse>(new GetMailTemplate { Name = "general.tmpl", Culture = "de-DE" }).Template;
                Assert.False(template.IsCustom);
                template.Subject = "Nachricht der VHS: $Subject";
                // Updating an embedded template writes a custom copy, which the listing then
                // reports with the new subject.
                _host.Call<SetMailTemplateResponse>(new SetMailTemplate { Template = template, DbChangeAction = DbChangeAction.update });
                var custom = _host.Call<AllMailTemplatesResponse>(new AllMailTemplates { Culture = "de-DE" }).Templates.Single(x => x.Name == "general.tmpl");
                Assert.True(custom.IsCustom);
                Assert.Equal("Nachricht der VHS: $Subject", custom.Subject);
                // Deleting the custom copy brings the embedded template back, so it reads as not
                // custom again.
                _host.Call<DeleteMailTemplateResponse>(new DeleteMailTemplate { Name = "general.tmpl" });
                Assert.False(_host.Call<GetMailTemplateResponse>(new GetMailTemplate { Name = "general.tmpl", Culture = "de-DE" }).Template.IsCustom);

                // A variable.
                _host.Call<SetMailVariableResponse>(new SetMailVariable { Variable = new MailVariable { Name = "Hotline", Culture = "de-DE", Value = "0800 123" } });
                Assert.Equal("0800 123", _host.Call<AllMailVariablesResponse>(new AllMailVariables { Culture = "de-DE" }).Variables.Single(x => x.Name == "Hotline").Value);
                _host.Call<DeleteMailVariableResponse>(new DeleteMailVariable { Name = "Hotline" });
                Assert.DoesNotContain(_host.Call<AllMailVariablesResponse>(new AllMailVariables { Culture = "de-DE" }).Variables, x => x.Name == "Hotline");

                // A file: an HTML body uploaded to de-DE is a mail report; the export of a template zips its file.
                _host.Call<PostMailFileResponse>(new PostMailFile { FileName = "kursinfo.html", Content64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("<p>$Subject</p>")) });
                Assert.Contains("de-DE/kursinfo.html", _host.Call<AllMailFilesResponse>(new AllMailFiles()).FileNames);
                // The export of a template reports its name without the extension.
                Assert.Equal("general", _host.Call<GetMailFilesResponse>(new GetMailFiles { Name = "general.tmpl" }).FileName);
                Assert.Contains(_host.Call<AllMailReportsResponse>(new AllMailReports()).MailReports, x => x.Name == "kursinfo" && x.Culture == "de-DE");
                // The preview body comes back with $Subject filled in, not the raw upload.
                Assert.Equal("<p>Testnachricht</p>", _host.Send(new GetReportPreview { Name = "kursinfo", Culture = "de-DE" }).Body);
                // Saved and deleted by its key (culture#name).
                _host.Call<SetMailReportResponse>(new SetMailReport { Name = "de-DE#kursinfo", Report = "<p>$MailTo</p>" });
                Assert.Equal("<p>$MailTo</p>", _host.Send(new GetMailReport { Name = "kursinfo", Culture = "de-DE" }).Body);
                _host.Call<DeleteMailReportResponse>(new DeleteMailReport { Name = "de-DE#kursinfo" });
                // Deleting the report removes its uploaded HTML file from the file listing.
                Assert.DoesNotContain("de-DE/kursinfo.html", _host.Call<AllMailFilesResponse>(new AllMailFiles()).FileNames);
            }
            finally
            {
                // Removes every file this test may have written under MailTemplates\de-DE, with
                // archived copies.
                RemoveFromProgramFolder(Path.Combine("MailTemplates", "de-DE", "general.tmpl"), Path.Combine("MailTemplates", "de-DE", "Hotline.var"),
                    Path.Combine("MailTemplates", "de-DE", "kursinfo.html"));
            }
        }

        // Job 14
        [Fact]
        public void ScriptTemplatesAreCustomizedAndReset()
        {
            // Built-in scripts are listed, and a built-in script reads as not custom.
            Assert.Contains(_host.Call<AllScriptsResponse>(new AllScripts()).Scripts, x => x.Name == "04-SettingsPost");
            var get = new GetScript { Name = "05-CancellationTerms" };
            var script = _host.Call<GetScriptResponse>(get).Script;
            Assert.False(script.IsCustom);
            try
            {
                script.Content = "public class CancellationTerms { }";
                _host.Call<SetScriptResponse>(new SetScript { Script = script, DbChangeAction = DbChangeAction.update });
                // The service learns of the change through its folder watcher, so the test polls
                // until the script reads as custom.
                Assert.Equal(script.Content, Eventually(() => _host.Call<GetScriptResponse>(get).Script, x => x.IsCustom).Content);
                _host.Call<ResetScriptResponse>(new ResetScript { Name = "05-CancellationTerms" });
                // Reset removes the custom copy; polling again until the built-in script is back.
                Assert.False(Eventually(() => _host.Call<GetScriptResponse>(get).Script, x => !x.IsCustom).IsCustom);
                // An unknown script name fails with the NotFoundException error code.
                Assert.Equal("NotFoundException", _host.Fail(new GetScript { Name = "06-Unbekannt" }).Error.ErrorCode);
            }
            finally
            {
                // Removes the custom script file and its archived copies in case the reset did
                // not.
                RemoveFromProgramFolder(Path.Combine("ScriptTemplates", "05-CancellationTerms.cstmpl"));
            }
        }

        /// <summary>The value once it is done (up to 10 s): what a service learns from its folder watchers.</summary>
        private static T Eventually<T>(Func<T> get, Func<T, bool> done)
        {
            // The value is read once before the loop, so a done value returns at once. Otherwise
            // up to 100 more reads 100 ms apart; the last value is returned even if still not
            // done, and the caller's assertion fails on it.
            var value = get();
            for (var i = 0; i < 100 && !done(value); i++, Thread.Sleep(100))
                value = get();
            return value;
        }

        // Job 13
        [Fact]
        public void ReportTemplatesAndFilesAreImportedChangedExportedAndDeleted()
        {
            try
            {
                // A report definition pointing at a layout file under the culture's Templates
                // folder, open to all roles.
                var report = new InternalReport
                {
                    Name = "Kursliste", Path = "ReportTemplates/de-DE/Templates/Kursliste.lst", SqlMain = "select NR from KURSE",
                    Roles = new List<UserAccountRole> { UserAccountRole.All },
                };
                // The layout file (two arbitrary bytes) is uploaded first, then the definition
                // that refers to it.
                _host.Call<PostReportFileResponse>(new PostReportFile { FileName = "Templates/Kursliste.lst", Content64 = Convert.ToBase64String(new byte[] { 1, 2 }) });
                _host.Call<PostReportFileResponse>(new PostReportFile { FileName = "Kursliste.rtmpl", Content64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(report.SerializeToCdataXml())) });
                var all = new AllReportTemplates { Culture = "de-DE" };
                // The id is formed from culture and name, "de-DE" and "Kursliste" giving
                // "de-DE--Kursliste"; polling because the template appears through the folder
                // watcher.
                Assert.Equal("de-DE--Kursliste", Eventually(() => _host.Call<AllReportTemplatesResponse>(all).Templates, x => x.Any()).Single().Id);

                var get = new GetReportTemplate { ReportId = "de-DE--Kursliste" };
                report = _host.Call<GetReportTemplateResponse>(get).Template;
                report.SqlMain = "select NR from KURSE where InternetAktiv = 'J'";
                _host.Call<SetReportTemplateResponse>(new SetReportTemplate { Template = report });
                // The saved query becomes visible only once the watcher reloads the definition,
                // hence the polling.
                Assert.Equal(report.SqlMain, Eventually(() => _host.Call<GetReportTemplateResponse>(get).Template.SqlMain, x => x == report.SqlMain));

                var export = _host.Call<GetReportFilesResponse>(new GetReportFiles { ReportId = "de-DE--Kursliste" });
                Assert.Equal("Kursliste", export.FileName);
                // The exported zip holds the layout file and the definition file.
                using (var archive = new ZipFile(new MemoryStream(Convert.FromBase64String(export.Content64))))
                    Assert.Equal(new[] { "Kursliste.lst", "Kursliste.rtmpl" }, archive.Cast<ZipEntry>().Select(e => Path.GetFileName(e.Name)).OrderBy(x => x));

                _host.Call<DeleteReportFileResponse>(new DeleteReportFile { Name = "Kursliste.lst" });
                // Deleting the same file twice fails the second time with FileNotFoundException as
                // its error code.
                Assert.Equal(nameof(FileNotFoundException), _host.Fail(new DeleteReportFile { Name = "Kursliste.lst" }).Error.ErrorCode);
                _host.Call<DeleteReportTemplateResponse>(new DeleteReportTemplate { ReportId = "de-DE--Kursliste" });
                // The listing empties only after the watcher notices the deleted definition.
                Assert.Empty(Eventually(() => _host.Call<AllReportTemplatesResponse>(all).Templates, x => !x.Any()));
            }
            finally
            {
                // Removes both files written by this test, with their archived copies.
                RemoveFromProgramFolder(Path.Combine("ReportTemplates", "de-DE", "Kursliste.rtmpl"),
                    Path.Combine("ReportTemplates", "de-DE", "Templates", "Kursliste.lst"));
            }
        }

        // Job 47 (SendEmail itself runs in ServiceHostTests, through the SQL job queue)
        [Fact]
        public void MailQueueRecordsReceiptsResendsAndClearsOldMailData()
        {
            // Successful mails processed a given number of months before today; 7 and 1 months sit
            // on either side of the 6-month limit used below.
            SendEmail Mail(int monthsAgo) => new SendEmail
            {
                TemplateName = "general.tmpl", Culture = "de-DE", Success = true, ProcessedAt = DateTime.Today.AddMonths(-monthsAgo),
                DataContextType = typeof(GeneralMailContext), DataContext = new GeneralMailContext { MailTo = "anna@example.org" },
            };
            SendEmail old = Mail(7), recent = Mail(1);
            using (var db = _host.Db())
            {
                // old.Id is read after the save for the queue item and the mail requests.
                db.Save(old);
                db.Save(recent);
                // Sent by another instance (WS_InstanceId), so this service's job worker leaves it alone.
                db.Insert(new SqlMessageQueueItem
                {
                    MessageId = Guid.NewGuid(), ContentType = typeof(SendEmail), ContentId = old.Id, WS_InstanceId = 99,
                    Fetched = true, Acked = true, Attempts = 3, DueDate = old.ProcessedAt, Priority = 1,
                });
            }

            // ReceivedMail stamps the mail's receipt time.
            _host.Call<ReceivedMailResponse>(new ReceivedMail { MessageId = old.Id });
            // ResendMail resets the mail's queue item, checked below: not acked, not fetched, no
            // attempts.
            _host.Call<ResendMailResponse>(new ResendMail { MessageId = old.Id });
            // With a 6-month limit only the 7-month-old mail loses its data context, so the count
            // is 1.
            Assert.Equal(1, _host.Call<ClearMailContextResponse>(new ClearMailContext { Months = 6 }).Count);
            // A limit of 0 months is rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, _host.Fail(new ClearMailContext { Months = 0 }).Status);

            using (var db = _host.Db())
            {
                Assert.NotNull(db.SingleById<SendEmail>(old.Id).ReceivedAt);
                Assert.Null(db.SingleById<SendEmail>(old.Id).DataContext);
                Assert.NotNull(db.SingleById<SendEmail>(recent.Id).DataContext);
                var job = db.Single<SqlMessageQueueItem>(x => x.ContentId == old.Id && x.ContentType == typeof(SendEmail));
                Assert.False(job.Acked);
                Assert.False(job.Fetched);
                Assert.Equal(0, job.Attempts);
            }
        }

        // Job 48 (the manager's rules: ServiceInterface/NotificationTests)
        [Fact]
        public void AdminNotificationIsMailedToTheMatchingRecipient()
        {
            // The routing key matches the fixture's recipient pattern, so the notification becomes
            // a mail to that recipient.
            _host.Call<SendNotificationResponse>(new SendNotification { RoutingKey = "warn.admin.disk", Header = "Speicher knapp", Body = "Noch 1 GB frei." });
            // The same request without a body is rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, _host.Fail(new SendNotification { RoutingKey = "warn.admin.disk", Header = "Speicher knapp" }).Status);

            using (var db = _host.Db())
            {
                // The data context is stored as text (JSV).
                var mail = db.Select<SendEmail>(x => x.TemplateName == "general.tmpl")
                    .Select(x => TypeSerializer.DeserializeFromString<GeneralMailContext>((string)x.DataContext)).Single(x => x.Subject == "Speicher knapp");
                Assert.Equal("admin@vhs.example", mail.MailTo);
                Assert.Equal("Noch 1 GB frei.", mail.Body);
            }
        }

        // Job 49
        [Fact]
        public void DatabaseMaintenanceCleansResetsSavesTheStateAndRunsQueries()
        {
            // Participant 902 stays; 901 is generated test data; the login points at participant
            // 903, which does not exist. Courses T1 (test data) and K1 each get one date row. The
            // stored version "5.3.1." is reported later as "5.3.1".
            using (var db = _host.Db())
                db.ExecuteSql(@"insert into TEILNEHM (NR, NAME) values (901, 'Mustermann');
                    insert into TEILNEHM (NR, NAME) values (902, 'Schmidt');
                    insert into WEB_WBLOGINS (id, login, tnr) values (901, 'max', 903);
                    insert into KURSE (NR, TITEL) values ('T1', 'Testkurs Englisch');
                    insert into KURSE (NR, TITEL) values ('K1', 'Englisch A1');
                    insert into KURSTAGE (ID, KNR) values (1, 'T1');
                    insert into KURSTAGE (ID, KNR) values (2, 'K1');
                    insert into SQLAenderungen (ID, VERSION) values (2, '5.3.1.')");
            // A generic job created 91 days ago, acked, and tagged with this service's
            // ExportTarget as its instance id, so the cleanup treats it as this service's own.
            var oldJob = new SqlMessageQueueItem
            {
                MessageId = Guid.NewGuid(), ContentType = typeof(SqlGenericMessage), CreatedDate = DateTime.Today.AddDays(-91), Acked = true, Priority = 1,
                WS_InstanceId = _host.Host.Resolve<IConfigurationManager>().Settings.ExportOptions.ExportTarget,
            };
            using (var db = _host.Db())
                db.Insert(oldJob);

            // The login of a participant that no longer exists, and the generic job of more than 90 days.
            Assert.Equal(1, _host.Call<CleanUpDatabaseResponse>(new CleanUpDatabase()).RemovedLogins);
            // The generated test data (participants Mustermann, courses Testkurs with their dates).
            _host.Call<ResetTestdataResponse>(new ResetTestdata());
            using (var db = _host.Db())
            {
                Assert.Equal(0, db.Count<SqlMessageQueueItem>(x => x.MessageId == oldJob.MessageId));
                Assert.Equal(new[] { "Schmidt" }, db.Column<string>("select NAME from TEILNEHM where NR in (901, 902)"));
                Assert.Equal(new[] { "K1" }, db.Column<string>("select NR from KURSE where NR in ('T1', 'K1')"));
                Assert.Equal(new[] { "K1" }, db.Column<string>("select KNR from KURSTAGE where ID in (1, 2)"));
            }

            // The state goes to ITEM_STATES; the database version is read again.
            _host.Call<SaveStateResponse>(new SaveState());
            Assert.Equal("5.3.1", _host.Call<GetStatusResponse>(new GetStatus()).Status.DbVersion);
            // The column name is quoted because key is a reserved word in SQL.
            Assert.True(Convert.ToInt64(TestDatabases.Scalar(_host.Database, "select count(*) from ITEM_STATES where \"key\" = 'LastMailSent'")) > 0);

            var query = new ExecuteCustomQuery { Statement = "select NR, NAME from TEILNEHM where NAME = 'Schmidt'" };
            // Custom queries need a token; with none the request is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Fail(query).Status);
            var table = _host.Call<ExecuteCustomQueryResponse>(query, Token(UserAccountRole.ServiceManagement)).Tables.Single();
            // Column names are compared upper-cased because the database may return them in
            // another case.
            Assert.Equal(new[] { "NR", "NAME" }, table.Columns.Select(x => x.Name.ToUpper()));
            // The single row's second value is NAME, matching the select's column order.
            Assert.Equal("Schmidt", table.Rows.Single()[1]?.ToString());
        }

        // Job 50
        [Fact]
        public void ClientTypesAreGeneratedForCSharpAndJava()
        {
            // The metadata lists the operations (Ping included) but leaves out
            // SendPushNotification.
            var metadata = _host.Call<MetadataTypes>(new ServiceStack.NativeTypes.TypesMetadata());
            Assert.Contains(metadata.Operations, x => x.Request.Name == nameof(Ping));
            Assert.DoesNotContain(metadata.Types, x => x.Name == nameof(SendPushNotification));

            // C# client types are generated; Ping keeps its response type and the array route adds
            // no class of its own.
            var (status, csharp) = _host.Send(new ServiceStack.NativeTypes.TypesCSharp(), path: "types/csharp");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("public class Ping : RequestBase<PingResponse>, IReturn<PingResponse>", csharp);
            Assert.DoesNotContain("class Ping[]", csharp);
            // The Java client gets the mail's data context type as a name.
            var java = _host.Send(new ServiceStack.NativeTypes.TypesJava(), path: "types/java").Body;
            Assert.Contains("public static class Ping extends RequestBase<PingResponse> implements IReturn<PingResponse>", java);
            // In the Java types the mail's data context type is a plain String field.
            Assert.Contains("public String dataContextType = null;", java);
        }

        // Job 52
        [Fact]
        public void BulkJobQueuesAMailPerRowOfItsQuery()
        {
            // Two participants named Bulk; the bulk query selects exactly these two rows.
            using (var db = _host.Db())
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME) values (951, 'Bulk', 'Berta'); insert into TEILNEHM (NR, NAME, VORNAME) values (952, 'Bulk', 'Bernd')");
            try
            {
                // The query's columns name the mail data: DataContextId, MailTo and FirstName,
                // which the check below reads back from the stored context.
                _host.Call<SetSqlTemplateResponse>(new SetSqlTemplate
                {
                    SqlCommand = new SqlCommand
                    {
                        Group = "BulkNotifications", Name = "Erinnerung",
                        Statement = "select t.NR as DataContextId, concat(lower(t.VORNAME), '@example.org') as MailTo, t.VORNAME as FirstName from TEILNEHM t where t.NAME = 'Bulk'",
                    },
                    DbChangeAction = DbChangeAction.insert,
                });
                _host.Call<ResetSqlTemplatesCacheResponse>(new ResetSqlTemplatesCache());

                var request = new SendBulkMails { Name = "Erinnerung", SqlTemplate = "Erinnerung", MailTemplate = "general.tmpl", NoBulkLog = true };
                var response = _host.Call<SendBulkMailsResponse>(request);
                // One mail per row: two queued, no errors.
                Assert.Equal((2, 0), (response.Count, response.Errors));
                // A test run sends the first row to the test recipient only.
                request.TestRun = true;
                // Limit 1 takes only the first row and sends it to the test recipient instead of
                // the participant.
                request.TestRunOptions = new BulkTestRunOptions { Limit = 1, MailTo = "test@vhs.example" };
                Assert.Equal(1, _host.Call<SendBulkMailsResponse>(request).Count);

                using (var db = _host.Db())
                {
                    // Mails with the dynamic context type are read back; the three expected are
                    // the two real ones plus the test run's one.
                    var mails = db.Select<SendEmail>(x => x.DataContextType == typeof(DynamicMailContext))
                        .Select(x => TypeSerializer.DeserializeFromString<DynamicMailContext>((string)x.DataContext)).ToList();
                    Assert.Equal(new[] { "berta@example.org", "bernd@example.org", "test@vhs.example" }.OrderBy(x => x), mails.Select(x => x.MailTo).OrderBy(x => x));
                    Assert.Equal("Berta", mails.Single(x => x.MailTo == "berta@example.org").Data["FirstName"]?.ToString());
                }
            }
            finally
            {
                // Removes the bulk SQL template folder and file with their archived copies.
                RemoveFromProgramFolder(Path.Combine("SqlTemplates", "BulkNotifications"), "QUERY_01_Erinnerung.sql");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using RabbitMQ.Client;
using ServiceStack;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.Updater
{
    /// <summary>
    /// The updater (008) as the service starts it (ProcessHelper.CallConsoleApp): from Updater/ in a service folder,
    /// the request type's name as argument, the request as JSON on standard input, errors as JSON on standard error.
    /// The broker is the private node of CYVIVAN_TEST_MQ; the test listens on the far side. The Windows service
    /// control and the registry are missing on Mono, so RestartService and UpdateInfo end in their error paths.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class UpdaterTests
    {
        private const string EXCHANGE = "mx.servicestack";
        private const string SERVICE_NAME = "cyvivan.Connect(updater)";

        /// <summary>A scratch service folder: cyvivan.Connect.exe.config and the built updater in Updater/.</summary>
        private sealed class ServiceFolder : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "cyvivan.Connect-" + Guid.NewGuid().ToString("N"));

            public ServiceFolder(Settings settings, string httpListenTo)
            {
                var build = Path.Combine(TestDatabases.RepositoryRoot(), "008_Updater", "bin", "Release");
                foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(Dir, "Updater", file.Substring(build.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                new XDocument(new XElement("configuration", new XElement("appSettings", new XElement("add",
                    new XAttribute("key", "HttpListenTo"), new XAttribute("value", httpListenTo))))).Save(ConfigPath);
                new AppConfigSettingsRepository(ConfigPath).Save(settings);
            }

            public string ConfigPath => Path.Combine(Dir, "cyvivan.Connect.exe.config");

            public string UpdaterPath => Path.Combine(Dir, "Updater", "cyvivan.Connect.Updater.exe");

            public void Dispose() => Directory.Delete(Dir, true);
        }

        private static Uri BrokerUri() => new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")
                                                  ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh"));

        private static RabbitMqConfig Broker()
        {
            var credentials = BrokerUri().UserInfo.Split(':');
            return new RabbitMqConfig { Host = BrokerUri().Host, Port = BrokerUri().Port, Username = credentials[0], Password = credentials[1] };
        }

        /// <summary>Starts the updater like CallConsoleApp, with a plain argument, and returns its standard error.</summary>
        private static string Run(string updaterPath, string argument)
        {
            using (var process = Process.Start(new ProcessStartInfo(updaterPath, argument)
                   {
                       UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true, StandardErrorEncoding = Encoding.UTF8,
                   }))
            {
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return error;
            }
        }

        /// <summary>Waits up to 10 s for the next message in the queue.</summary>
        private static T Next<T>(IModel channel, string queue)
        {
            for (var i = 0; i < 100; i++, Thread.Sleep(100))
            {
                var msg = channel.BasicGet(queue, autoAck: true);
                if (msg != null)
                    return JsonSerializer.DeserializeFromString<T>(Encoding.UTF8.GetString(msg.Body.ToArray()));
            }
            throw new TimeoutException("nothing arrived in " + queue);
        }

        [Fact]
        public void PingGetsThePingOfTheRunningService()
        {
            var port = ServiceHostTests.FreePort();
            // HttpListenTo in the settings editor's form (http://*:1337): the updater appends /json/reply/Ping.
            using (var folder = new ServiceFolder(ServiceHostTests.CreateSettings(TestDatabases.CreatePrivoria("updater")), $"http://127.0.0.1:{port}"))
            {
                using (var host = new ServiceHostTests.TestServiceHost(folder.ConfigPath, enableMq: false))
                {
                    try
                    {
                        host.Init();
                        host.Start($"http://127.0.0.1:{port}/");
                        Assert.Equal("", Run(folder.UpdaterPath, "ping"));
                    }
                    finally
                    {
                        host.Stop();
                    }
                }

                Assert.StartsWith("Could not ping webservice via HTTP", Run(folder.UpdaterPath, "ping").FromJson<string>());
            }
        }

        [Fact]
        public void RestartServiceSendsItsErrorToStandardErrorAndTheResponseQueue()
        {
            using (var folder = new ServiceFolder(new Settings { RabbitMqConfig = Broker() }, "http://127.0.0.1:1337"))
            using (var connection = new ConnectionFactory { Uri = BrokerUri() }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                var queue = channel.QueueDeclare("", durable: false, exclusive: true, autoDelete: true).QueueName;
                var request = new RestartService { ServiceName = SERVICE_NAME, RabbitMqConfig = Broker(), ResponseQueueName = queue };

                // Mono has no service control manager: ServiceController throws. CallConsoleApp raises standard error.
                var error = Assert.Throws<Exception>(() =>
                    ProcessHelper.CallConsoleApp<RestartService, RestartServiceResponse>(folder.UpdaterPath, request)).Message.FromJson<string>();

                var response = Next<RestartServiceResponse>(channel, queue);
                Assert.True(response.IsLastMessage);
                Assert.Equal($"Could not restart service '{SERVICE_NAME}': {error}", response.Message);
            }
        }

        [Fact]
        public void UpdateStopsAtTheFrameworkCheckBeforeItTouchesAnything()
        {
            var database = TestDatabases.CreatePrivoriaSchema("updater_update");
            using (var folder = new ServiceFolder(new Settings { TargetSystemOptions = database, RabbitMqConfig = Broker() }, "http://127.0.0.1:1337"))
            using (var connection = new ConnectionFactory { Uri = BrokerUri() }.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                // ReplyToQueue is no [DataMember] of the [DataContract] UpdateService, so the JSON does not carry it:
                // the updater sends each message to its type's in-queue.
                channel.ExchangeDeclare(EXCHANGE, ExchangeType.Direct, durable: true);
                var queue = channel.QueueDeclare("", durable: false, exclusive: true, autoDelete: true).QueueName;
                channel.QueueBind(queue, EXCHANGE, "mq:UpdateServiceResponse.inq");
                channel.QueueBind(queue, EXCHANGE, "mq:RestartServiceResponse.inq");
                File.WriteAllText(Path.Combine(folder.Dir, "Readme.txt"), "3.8.3");
                var package = Directory.CreateDirectory(Path.Combine(folder.Dir, "Temp", "updatePackage")).FullName;
                File.WriteAllText(Path.Combine(package, "Readme.txt"), "3.9.0");
                var config = File.ReadAllText(folder.ConfigPath);
                var request = new UpdateInfo
                {
                    ServiceName = SERVICE_NAME,
                    RabbitMqConfig = Broker(),
                    PackageDir = package,
                    UpdateRequest = new UpdateService { NewWsVersion = "3.9.0", UpdateType = UpdateType.Both, ReceiveProgress = true, ReplyToQueue = queue },
                    FilesInfo = new UpdateFilesInfo { CopyFiles = new List<string> { "Readme.txt" } },
                };

                // The registry key of .NET 4.7.2 is missing on Mono.
                var error = Assert.Throws<Exception>(() =>
                    ProcessHelper.CallConsoleApp<UpdateInfo, UpdateServiceResponse>(folder.UpdaterPath, request)).Message.FromJson<string>();
                Assert.StartsWith(".Net Framework 4.7.2 either not installed or could not be detected. (Reason: Could determine version", error);

                // No progress message before the final one.
                var response = Next<RestartServiceResponse>(channel, queue);
                Assert.True(response.IsLastMessage);
                Assert.Equal($"Could not perform update '{SERVICE_NAME}': {error}", response.Message);

                // No backup, no config upgrade, no file copied, no migration.
                Assert.False(Directory.Exists(Path.Combine(folder.Dir, "BACKUP")));
                Assert.Equal(config, File.ReadAllText(folder.ConfigPath));
                Assert.Equal("3.8.3", File.ReadAllText(Path.Combine(folder.Dir, "Readme.txt")));
                Assert.Equal(0L, Convert.ToInt64(TestDatabases.Scalar(database,
                    "select count(*) from information_schema.tables where table_schema = database() and lower(table_name) = 'versioninfo'")));
            }
        }

        [Fact]
        public void AnUnknownRequestTypeIsAnErrorOnStandardError()
        {
            using (var folder = new ServiceFolder(new Settings(), "http://127.0.0.1:1337"))
            {
                var error = Assert.Throws<Exception>(() =>
                    ProcessHelper.CallConsoleApp<GetStatus, GetStatusResponse>(folder.UpdaterPath, new GetStatus())).Message;
                // The assembly-qualified name is split at its spaces: args[0] ends at the first comma.
                Assert.Equal($"Could not process request of (unknown) type: {typeof(GetStatus).FullName},", error.FromJson<string>());
            }
        }
    }
}

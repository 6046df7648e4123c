using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Backend.Tests.Templates;
using cyvivan.Connect;
using cyvivan.Connect.MQ;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Funq;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.VirtualPath;
using Xunit;

namespace Backend.Tests.Service
{
    /// <summary>
    /// The service as its host joins it, behind the licence check: an app host over HttpListener that
    /// calls the composition root like cyvivanConnectSelfHostedAppHost does, with the settings in the
    /// settings editor's format in a config file of its own.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class ServiceHostTests
    {
        /// <summary>
        /// Alone: an app host is the process's HostContext.AppHost, and the LISSY database dbo is shared.
        /// </summary>
        public const string Collection = "Service host";

        internal class TestServiceHost : AppHostHttpListenerBase
        {
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();
            private readonly string _configPath;
            private readonly bool _enableMq;
            private ICyvivanConnectMessageService _messageService;

            public TestServiceHost(string configPath, bool enableMq) : base("cyvivan.Connect", typeof(MaintenanceService).Assembly)
            {
                _configPath = configPath;
                _enableMq = enableMq;
            }

            public override void Configure(Container container)
            {
                container.Register<ISettingsRepository>(new AppConfigSettingsRepository(_configPath));
                _messageService = this.ConfigureCyvivanConnectContainer(_cts.Token, container, _enableMq,
                    appHost => new ResourceVirtualPathProvider(appHost, typeof(cyvivanConnectAppHostExtensions)), false);
            }

            public override ServiceStackHost Start(string urlBase)
            {
                var host = base.Start(urlBase);
                _messageService.Start(_cts.Token);
                return host;
            }

            public override void Stop()
            {
                _cts.Cancel();
                _messageService?.Stop();
                this.OnStop();
                base.Stop();
            }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A config file holding the settings as the settings editor writes them.</summary>
        internal static string WriteConfig(Settings settings)
        {
            var path = Path.Combine(Path.GetTempPath(), "cyvivan.Connect-" + Guid.NewGuid().ToString("N") + ".exe.config");
            new XDocument(new XElement("configuration", new XElement("appSettings"))).Save(path);
            new AppConfigSettingsRepository(path).Save(settings);
            return path;
        }

        internal static Settings CreateSettings(TargetSystemConfig database, int smtpPort = 25) => new Settings
        {
            TargetSystemOptions = database,
            SmtpConfig = new SmtpConfig { Server = "127.0.0.1", Port = smtpPort, Timeout = 10000 },
            NotificationOptions = new NotificationOptions { ShouldArchiveMails = false },
            GlobalOptions = new GlobalOptions { DefaultCulture = "de-DE" },
        };

        [Theory]
        [InlineData(TargetSystemEnum.LISSY)]
        [InlineData(TargetSystemEnum.Privoria)]
        public async Task AnswersPingAndStatusOverHttpAndSendsTheQueuedMail(TargetSystemEnum targetSystem)
        {
            var database = targetSystem == TargetSystemEnum.LISSY ? TestDatabases.CreateLissy() : TestDatabases.CreatePrivoria("service_host");
            // The sender is the institution's address, which the plug-in loads at the start.
            using (var db = TestDatabases.Open(database))
                db.ExecuteSql(targetSystem == TargetSystemEnum.LISSY
                    ? "insert into INSTITUT_DATA (INST_ID, INST_STD, INST_EMAIL) values (1, 'J', 'info@musterfirma.example')"
                    : "update GRUNDSYS set VHSINET = 'info@musterfirma.example'");
            var smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            var configPath = WriteConfig(CreateSettings(database, ((IPEndPoint)smtp.LocalEndpoint).Port));
            var url = $"http://127.0.0.1:{FreePort()}/";
            using (var host = new TestServiceHost(configPath, enableMq: false))
            {
                try
                {
                    host.Init();
                    // Queued before the start, so the SQL job worker's first poll finds it.
                    host.Resolve<IAsyncEmailSender>().SendAsync(new SendEmail
                    {
                        TemplateName = "general.tmpl",
                        Culture = "de-DE",
                        DataContextType = typeof(GeneralMailContext),
                        DataContext = new GeneralMailContext { MailTo = "anna@example.org", Subject = "Kursbeginn", Body = "Ihr Kurs beginnt morgen." },
                    });
                    var sink = SmtpMailSenderTests.RunSmtpSink(smtp);
                    host.Start(url);

                    using (var client = new WebClient())
                    {
                        var pong = client.DownloadString(url + "json/reply/Ping").FromJson<PingResponse>();
                        Assert.Equal("Pong", pong.Message);
                        var status = client.DownloadString(url + "json/reply/GetStatus").FromJson<GetStatusResponse>().Status;
                        Assert.True(status.DatabaseConnected);
                        Assert.Equal(targetSystem, status.TargetSystemType);
                    }

                    Assert.Same(sink, await Task.WhenAny(sink, Task.Delay(20000)));
                    var session = await sink;
                    Assert.Contains("MAIL FROM:<info@musterfirma.example>", session);
                    Assert.Contains("RCPT TO:<anna@example.org>", session);
                    Assert.Contains("Subject: Kursbeginn", session);
                    // The job is acknowledged once the sender has returned.
                    using (var db = TestDatabases.Open(database))
                    {
                        for (var i = 0; i < 50 && !db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(SendEmail)).Acked; i++)
                            Thread.Sleep(100);
                        Assert.True(db.Single<SqlMessageQueueItem>(x => x.ContentType == typeof(SendEmail)).Acked);
                        Assert.True(db.Single<SendEmail>(x => x.TemplateName == "general.tmpl").Success);
                    }
                }
                finally
                {
                    host.Stop();
                    smtp.Stop();
                    File.Delete(configPath);
                }
            }
        }

        [Fact]
        public async Task AnswersAPingRequestFromTheMessageBroker()
        {
            var broker = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")
                                 ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh"));
            var credentials = broker.UserInfo.Split(':');
            var settings = CreateSettings(TestDatabases.CreatePrivoria("service_mq"));
            settings.RabbitMqConfig = new RabbitMqConfig { Host = broker.Host, Port = broker.Port, Username = credentials[0], Password = credentials[1] };
            var configPath = WriteConfig(settings);
            using (var host = new TestServiceHost(configPath, enableMq: true))
            {
                try
                {
                    host.Init();
                    host.Start($"http://127.0.0.1:{FreePort()}/");
                    var factory = new ConnectionFactory { Uri = broker };
                    WaitForConsumer(factory, typeof(Ping).FirstAttribute<MqRequestAttribute>().Queue + ".req");

                    using (var channels = new MqChannelFactory(factory, CancellationToken.None))
                    using (var client = new JsonMqClient(channels, "mx.servicestack"))
                    {
                        var pong = await client.RpcCall(new Ping());
                        Assert.Equal("Pong", pong.Message);
                    }
                }
                finally
                {
                    host.Stop();
                    File.Delete(configPath);
                }
            }
        }

        /// <summary>Waits up to 10 s until the service consumes the queue.</summary>
        private static void WaitForConsumer(ConnectionFactory factory, string queue)
        {
            using (var connection = factory.CreateConnection())
            {
                for (var i = 0; i < 100; i++, Thread.Sleep(100))
                {
                    using (var channel = connection.CreateModel())
                    {
                        try
                        {
                            if (channel.QueueDeclarePassive(queue).ConsumerCount > 0)
                                return;
                        }
                        catch (OperationInterruptedException)
                        {
                            // Not declared yet.
                        }
                    }
                }
            }
            throw new TimeoutException("nobody consumes " + queue);
        }
    }

    [CollectionDefinition(ServiceHostTests.Collection, DisableParallelization = true)]
    public class ServiceHostCollection
    {
    }
}

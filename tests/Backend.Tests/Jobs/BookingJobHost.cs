using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using cyvivan.Connect.MQ;
using RabbitMQ.Client;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Data;
using ServiceStack.OrmLite;
using ServiceStack.Text;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// A running service (ServiceHostTests.TestServiceHost over the composition root) on a fresh course database of one
    /// plug-in, whose state holds vendor 7; requests go over HTTP to /json/reply/{Dto} with a session token.
    /// </summary>
    public class BookingJobHost : IDisposable
    {
        public const string Vendor = "7";
        /// <summary>The address the log mails of every notification go to.</summary>
        public const string LogRecipient = "log@musterfirma.example";
        private readonly string _configPath;
        private readonly ServiceHostTests.TestServiceHost _host;
        private readonly Uri _broker;

        public BookingJobHost(TargetSystemConfig database, bool enableMq = false, Action<Settings> configure = null)
        {
            JwtHelper.Secret = "booking-jobs";
            // The sender is the institution's address, which the plug-in loads at the start.
            using (var db = TestDatabases.Open(database))
                db.ExecuteSql(database.TargetType == TargetSystemEnum.LISSY
                    ? "insert into INSTITUT_DATA (INST_ID, INST_STD, INST_EMAIL) select 1, 'J', 'info@musterfirma.example' from dual where not exists (select 1 from INSTITUT_DATA)"
                    : "update GRUNDSYS set VHSINET = 'info@musterfirma.example'");
            var settings = ServiceHostTests.CreateSettings(database, Smtp.Port);
            settings.NotificationOptions.ShouldSendConfirmationMail = true;
            settings.NotificationOptions.MailNotificationRecipients = new List<MailNotificationRecipient> { new MailNotificationRecipient { Email = LogRecipient, MatchPattern = "." } };
            // Uploaded documents go to a folder of their own.
            settings.LecturerAccountOptions = new LecturerAccountOptions { DocumentsBasePath = DocumentsDir };
            if (enableMq)
            {
                _broker = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ") ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh"));
                var credentials = _broker.UserInfo.Split(':');
                settings.RabbitMqConfig = new RabbitMqConfig { Host = _broker.Host, Port = _broker.Port, Username = credentials[0], Password = credentials[1] };
            }
            configure?.Invoke(settings);
            _configPath = ServiceHostTests.WriteConfig(settings);
            _host = new ServiceHostTests.TestServiceHost(_configPath, enableMq);
            _host.Init();
            // The vendor id as a config export left it in the saved state, which the start reads.
            using (var db = Open())
                db.Insert(new ItemStates { ExportTarget = 0, Key = "VendorId", Value = Vendor, Timestamp = DateTime.Now });
            Url = $"http://127.0.0.1:{ServiceHostTests.FreePort()}/";
            _host.Start(Url);
        }

        /// <summary>The mails the service sent.</summary>
        public SmtpSink Smtp { get; } = new SmtpSink();

        public string DocumentsDir { get; } = Path.Combine(Path.GetTempPath(), "cyvivan-documents-" + Guid.NewGuid().ToString("N"));
        public string Url { get; }

        /// <summary>A connection through the service's own connection factory.</summary>
        public IDbConnection Open() => _host.Resolve<IDbConnectionFactory>().OpenDbConnection();

        public static GlobalId Person(object localId) => new GlobalId(Vendor, GlobalId.PersonType, localId.ToString());

        public static GlobalId Course(object localId) => new GlobalId(Vendor, GlobalId.CourseType, localId.ToString());

        /// <summary>A session token of the web platform for the user with the roles.</summary>
        public static SessionData Session(GlobalId user, params UserAccountRole[] roles) => new SessionData
        {
            SessionId = JwtHelper.CreateUserSession(user, Vendor, DateTime.Now.AddHours(1), new SessionData { UserName = "web" },
                roles.Length == 0 ? new[] { UserAccountRole.User } : roles)
        };

        /// <summary>Publishes a one-way request to the broker as the web platform does, once the service consumes its queue.</summary>
        public void Publish<T>(T request)
        {
            var factory = new ConnectionFactory { Uri = _broker };
            ServiceHostTests.WaitForConsumer(factory, typeof(T).FirstAttribute<MqRequestAttribute>().Queue + ".req");
            using (var channels = new MqChannelFactory(factory, CancellationToken.None))
            using (var client = new JsonMqClient(channels, "mx.servicestack"))
                client.Publish(request, null);
        }

        /// <summary>
        /// Plays the web platform's API until disposed: answers each request that the service sends to exchange
        /// mx.servicestack with the routing key, on the request's reply queue.
        /// </summary>
        public IDisposable AnswerApi<TRequest>(string routingKey, Func<TRequest, object> answer)
        {
            var connection = new ConnectionFactory { Uri = _broker }.CreateConnection();
            var channel = connection.CreateModel();
            var queue = channel.QueueDeclare().QueueName;
            channel.QueueBind(queue, "mx.servicestack", routingKey);
            var consumer = new RabbitMQ.Client.Events.EventingBasicConsumer(channel);
            consumer.Received += (sender, e) =>
            {
                var request = JsonSerializer.DeserializeFromString<TRequest>(Encoding.UTF8.GetString(e.Body.ToArray()));
                var reply = channel.CreateBasicProperties();
                reply.Headers = new System.Collections.Generic.Dictionary<string, object> { ["__TypeId__"] = typeof(TRequest).Name };
                channel.BasicPublish("", e.BasicProperties.ReplyTo, reply, Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(answer(request))));
            };
            channel.BasicConsume(queue, true, consumer);
            return new Disposer(() => { channel.Dispose(); connection.Dispose(); });
        }

        private sealed class Disposer : IDisposable
        {
            private readonly Action _dispose;
            public Disposer(Action dispose) { _dispose = dispose; }
            public void Dispose() => _dispose();
        }

        /// <summary>POSTs the request to /json/reply/{Dto}; the status code and the response (the error response on failure).</summary>
        public (int Status, T Response) Send<T>(IReturn<T> request)
        {
            var http = (HttpWebRequest)WebRequest.Create(Url + "json/reply/" + request.GetType().Name);
            http.Method = "POST";
            http.ContentType = "application/json";
            http.Timeout = 60000;
            var body = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(request, request.GetType()));
            using (var stream = http.GetRequestStream())
                stream.Write(body, 0, body.Length);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)http.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                response = error;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                LastBody = text;
                return ((int)response.StatusCode, string.IsNullOrEmpty(text) ? default(T) : text.FromJson<T>());
            }
        }

        /// <summary>The body of the last answer.</summary>
        public string LastBody { get; private set; }

        /// <summary>Sends the request and expects success (200, or 204 for an empty answer).</summary>
        public T Call<T>(IReturn<T> request)
        {
            var (status, response) = Send(request);
            if (status != 200 && status != 204)
                throw new Xunit.Sdk.XunitException($"{request.GetType().Name}: {status} {LastBody}");
            return response;
        }

        public void Dispose()
        {
            _host.Stop();
            _host.Dispose();
            Smtp.Dispose();
            File.Delete(_configPath);
            if (Directory.Exists(DocumentsDir))
                Directory.Delete(DocumentsDir, true);
        }
    }

    /// <summary>An SMTP server on 127.0.0.1 that keeps every mail it receives.</summary>
    public sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<MimeMessage> _mails = new List<MimeMessage>();

        public SmtpSink()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await _listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Receive(client));
                }
            });
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Receive(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 sink ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                    if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    if (command != "DATA")
                    {
                        writer.WriteLine("250 ok");
                        continue;
                    }
                    writer.WriteLine("354 go ahead");
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                    var mail = MimeMessage.Load(new MemoryStream(Encoding.ASCII.GetBytes(data.ToString())));
                    lock (_mails)
                        _mails.Add(mail);
                    writer.WriteLine("250 queued");
                }
            }
        }

        /// <summary>
        /// Waits for the mail to the recipient whose subject (and body) hold the texts; the SQL job worker sends queued
        /// mails every 30 s.
        /// </summary>
        public MimeMessage Mail(string recipient, string subject, string body = "")
        {
            for (var i = 0; i < 450; i++, Thread.Sleep(100))
            {
                lock (_mails)
                {
                    var mail = _mails.FirstOrDefault(m => m.To.Mailboxes.Any(x => x.Address == recipient) && m.Subject.Contains(subject) && m.TextBody.Contains(body));
                    if (mail != null)
                        return mail;
                }
            }
            lock (_mails)
                throw new Xunit.Sdk.XunitException($"No mail '{subject}' to {recipient}; received: " + string.Join("; ", _mails.Select(m => $"{m.To} {m.Subject}")));
        }

        public void Dispose() => _listener.Stop();
    }

    public sealed class PrivoriaJobHost : BookingJobHost
    {
        public PrivoriaJobHost() : base(TestDatabases.CreatePrivoria("jobs_booking"), enableMq: true) { }
    }

    public sealed class LissyJobHost : BookingJobHost
    {
        // LISSY's person mapping takes no PromotionalUseStrategy.Ignore (the settings' default); job 24 converts credit with the voucher course 2490.
        public LissyJobHost() : base(TestDatabases.CreateLissy(), configure: s => s.UserAccountOptions = new UserAccountOptions { PromotionalUseStrategy = PromotionalUseStrategy.None, BalanceConversionCouponCourseId = "2490" }) { }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Backend.Tests.Lissy;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using RabbitMQ.Client;
using ServiceStack;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>
    /// The course jobs (jobs.md 15-19, 41-46) as their users call them: requests to the running service host over HTTP,
    /// against a stand-in course database; where a job exports, the test plays the web platform on the private broker.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class CoursesTests
    {
        /// <summary>Runs the service host on the database with the settings; MQ exports go to the private broker.</summary>
        private static void WithService(TargetSystemConfig database, Action<string> run, Action<Settings> configure = null)
        {
            var settings = ServiceHostTests.CreateSettings(database);
            var broker = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")
                                 ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh"));
            var credentials = broker.UserInfo.Split(':');
            settings.RabbitMqConfig = new RabbitMqConfig { Host = broker.Host, Port = broker.Port, Username = credentials[0], Password = credentials[1] };
            configure?.Invoke(settings);
            var configPath = ServiceHostTests.WriteConfig(settings);
            var url = $"http://127.0.0.1:{ServiceHostTests.FreePort()}/";
            using (var host = new ServiceHostTests.TestServiceHost(configPath, enableMq: false))
            {
                try
                {
                    host.Init();
                    host.Start(url);
                    run(url);
                }
                finally
                {
                    host.Stop();
                    File.Delete(configPath);
                }
            }
        }

        private static T Post<T>(string url, object request, string token = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                if (token != null)
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                try
                {
                    return client.UploadString(url + "json/reply/" + request.GetType().Name, request.ToJson()).FromJson<T>();
                }
                catch (WebException e) when (e.Response != null)
                {
                    using (var reader = new StreamReader(e.Response.GetResponseStream()))
                        throw new InvalidOperationException(reader.ReadToEnd(), e);
                }
            }
        }

        /// <summary>
        /// The web platform's side of an export: the export's summary from its queue, the packages from the data queue
        /// it names, and the import answer on its communication queue.
        /// </summary>
        private sealed class Platform : IDisposable
        {
            private readonly IConnection _connection;
            private readonly IModel _channel;
            private readonly string _queue;

            public Platform(string queue)
            {
                _queue = queue;
                _connection = new ConnectionFactory { Uri = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")) }.CreateConnection();
                _channel = _connection.CreateModel();
                _channel.QueueDeclare(queue, durable: false, exclusive: false, autoDelete: false);
                _channel.QueuePurge(queue);
            }

            /// <summary>Waits for the summary, takes the packages and answers; null when no summary came within the time.</summary>
            public (T Summary, List<T> Packages) Import<T>(object answer, int timeoutMs = 30000) where T : ExportResponseBase
            {
                var summary = Get<T>(_queue, timeoutMs);
                if (summary == null)
                    return (null, null);
                var packages = new List<T>();
                for (T package; (package = Get<T>(summary.DataQueueName, 0)) != null;)
                    packages.Add(package);
                var properties = _channel.CreateBasicProperties();
                _channel.BasicPublish("", summary.CommQueueName, properties, Encoding.UTF8.GetBytes(answer.ToJson()));
                return (summary, packages);
            }

            private T Get<T>(string queue, int timeoutMs)
            {
                for (var waited = 0; ; waited += 100)
                {
                    var result = _channel.BasicGet(queue, autoAck: true);
                    if (result != null)
                    {
                        var body = result.Body.ToArray();
                        if (result.BasicProperties.Headers?.ContainsKey("__Gzip__") == true)
                            using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                            using (var plain = new MemoryStream())
                            {
                                gzip.CopyTo(plain);
                                body = plain.ToArray();
                            }
                        return Encoding.UTF8.GetString(body).FromJson<T>();
                    }
                    if (waited >= timeoutMs)
                        return default;
                    Thread.Sleep(100);
                }
            }

            public void Dispose()
            {
                _channel.Dispose();
                _connection.Dispose();
            }
        }

        /// <summary>Job 15: full, diff and status export of the LISSY courses to the platform.</summary>
        [Fact]
        public void ExportsTheCoursesFullThenTheChangedOnesToThePlatform()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                InsertCourse(lissy, 600);
                WithService(lissy.Config, url =>
                {
                    using (var platform = new Platform("mq:ExportResponseV2.inq"))
                    {
                        List<string> Export(ExportRequestBase<CourseExportResponse> request, ExportType type)
                        {
                            var call = Task.Run(() => Post<CourseExportResponse>(url, request));
                            var (summary, packages) = platform.Import<CourseExportResponse>(new CourseImportApiResponse { Success = true, Message = "importiert" });
                            Assert.Equal("importiert", call.Result.ApiResponse.Message);
                            Assert.Equal(type, summary.Type);
                            Assert.Equal(summary.ExportSize, packages.Count);
                            return packages.SelectMany(p => p.CourseDetails ?? new List<CourseDetails>()).Select(c => c.CourseId + ":" + c.DbChangeAction).OrderBy(x => x).ToList();
                        }

                        var full = new FullExport { ToMqServer = true, MqPackageSize = 1, ExportCategories = true, ExportCourses = true, ExportLecturers = true, ExportVenues = true };
                        Assert.Equal(new[] { "500:none", "600:none" }, Export(full, ExportType.Full));
                        Assert.Equal(new[] { "500", "600" }, lissy.Db.Connection.Column<string>("select SID from ITEM_WEB_CHANGES where TABLENAME = 'CourseDetails' order by SID"));

                        // 600 changed after the export (a trigger stamps KURS.ModifiedDate to the second), 700 is new, 500 is as exported.
                        Thread.Sleep(1100);
                        lissy.Exec("update KURS set TITEL1 = 'Italienisch A2' where KURS_ID = 600");
                        InsertCourse(lissy, 700);
                        Assert.Equal(new[] { "600:update", "700:insert" }, Export(new DiffExport { ToMqServer = true, ExportCourses = true }, ExportType.Diff));

                        // The full export recorded no course hashes, so the status export sends 500, the only one without.
                        Assert.Equal(new[] { "500:update" }, Export(new DiffStatusExport { ToMqServer = true }, ExportType.Diff));
                    }
                });
            }
        }

        private static void InsertCourse(LissyDatabase lissy, int id)
        {
            lissy.Exec("insert into KURS (KURS_ID, KNR, PERIODE, TITEL1, STATUS) values (@id, @knr, '2030H', 'Italienisch A1', 'geplant')", new { id, knr = "241-" + id });
            lissy.Exec("insert into WEB (web_id, sid, freigabe, anmeldung) values (@id, @id, 'J', 'J')", new { id });
        }

        /// <summary>Job 17: course details by id, and by semester and number.</summary>
        [Fact]
        public void LooksUpACourseByIdAndByNumber()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                WithService(lissy.Config, url =>
                {
                    var byId = Post<GetCourseDetailsResponse>(url, new GetCourseDetails { CourseId = new GlobalId("7", GlobalId.CourseType, "500") });
                    Assert.Equal("Spanisch für Anfänger", Assert.Single(byId.CourseList).Title);
                    var byNumber = Post<GetCourseDetailsResponse>(url, new GetCourseDetails { Semester = "2030H", CourseNumber = "241-100" });
                    Assert.Equal("500", Assert.Single(byNumber.CourseList).CourseId);
                });
            }
        }
    }
}

/*
 * Runs each course job against a course database that the test opens, seeds and disposes.
 * WithService starts the service host on a free local port, and Post sends JSON requests to it
 * over HTTP. Exports go to the RabbitMQ broker named by CYVIVAN_TEST_MQ. The nested Platform class
 * takes an export's summary and data packages from that broker and publishes the import answer the
 * service waits for, so each export request runs on a separate task while the test answers it.
 * Assertions read the database directly, the service's replies, or report PDFs turned into text by
 * PdfText. Tests that need tokens set the static JwtHelper.Secret before creating them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Backend.Tests.Lissy;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceInterface.Promotions.Models;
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
            // Settings are derived from the test database and then pointed at the broker from
            // CYVIVAN_TEST_MQ. A missing variable fails at once with a hint.
            var settings = ServiceHostTests.CreateSettings(database);
            var broker = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")
                                 ?? throw new InvalidOperationException("CYVIVAN_TEST_MQ is not set; run scripts/test.sh"));
            // The broker URI's user info, "user:password", is split into the two credentials, so
            // the URI must carry both.
            var credentials = broker.UserInfo.Split(':');
            settings.RabbitMqConfig = new RabbitMqConfig { Host = broker.Host, Port = broker.Port, Username = credentials[0], Password = credentials[1] };
            // Test-specific changes run last, after the broker settings, so they can override any
            // of them.
            configure?.Invoke(settings);
            var configPath = ServiceHostTests.WriteConfig(settings);
            // A port reported free by the helper, on the loopback address.
            var url = $"http://127.0.0.1:{ServiceHostTests.FreePort()}/";
            // The host is built from the config file written above, which the finally block
            // deletes whether run passes or fails.
            using (var host = new ServiceHostTests.TestServiceHost(configPath, enableMq: false))
            {
                try
                {
                    // Init runs before Start, and run only executes once the host listens on url.
                    host.Init();
                    host.Start(url);
                    run(url);
                }
                finally
                {
                    // Stop runs even when run throws, so a failed assertion does not leave the
                    // host listening.
                    host.Stop();
                    File.Delete(configPath);
                }
            }
        }

        /// <summary>
        /// Posts to ServiceStack's predefined route json/reply/{request type name} and parses the
        /// JSON reply as T.
        /// </summary>
        private static T Post<T>(string url, object request, string token = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // The token travels as a Bearer header. Without a token the request is sent
                // without authorization.
                if (token != null)
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
                try
                {
                    // The request is serialised as JSON, and the reply body is read as UTF-8.
                    return client.UploadString(url + "json/reply/" + request.GetType().Name, request.ToJson()).FromJson<T>();
                }
                catch (WebException e) when (e.Response != null)
                {
                    // An HTTP error that has a body becomes an InvalidOperationException carrying
                    // that body, which tests match with Assert.Throws and Contains.
                    using (var reader = new StreamReader(e.Response.GetResponseStream()))
                        throw new InvalidOperationException(reader.ReadToEnd(), e);
                }
            }
        }

        /// <summary>
        /// The web platform's side of an export: the export's summary from its queue, the packages from the data queue
        /// it names, and the import answer on its communication queue.
        /// </summary>
        internal sealed class Platform : IDisposable
        {
            /// <summary>
            /// One connection and one channel per Platform, used for every queue it reads and
            /// writes.
            /// </summary>
            private readonly IConnection _connection;
            private readonly IModel _channel;
            private readonly string _queue;

            public Platform(string queue)
            {
                _queue = queue;
                _connection = new ConnectionFactory { Uri = new Uri(Environment.GetEnvironmentVariable("CYVIVAN_TEST_MQ")) }.CreateConnection();
                _channel = _connection.CreateModel();
                // Declares the platform queue in case it does not exist yet, and purges it so that
                // leftovers from earlier runs are not read as this export's summary.
                _channel.QueueDeclare(queue, durable: false, exclusive: false, autoDelete: false);
                _channel.QueuePurge(queue);
            }

            /// <summary>Waits for the summary, takes the packages and answers; null when no summary came within the time.</summary>
            public (T Summary, List<T> Packages) Import<T>(object answer, int timeoutMs = 30000) where T : ExportResponseBase
                => Import<T>(_ => answer, timeoutMs);

            /// <summary>
            /// The answer is built from the received packages, so the image test can reply with one
            /// URL per exported image.
            /// </summary>
            public (T Summary, List<T> Packages) Import<T>(Func<List<T>, object> answer, int timeoutMs = 30000) where T : ExportResponseBase
            {
                // Waits up to the timeout for the summary. Without one, both parts of the result
                // are null.
                var summary = Take<T>(_queue, timeoutMs);
                if (summary == null)
                    return (null, null);
                var packages = new List<T>();
                // Drains the data queue the summary names without waiting, so only packages
                // already queued when the summary is read are taken.
                for (T package; (package = Take<T>(summary.DataQueueName, 0)) != null;)
                    packages.Add(package);
                var properties = _channel.CreateBasicProperties();
                // Publishing to the default exchange with the comm queue name as routing key
                // delivers the answer straight to that queue.
                _channel.BasicPublish("", summary.CommQueueName, properties, Encoding.UTF8.GetBytes(answer(packages).ToJson()));
                return (summary, packages);
            }

            /// <summary>The next message of the platform's queue; null when none came within the time.</summary>
            public T Take<T>(int timeoutMs = 30000) => Take<T>(_queue, timeoutMs);

            /// <summary>
            /// Polls every 100 ms with automatic acknowledgement. With timeoutMs 0 it tries once;
            /// with 30000 it tries up to 301 times, about 30 seconds.
            /// </summary>
            private T Take<T>(string queue, int timeoutMs)
            {
                for (var waited = 0; ; waited += 100)
                {
                    // BasicGet returns null when the queue is empty instead of blocking.
                    var result = _channel.BasicGet(queue, autoAck: true);
                    if (result != null)
                    {
                        var body = result.Body.ToArray();
                        // Bodies flagged with the __Gzip__ header are decompressed before parsing.
                        if (result.BasicProperties.Headers?.ContainsKey("__Gzip__") == true)
                            using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                            using (var plain = new MemoryStream())
                            {
                                gzip.CopyTo(plain);
                                body = plain.ToArray();
                            }
                        // Exported lists name their subtypes (CourseVenue in Venues): read as the base types.
                        return Regex.Replace(Encoding.UTF8.GetString(body), @"""__type"":""[^""]*"",?", "").FromJson<T>();
                    }
                    // The time budget is checked only after an empty read, so a message that is
                    // already waiting is always returned.
                    if (waited >= timeoutMs)
                        return default;
                    // Sleeps between attempts so that polling does not spin.
                    Thread.Sleep(100);
                }
            }

            public void Dispose()
            {
                // The channel is disposed before the connection, the reverse of creation.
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
                // Seeds course 500 through CourseTests, plus course 600 with the local helper.
                CourseTests.InsertCourse(lissy);
                InsertCourse(lissy, 600);
                WithService(lissy.Config, url =>
                {
                    using (var platform = new Platform("mq:ExportResponseV2.inq"))
                    {
                        // Holds the last export's packages so that the checks after Export can
                        // inspect them too.
                        List<CourseExportResponse> packages = null;
                        List<string> Export(ExportRequestBase<CourseExportResponse> request, ExportType type)
                        {
                            // The request runs on a task because its reply carries the platform's
                            // answer message, so it can only complete after Import has answered.
                            var call = Task.Run(() => Post<CourseExportResponse>(url, request));
                            CourseExportResponse summary;
                            (summary, packages) = platform.Import<CourseExportResponse>(new CourseImportApiResponse { Success = true, Message = "importiert" });
                            Assert.Equal("importiert", call.Result.ApiResponse.Message);
                            Assert.Equal(type, summary.Type);
                            // ExportSize in the summary must equal the number of packages drained
                            // from the data queue.
                            Assert.Equal(summary.ExportSize, packages.Count);
                            // Reduces the packages to sorted 'id:change' strings, e.g.
                            // '600:update', so their order across packages does not matter.
                            return packages.SelectMany(p => p.CourseDetails ?? new List<CourseDetails>()).Select(c => c.CourseId + ":" + c.DbChangeAction).OrderBy(x => x).ToList();
                        }

                        // MqPackageSize 1 is the smallest package size, and courses, categories,
                        // lecturers and venues are all exported.
                        var full = new FullExport { ToMqServer = true, MqPackageSize = 1, ExportCategories = true, ExportCourses = true, ExportLecturers = true, ExportVenues = true };
                        // The full export sends both courses unchanged, marked none.
                        Assert.Equal(new[] { "500:none", "600:none" }, Export(full, ExportType.Full));
                        // The exported lecturer is visible with its visible course 500; the course's own lecturer entry stays as read.
                        Assert.True(Assert.Single(packages.SelectMany(p => p.Lecturers ?? new List<Lecturer>())).Visible);
                        Assert.False(Assert.Single(packages.SelectMany(p => p.CourseDetails ?? new List<CourseDetails>()).Single(c => c.CourseId == "500").Lecturers).Visible);
                        // The full export records both courses in ITEM_WEB_CHANGES, which the diff
                        // export compares against.
                        Assert.Equal(new[] { "500", "600" }, lissy.Db.Connection.Column<string>("select SID from ITEM_WEB_CHANGES where TABLENAME = 'CourseDetails' order by SID"));

                        // 600 changed after the export (a trigger stamps KURS.ModifiedDate to the second), 700 is new, 500 is as exported.
                        Thread.Sleep(1100);
                        // Changes 600 only after the sleep, so its stamped ModifiedDate falls in a
                        // later second than the full export.
                        lissy.Exec("update KURS set TITEL1 = 'Italienisch A2' where KURS_ID = 600");
                        InsertCourse(lissy, 700);
                        // 500 is left out of the diff because nothing about it changed.
                        Assert.Equal(new[] { "600:update", "700:insert" }, Export(new DiffExport { ToMqServer = true, ExportCourses = true }, ExportType.Diff));

                        // The full export recorded no course hashes, so the status export sends 500, the only one without.
                        Assert.Equal(new[] { "500:update" }, Export(new DiffStatusExport { ToMqServer = true }, ExportType.Diff));
                    }
                });
            }
        }

        private static void InsertCourse(LissyDatabase lissy, int id)
        {
            // The course number is '241-' plus the id. The WEB row with the same id sets freigabe
            // and anmeldung to 'J'; the lookup test sets freigabe to 'N' to hide a course.
            lissy.Exec("insert into KURS (KURS_ID, KNR, PERIODE, TITEL1, STATUS) values (@id, @knr, '2030H', 'Italienisch A1', 'geplant')", new { id, knr = "241-" + id });
            lissy.Exec("insert into WEB (web_id, sid, freigabe, anmeldung) values (@id, @id, 'J', 'J')", new { id });
        }

        /// <summary>Job 16: an uploaded lecturer image goes to the platform with the full image export, and after a change with the diff export.</summary>
        [Fact]
        public void UploadsALecturerImageAndExportsItToThePlatform()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                WithService(lissy.Config, url =>
                {
                    // The secret is a static value, shared by the host's token checks and the
                    // token creation in this process.
                    JwtHelper.Secret = "courses-secret";
                    // An admin session of vendor 7 that is valid for one hour.
                    var token = JwtHelper.CreateUserSession(new GlobalId("7", GlobalId.PersonType, "1"), "7", DateTime.Now.AddHours(1), new SessionData { UserName = "admin" }, UserAccountRole.Admin);
                    var image = new ImageContainer { OwnerType = OwnerType.Lecturer, DbChangeAction = DbChangeAction.insert, ImageData64 = RedPng, Title = "Jorge López" };
                    // An insert comes back as inserted with an image id, and the export is checked
                    // against that id.
                    var saved = Post<SaveImageResponse>(url, new SaveImage { OwnerId = new GlobalId("7", GlobalId.LecturerType, "500"), ImageContainer = image }, token).ImageContainer;
                    Assert.Equal(DbChangeAction.inserted, saved.DbChangeAction);

                    using (var platform = new Platform("images"))
                    {
                        ImageContainer Export(ImageExportRequestBase request)
                        {
                            var call = Task.Run(() => Post<ImageExportResponse>(url, request));
                            // Answers with one URL per exported image id. The service stores it in
                            // ITEM_WEB_CHANGES, as checked below.
                            var (_, packages) = platform.Import<ImageExportResponse>(images => new ImageImportApiResponse
                            {
                                Success = true,
                                Files = images.Select(i => new FileUploadDetails { Id = new GlobalId("7", GlobalId.ImageType, i.ImageContainer.ImageId), Url = "https://cdn.example/" + i.ImageContainer.ImageId }).ToList(),
                            });
                            // Each export here sends exactly one image.
                            Assert.Equal(1, call.Result.Stats.ImageCount);
                            return Assert.Single(packages).ImageContainer;
                        }

                        // The full image export carries the uploaded image with its owner and
                        // content type.
                        var exported = Export(new FullImageExport { ToMqServer = true });
                        Assert.Equal(saved.ImageId, exported.ImageId);
                        Assert.Equal(OwnerType.Lecturer, exported.OwnerType);
                        // The owner is lecturer 500, as given at upload.
                        Assert.Equal("500", exported.SID.LocalId);
                        Assert.Equal("image/png", exported.ContentType);
                        Assert.Equal("https://cdn.example/" + saved.ImageId, lissy.Scalar<string>("select URL from ITEM_WEB_CHANGES where TABLENAME = 'ImageContainer'"));

                        // Saving the same container again as an update, with other image data,
                        // marks it for the diff export.
                        saved.DbChangeAction = DbChangeAction.update;
                        saved.ImageData64 = BluePng;
                        Post<SaveImageResponse>(url, new SaveImage { OwnerId = saved.SID, ImageContainer = saved }, token);
                        // The diff export then carries the changed image as an update.
                        var changed = Export(new DiffImageExport { ToMqServer = true });
                        Assert.Equal(DbChangeAction.update, changed.DbChangeAction);
                    }
                });
            }
        }

        /// <summary>
        /// Two different base64 PNG payloads: the first is uploaded, the second replaces it.
        /// </summary>
        private const string RedPng = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGM4IScHRAwQCgAfJgQRoo8irwAAAABJRU5ErkJggg==";
        private const string BluePng = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGOQkzsBRAwQCgAZ1gQRShBSHAAAAABJRU5ErkJggg==";

        /// <summary>Job 17: course details by id and by number, a random visible course (over 20 calls each visible one), and the conditional lookup of a successor course.</summary>
        [Fact]
        public void LooksUpCourses()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                InsertCourse(lissy, 600);
                InsertCourse(lissy, 700);
                // Hides 600 from the web, so the random lookup may return only 500 and 700.
                lissy.Exec("update WEB set freigabe = 'N' where sid = 600");
                // 600 follows 500, where person 42 (address id; participant 420) is registered.
                lissy.Exec("update KURS set FOLGE_ID = 600 where KURS_ID = 500");
                // Address 42 maps to participant 420, which holds the registration for 500.
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME) values (42, 420, 'Lena', 'Berger')");
                lissy.Exec("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, STATUS) values (1, 500, 420, 'Angemeldet')");
                WithService(lissy.Config, url =>
                {
                    var byId = Post<GetCourseDetailsResponse>(url, new GetCourseDetails { CourseId = new GlobalId("7", GlobalId.CourseType, "500") });
                    Assert.Equal("Spanisch für Anfänger", Assert.Single(byId.CourseList).Title);
                    // The lookup by number uses semester 2030H and course number 241-100, which
                    // belong to course 500.
                    var byNumber = Post<GetCourseDetailsResponse>(url, new GetCourseDetails { Semester = "2030H", CourseNumber = "241-100" });
                    Assert.Equal("500", Assert.Single(byNumber.CourseList).CourseId);
                    // Makes twenty calls. The assertion needs both 500 and 700 among the results
                    // and nothing else.
                    var random = Enumerable.Range(0, 20).Select(_ => Post<GetRandomCourseDetailsResponse>(url, new GetRandomCourseDetails()).CourseDetails.CourseId);
                    Assert.Equal(new[] { "500", "700" }, random.Distinct().OrderBy(x => x));

                    // Builds a named query asking whether the person is registered for the
                    // predecessor of course 600.
                    ConditionalCourseLookup Successor(int personId) => new ConditionalCourseLookup
                    {
                        Name = "CheckRegistrationToPredecessor",
                        Parameters = new List<CourseQueryParam> { new CourseQueryParam { Name = "courseId", Value = "600" }, new CourseQueryParam { Name = "personId", Value = personId } },
                    };
                    // Person 42 is registered for 500, so successor 600 is returned under the
                    // title InsertCourse gave it.
                    Assert.Equal("Italienisch A1", Assert.Single(Post<ConditionalCourseLookupResponse>(url, Successor(42)).CourseDetails).Title);
                    // Person 43 has neither an address row nor a registration, so the lookup finds
                    // no data and the service answers with an error.
                    Assert.Contains("does not return any data", Assert.Throws<InvalidOperationException>(() => Post<ConditionalCourseLookupResponse>(url, Successor(43))).Message);
                });
            }
        }

        /// <summary>Job 18: the dates of a month with their venue, the venues with their number of courses; at most 31 days.</summary>
        [Fact]
        public void ListsTheCourseDatesAndVenuesOfAMonth()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                // Room 9 is made the main room (HAUPT 'J') of course 500.
                lissy.Exec("insert into VERRAUM (VERRAUM_ID, RAUM, RNR) values (9, 'Raum Lindenhof', '1.01')");
                lissy.Exec("insert into RAUM2KURS (RAUM2KURS_ID, KURS_ID, VERRAUM_ID, HAUPT) values (1, 500, 9, 'J')");
                WithService(lissy.Config, url =>
                {
                    // September 2030 spans 30 days, within the limit.
                    var september = new GetCourseDateDetails { From = new DateTime(2030, 9, 1), To = new DateTime(2030, 9, 30), IncludeVenueDetails = true };
                    var dates = Post<GetCourseDateDetailsResponse>(url, september);
                    // Two dates of course 500 fall in that month. Dates and venues come back as
                    // dictionaries keyed by field name.
                    Assert.Equal(new[] { "Spanisch für Anfänger", "Spanisch für Anfänger" }, dates.Dates.Select(d => d["Title"].ToString()));
                    Assert.Equal("Raum Lindenhof", Assert.Single(dates.Venues)["Name"].ToString());

                    var venues = Post<GetCourseVenuesResponse>(url, new GetCourseVenues { From = september.From, To = september.To });
                    var venue = Assert.Single(venues.Venues);
                    // One venue, used by one course in the range.
                    Assert.Equal(1, venue.Count);
                    Assert.Equal("1.01", venue.Venue["RoomNumber"].ToString());

                    // Extending the end to 15 October makes the range 45 days, over the 31-day
                    // limit, so the request fails.
                    september.To = new DateTime(2030, 10, 15);
                    Assert.Contains("nicht mehr als 31 Tage", Assert.Throws<InvalidOperationException>(() => Post<GetCourseDateDetailsResponse>(url, september)).Message);
                });
            }
        }

        /// <summary>Job 19: the platform geocodes the venues that a course export asks it to locate; the next export carries the location.</summary>
        [Fact]
        public void ImportsTheGeocodedVenuesOfACourseExport()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                // Company 20 with an address in Freiburg, linked to room 9, gives the venue a
                // street address to locate.
                lissy.Exec("insert into FIRMA_DATA (FIRMA_ID) values (20)");
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, FIRMA_ID, STRASSE, PLZ, ORT) values (20, 20, 'Lindenstraße 5', '79098', 'Freiburg')");
                lissy.Exec("insert into VERRAUM (VERRAUM_ID, RAUM, FIRMA_ID) values (9, 'Raum Lindenhof', 20)");
                lissy.Exec("insert into RAUM2KURS (RAUM2KURS_ID, KURS_ID, VERRAUM_ID, HAUPT) values (1, 500, 9, 'J')");
                WithService(lissy.Config, url =>
                {
                    using (var platform = new Platform("mq:ExportResponseV2.inq"))
                    using (var geocoder = new Platform("locate"))
                    {
                        // AddGeoData asks the export to request the venue's location on the locate
                        // queue.
                        var export = new FullExport { ToMqServer = true, ExportCourses = true, ExportVenues = true, AddGeoData = true };
                        var call = Task.Run(() => Post<CourseExportResponse>(url, export));
                        // The locate request is taken first, while the export call is still open.
                        // Only then is the export summary answered.
                        var locate = geocoder.Take<VenueDetailLocatingImport>();
                        platform.Import<CourseExportResponse>(new CourseImportApiResponse { Success = true });
                        call.Wait();
                        Assert.Contains("Freiburg", Assert.Single(locate.GeoRequests));

                        // Reuses the received request as the reply, filled in with success and one
                        // location result.
                        locate.ApiResponse = new ImportApiResponseBase { Success = true };
                        locate.GeoResponseJsons = new List<string>
                        {
                            new GeoMapQuestResponse
                            {
                                Results = new List<GeoMapQuestResponse.Result>
                                {
                                    new GeoMapQuestResponse.Result
                                    {
                                        Locations = new List<GeoMapQuestResponse.Result.ResponseLocation>
                                        {
                                            new GeoMapQuestResponse.Result.ResponseLocation { GeocodeQualityCode = "P1AAA", LatLng = new GeoMapQuestRequest.Coords(47.99f, 7.85f) },
                                        },
                                    },
                                },
                            }.ToJson(),
                        };
                        Post<VenueDetailLocatingImportResponse>(url, locate);
                        // The stored result for venue 9 must be marked successful with GeoScore
                        // 100 for the given quality code.
                        var details = lissy.Db.Connection.Single<ITEM_VENUEDETAILS>(x => x.VenueId == 9);
                        Assert.True(details.Success);
                        Assert.Equal(100, details.GeoScore);

                        // A second full export now carries the stored latitude, compared to two
                        // decimal places.
                        call = Task.Run(() => Post<CourseExportResponse>(url, export));
                        var (_, packages) = platform.Import<CourseExportResponse>(new CourseImportApiResponse { Success = true });
                        call.Wait();
                        var venue = Assert.Single(packages.SelectMany(p => p.Venues ?? new List<Venue>()));
                        Assert.Equal(47.99f, venue.GeoLocation.lat, 2);
                        // With the location stored, the second export requests no further
                        // locating, so the locate queue stays empty.
                        Assert.Null(geocoder.Take<VenueDetailLocatingImport>(0));
                    }
                });
            }
        }

        /// <summary>
        /// Job 41: released LISSY reports (their layouts in LLDir): the admin lists them and prints one for a course number,
        /// the lecturer prints the one released to lecturers for a course. List &amp; Label prints through the printer queue of
        /// the private CUPS server (CUPS_SERVER).
        /// </summary>
        [Fact]
        public void PrintsReportsOfTheCourses()
        {
            // A fresh temp folder for the report layouts, deleted in the finally block below.
            var llDir = Path.Combine(Path.GetTempPath(), "LL-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(llDir);
            // The layout file name is made of REP_DATEI and REP_FORTYP of both reports:
            // kursliste.lst.
            File.WriteAllText(Path.Combine(llDir, "kursliste.lst"), "Kursliste");
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                InsertCourse(lissy, 600);
                // Report 900 filters courses by number through @WHERE, and report 901 joins the
                // course's lecturers. Both are active and released for the web.
                lissy.Exec("insert into REP (REP_ID, REP_FLABEL, REP_DATEI, REP_FORTYP, REP_SELECT, REP_SELVAR, REP_WEBFREIGABE, REP_AKTIV, REP_NOTRANSLATOR) values " +
                           "(900, 'Kursliste', 'kursliste', 'lst', 'select KURS.KNR, KURS.TITEL1 from KURS @WHERE', @list, 'J', 'J', 'J'), " +
                           "(901, 'Kursblatt', 'kursliste', 'lst', 'select KURS.KNR, KURS.TITEL1 from KURS inner join DOZENT2KURS on DOZENT2KURS.KURS_ID = KURS.KURS_ID @WHERE', @sheet, 'J', 'J', 'J')",
                    // The filters of a report: their labels, fields and types, one line each.
                    new { list = "Kurs-Nr.\r\nKURS.KNR\r\nC", sheet = "KURS_ID\r\nKURS.KURS_ID\r\nN" });
                // The lecturers' group holds a right on the course sheet.
                lissy.Exec("insert into BGRP (BGRP_ID, BGRP_BEZ) values (3, 'dozenten')");
                // Right 5 of group 3 on report 901 lets the lecturer's list show only the course
                // sheet.
                lissy.Exec("insert into BGRP_REP_RECHT (BGRP_ID, REP_ID, RECHT_ID) values (3, 901, 5)");
                try
                {
                    WithService(lissy.Config, url =>
                    {
                        JwtHelper.Secret = "courses-secret";
                        // The admin is staffer 1 of vendor 7 and the lecturer is lecturer 500.
                        // Both sessions last one hour.
                        var admin = JwtHelper.CreateUserSession(new GlobalId("7", GlobalId.StafferType, "1"), "7", DateTime.Now.AddHours(1), new SessionData { UserName = "admin" }, UserAccountRole.Admin);
                        var lecturer = JwtHelper.CreateLecturerSession(new GlobalId("7", GlobalId.LecturerType, "500"), "7", DateTime.Now.AddHours(1), "lopez", "web");
                        // The admin sees both released reports.
                        var reports = Post<GetAvailableReportsResponse>(url, new GetAvailableReports(), admin).Reports;
                        Assert.Equal(new[] { "Kursblatt", "Kursliste" }, reports.Select(r => r.Name).OrderBy(x => x));

                        // a lecturer naming the admin role still gets only the lecturers' reports, and not the admin one by id
                        var lecturers = Post<GetAvailableReportsResponse>(url, new GetAvailableReports { Role = UserAccountRole.Admin }, lecturer).Reports;
                        Assert.Equal(new[] { "Kursblatt" }, lecturers.Select(r => r.Name));
                        // Report 900 requested by the lecturer fails, and the reply names
                        // ArgumentNullException.
                        Assert.Contains("ArgumentNullException", Assert.Throws<InvalidOperationException>(() => Post<GetReportResponse>(url, new GetReport { ReportId = "900", Role = UserAccountRole.Admin }, lecturer)).Message);

                        var report = reports.Single(r => r.Name == "Kursliste");
                        // The filter value 241-100 selects course 500 only, so the title of course
                        // 600 must not appear in the print.
                        report.Filters = new List<ReportFilter> { new ReportFilter { Name = "Kurs-Nr.", Value = "241-100" } };
                        var text = PdfText(Post<PrintReportResponse>(url, new PrintReport { Report = report }, admin).Data);
                        Assert.Contains("Spanisch A1", text);
                        Assert.DoesNotContain("Italienisch", text);

                        // The lecturer prints the sheet for course 500, whose course number
                        // 241-100 must appear in the PDF.
                        var sheet = Post<PrintReportResponse>(url, new PrintLecturerReport { ReportId = "901", CourseId = new GlobalId("7", GlobalId.CourseType, "500") }, lecturer);
                        Assert.Contains("241-100", PdfText(sheet.Data));
                    }, settings =>
                    {
                        // Layouts are looked up in the temp folder written above.
                        settings.NotificationOptions.LLDir = llDir;
                        // The reports' document archive (LISSY's OLE folder) must exist.
                        settings.NotificationOptions.LissyOleDirUnc = llDir;
                    });
                }
                finally
                {
                    // Removes the layouts even when the test fails.
                    Directory.Delete(llDir, true);
                }
            }
        }

        internal static string PdfText(string base64)
        {
            // Writes the decoded PDF to a temp file and runs pdftotext with '-' so that the text
            // goes to standard output. The file is deleted whatever happens.
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, Convert.FromBase64String(base64));
                using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", $"\"{file}\" -") { RedirectStandardOutput = true, UseShellExecute = false }))
                {
                    // Reads all output before waiting for exit, so a full pipe cannot stall the
                    // process.
                    var text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return text;
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>Job 42: newsletter sign-up by e-mail with double opt-in, then the unsubscription.</summary>
        [Fact]
        public void SubscribesToTheNewsletterByDoubleOptInAndUnsubscribes()
        {
            using (var lissy = new LissyDatabase())
            {
                WithService(lissy.Config, url =>
                {
                    // Returns the newsletter consent status for the address, or null while no
                    // consent row exists.
                    byte? Consent() => lissy.Db.Connection.Column<byte>("select STATUS from EINWILLIGUNG where SID_DATA = 'lena@example.org' and TYP = 'Newsletter'").Cast<byte?>().SingleOrDefault();

                    Post<SubscribeNewsletterResponse>(url, new SubscribeNewsletter { Email = "lena@example.org", FirstName = "Lena", LastName = "Berger" });
                    // The sign-up stores a confirmation keyed by the address, and the queued
                    // double-opt-in mail refers to it by its id.
                    var confirmation = lissy.Db.Connection.Single<Confirmation>(x => x.DataContextId == "lena@example.org");
                    Assert.Equal(confirmation.Id, lissy.Db.Connection.Single<SendEmail>(x => x.TemplateName == "newsletter_doi.tmpl").DataContextId);
                    Assert.Null(Consent());

                    // Confirming with the token sets consent to 1, and unsubscribing then sets it
                    // to 0.
                    Post<ConfirmNewsletterDOIResponse>(url, new ConfirmNewsletterDOI { Token = confirmation.Token });
                    Assert.Equal((byte)1, Consent());

                    Post<UnsubscribeNewsletterResponse>(url, new UnsubscribeNewsletter { Email = "lena@example.org" });
                    Assert.Equal((byte)0, Consent());
                }, settings =>
                {
                    // Double opt-in must be switched on and given a target URL for the
                    // confirmation mail.
                    settings.NotificationOptions.EnableNewsletterDOI = true;
                    settings.ActionUrls = new ActionUrls { DoubleOptInUrl = "https://www.example.org/newsletter" };
                });
            }
        }

        /// <summary>Job 43: the newsletter contacts to the platform, all and then the changed ones; the platform's unsubscribers are applied.</summary>
        [Fact]
        public void ExportsTheNewsletterContactsToThePlatform()
        {
            using (var lissy = new LissyDatabase())
            {
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, VORNAME, NAME, EMAIL) values (30, 'Anna', 'Muster', 'anna@example.org')");
                // Two consents, both dated 2020: one held by address 30, and one by a bare mail
                // address with SID 0.
                lissy.Exec("insert into EINWILLIGUNG (SID, SID_TYP, SID_DATA, TYP, STATUS, BEARBEITET_AM) values " +
                           "(30, 'Adresse', null, 'Newsletter', 1, '2020-01-01'), (0, 'Data', 'tom@example.org', 'Newsletter', 1, '2020-01-01')");
                WithService(lissy.Config, url =>
                {
                    using (var platform = new Platform("contacts"))
                    {
                        // Runs the export and answers it with the given unsubscribers. All
                        // contacts must arrive in one package.
                        List<string> Export(ContactExportRequestBase request, params Unsubscriber[] unsubscribers)
                        {
                            var call = Task.Run(() => Post<ContactExportResponse>(url, request));
                            var (_, packages) = platform.Import<ContactExportResponse>(new ContactImportApiResponse
                            {
                                Success = true, LastUnsubscriberImportDate = DateTime.Now, Unsubscriber = unsubscribers.ToList(),
                            });
                            // The service reports the platform's successful import in its reply.
                            Assert.Contains("Api Import successfull", call.Result.ResponseStatus.Message);
                            return Assert.Single(packages).Contacts.Select(c => c.EMail).OrderBy(x => x).ToList();
                        }

                        Assert.Equal(new[] { "anna@example.org", "tom@example.org" },
                            Export(new FullContactExport { ToMqServer = true }, new Unsubscriber { ExternalId = "30.A", EMail = "anna@example.org" }));
                        Assert.Equal(0, lissy.Scalar<int>("select STATUS from EINWILLIGUNG where SID = 30"));

                        // A consent dated now is the only change since the last export, so the
                        // diff holds only that address.
                        lissy.Exec("insert into EINWILLIGUNG (SID, SID_TYP, SID_DATA, TYP, STATUS, BEARBEITET_AM) values (0, 'Data', 'mia@example.org', 'Newsletter', 1, getdate())");
                        Assert.Equal(new[] { "mia@example.org" }, Export(new DiffContactExport { ToMqServer = true }));
                    }
                });
            }
        }

        /// <summary>Job 44: the lecturer opens the course's channel and posts; the attendee sees it unread, views it and has read it.</summary>
        [Fact]
        public void ChatsInTheChannelOfACourse()
        {
            using (var lissy = new LissyDatabase())
            {
                CourseTests.InsertCourse(lissy);
                // Sessions carry the address id (ADRESSEN_ID), which differs from the participant's and the lecturer's id.
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME) values (42, 420, 'Lena', 'Berger')");
                lissy.Exec("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, STATUS) values (1, 500, 420, 'Angemeldet')");
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, TEILN_ID, VORNAME, NAME) values (43, 430, 'Jonas', 'Keller')");
                lissy.Exec("insert into ANMELDUNG (ANMELD_ID, KURS_ID, TEILN_ID, STATUS) values (2, 500, 430, 'Angemeldet')");
                // Lecturer 61, with address 610, is assigned to course 500, though not as main
                // lecturer.
                lissy.Exec("insert into DOZENTEN_DATA (DOZENT_ID) values (61)");
                lissy.Exec("insert into ADRESSEN (ADRESSEN_ID, DOZENT_ID, VORNAME, NAME) values (610, 61, 'Maria', 'Ruiz')");
                lissy.Exec("insert into DOZENT2KURS (DOZENT2KURS_ID, KURS_ID, DOZENT_ID, STATUS, HAUPT) values (61, 500, 61, 'Zugeordnet', 'N')");
                // The vendor id the platform gave the service (ConfigExport), as the state keeps it.
                lissy.Exec("insert into ITEM_STATES (export_target, [key], [value], last_modified_at) values (0, 'VendorId', '7', getdate())");
                WithService(lissy.Config, url =>
                {
                    JwtHelper.Secret = "courses-secret";
                    var lecturer = new GlobalId("7", GlobalId.LecturerType, "610");
                    var attendee = new GlobalId("7", GlobalId.PersonType, "42");
                    var lecturerToken = JwtHelper.CreateLecturerSession(lecturer, "7", DateTime.Now.AddHours(1), "ruiz", "web");
                    // Both sessions belong to vendor 7 and last one hour. The attendee has the
                    // User role.
                    var attendeeToken = JwtHelper.CreateUserSession(attendee, "7", DateTime.Now.AddHours(1), new SessionData { UserName = "lena" }, UserAccountRole.User);

                    // Joining the course topic returns the channel named after the course title.
                    var channel = Post<JoinChannelResponse>(url, new JoinChannel { UserId = lecturer, Topic = "Course", TopicId = new GlobalId("7", GlobalId.CourseType, "500") }, lecturerToken).Channel;
                    Assert.Equal("Spanisch für Anfänger", channel.Name);
                    Post<CreatePostResponse>(url, new CreatePost { UserId = lecturer, ChannelId = channel.Id, Message = "Bitte ein Wörterbuch mitbringen." }, lecturerToken);

                    // The attendee has one unread post before viewing. Viewing marks it read, as
                    // the second count shows.
                    Assert.Equal(1, Post<GetChannelsResponse>(url, new GetChannels { UserId = attendee }, attendeeToken).TotalUnreadPosts);
                    var view = Post<ViewChannelResponse>(url, new ViewChannel { UserId = attendee, ChannelId = channel.Id }, attendeeToken);
                    Assert.Equal("Bitte ein Wörterbuch mitbringen.", Assert.Single(view.Content).Message);
                    // The view lists one member, the lecturer, under first and last name.
                    Assert.Equal("Maria Ruiz", Assert.Single(view.ChannelMembers).Alias);
                    Assert.Equal(0, Post<GetChannelsResponse>(url, new GetChannels { UserId = attendee }, attendeeToken).TotalUnreadPosts);

                    // Another attendee of the course may neither edit nor delete her post.
                    var other = new GlobalId("7", GlobalId.PersonType, "43");
                    var otherToken = JwtHelper.CreateUserSession(other, "7", DateTime.Now.AddHours(1), new SessionData { UserName = "jonas" }, UserAccountRole.User);
                    // The attendee's own post, which the other attendee then tries to update and
                    // delete.
                    var own = Post<CreatePostResponse>(url, new CreatePost { UserId = attendee, ChannelId = channel.Id, Message = "Ich bringe meins mit." }, attendeeToken).Post;
                    Assert.Contains("insufficient rights", Assert.Throws<InvalidOperationException>(() => Post<UpdatePostResponse>(url, new UpdatePost { UserId = other, PostId = own.Id, Message = "Ich nicht." }, otherToken)).Message);
                    Assert.Contains("insufficient rights", Assert.Throws<InvalidOperationException>(() => Post<DeletePostResponse>(url, new DeletePost { UserId = other, PostId = own.Id }, otherToken)).Message);
                    // Reading it back shows both attempts left the message unchanged and no
                    // deletion scheduled.
                    var kept = Post<ViewChannelResponse>(url, new ViewChannel { UserId = attendee, ChannelId = channel.Id }, attendeeToken).Content.Single(p => p.Id == own.Id);
                    Assert.Equal("Ich bringe meins mit.", kept.Message);
                    Assert.Null(kept.DeleteAt);
                });
            }
        }

        /// <summary>Job 45: the platform stores a questionnaire, reads it back and sends an attendee's answers to it.</summary>
        [Fact]
        public void StoresAFeedbackQuestionnaireAndItsAnswers()
        {
            using (var lissy = new LissyDatabase())
            {
                WithService(lissy.Config, url =>
                {
                    // One choice question with two options and one free-text question, each with
                    // an external id that the answers refer to.
                    var questionnaire = new FeedbackQuestionnaire
                    {
                        Name = "Kursbewertung", ExternalId = "fb-1",
                        Questions = new List<FeedbackQuestion>
                        {
                            new FeedbackQuestion
                            {
                                Name = "Wie zufrieden waren Sie?", Position = 1, ExternalId = "q1", Kind = "choice",
                                Options = new List<FeedbackQuestionOption> { new FeedbackQuestionOption { Value = "1", Description = "sehr" }, new FeedbackQuestionOption { Value = "2", Description = "gut" } },
                            },
                            new FeedbackQuestion { Name = "Anmerkungen", Position = 2, ExternalId = "q2", Kind = "text" },
                        },
                    };
                    // Inserting returns one result, whose id the read-back must match.
                    var saved = Assert.Single(Post<SetFeedbackQuestionnaireResponse>(url, new SetFeedbackQuestionnaire
                    {
                        DbChangeAction = DbChangeAction.insert, Questionnaires = new List<FeedbackQuestionnaire> { questionnaire },
                    }).Results);
                    Assert.Equal("fb-1", saved.ExternalId);

                    var read = Post<GetFeedbackQuestionnaireResponse>(url, new GetFeedbackQuestionnaire { ExternalId = "fb-1" }).Questionnaire;
                    Assert.Equal(saved.Id, read.Id);
                    // Questions and options come back in the order they were saved.
                    Assert.Equal(new[] { "Wie zufrieden waren Sie?", "Anmerkungen" }, read.Questions.Select(q => q.Name));
                    Assert.Equal(new[] { "sehr", "gut" }, read.Questions[0].Options.Select(o => o.Description));

                    Post<SetFeedbackResultResponse>(url, new SetFeedbackResult
                    {
                        Results = new List<FeedbackResponse>
                        {
                            new FeedbackResponse
                            {
                                // Answers refer to questions by external id, with person 42 as
                                // sender and course 500 as target. The q1 answer also names the
                                // stored option's id.
                                ExternalId = "r1", ExternalQuestionnaireId = "fb-1",
                                Sender = new GlobalId("7", GlobalId.PersonType, "42"), Target = new GlobalId("7", GlobalId.CourseType, "500"),
                                Answers = new List<FeedbackAnswer>
                                {
                                    new FeedbackAnswer { ExternalQuestionId = "q1", OptionId = read.Questions[0].Options[0].Id, Value = "1" },
                                    new FeedbackAnswer { ExternalQuestionId = "q2", Value = "Sehr anschaulich." },
                                },
                            },
                        },
                    });
                    // The chosen option (a GlobalId? in the request) is kept.
                    Assert.Equal(new[] { read.Questions[0].Id.LocalId + ":" + read.Questions[0].Options[0].Id.LocalId + ":1", read.Questions[1].Id.LocalId + "::Sehr anschaulich." },
                        lissy.Db.Connection.Column<string>("select concat(QUESTION_ID, ':', coalesce(OPTION_ID, ''), ':', VALUE) from ITEM_FEEDBACK_RESP_VALUES order by QUESTION_ID"));
                });
            }
        }

        /// <summary>Job 46: a customer's promotion code is valid until the customer has redeemed it as often as the promotion allows.</summary>
        [Fact]
        public void ValidatesAPromotionCodePerCustomer()
        {
            using (var lissy = new LissyDatabase())
            {
                // A promotion with a limit of one use per customer. Insert returns the new
                // identity, which the code row then uses.
                var promotionId = lissy.Db.Connection.Insert(new ITEM_PROMOTION { NAME = "Sommeraktion", ACTIVE = true, DISCOUNT_RATE = 25, USAGE_LIMIT_PER_CUSTOMER = 1, CREATED_AT = DateTime.Now }, selectIdentity: true);
                var codeId = lissy.Db.Connection.Insert(new ITEM_PROMOTION_CODE { PROMOTION_ID = promotionId, CODE = "SOMMER25", CREATED = DateTime.Now }, selectIdentity: true);
                WithService(lissy.Config, url =>
                {
                    JwtHelper.Secret = "courses-secret";
                    // A user session for person 42, the customer the usage row below names.
                    var token = JwtHelper.CreateUserSession(new GlobalId("7", GlobalId.PersonType, "42"), "7", DateTime.Now.AddHours(1), new SessionData { UserName = "lena" }, UserAccountRole.User);

                    // Person 42 has not used the code yet, so it validates and names its
                    // promotion.
                    var info = Post<ValidatePromotionCodeResponse>(url, new ValidatePromotionCode { Code = "SOMMER25" }, token).CodeInfo;
                    Assert.Equal("Sommeraktion", info.PromotionName);

                    // One recorded use by person 42 reaches the limit of 1, so the next validation
                    // fails with a message naming the code.
                    lissy.Db.Connection.Insert(new ITEM_PROMOTION_CODE_USAGE { CODE_ID = codeId, OWNER_TYPE = GlobalId.PersonType, OWNER_ID = "42", ORDER_ID = 1, REDEEMED_AT = DateTime.Now });
                    Assert.Contains("SOMMER25", Assert.Throws<InvalidOperationException>(() => Post<ValidatePromotionCodeResponse>(url, new ValidatePromotionCode { Code = "SOMMER25" }, token)).Message);
                });
            }
        }
    }
}

/*
 * Handles two service requests: one records a request for a new course and invites qualified
 * lecturers by mail, the other lets an invited lecturer take on that course through the link they
 * received. The course request checks its input, finds or creates the company, contact and
 * attendee persons, and creates the course. It then mails each lecturer a private URL carrying a
 * signed token, mails the requester a public URL, sends a log notification, and saves a
 * CourseRequestLog with its attendees. AssignLecturer decodes that token, checks it against the
 * lecturer and course, loads the saved log, and assigns the lecturer only while the course has
 * none. Both methods use the same hash input format and the same log table, so a change to either
 * must be made in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// One row per processed course request. RequestId is the value returned to the caller, and
    /// AssignLecturer uses it to find the row, with CourseId as the second lookup key.
    /// </summary>
    [Alias("ITEM_COURSEREQUESTS")]
    public class CourseRequestLog
    {
        [AutoIncrement]
        public long Id { get; set; }
        public string RequestId { get; set; }
        public DateTime? Date { get; set; }
        public string CourseId { get; set; }
        /// <summary>
        /// Complex properties like this one, Company and ContactPerson are stored by OrmLite as
        /// serialized text in the row, so AssignLecturer can read them back for its mails.
        /// </summary>
        public RequestedCourse RequestedCourse { get; set; }

        public string CompanyId { get; set; }
        public Person Company { get; set; }

        public string ContactId { get; set; }
        public Person ContactPerson { get; set; }

        /// <summary>
        /// Hold the templates after courseId and requestId have been filled in, not the
        /// per-lecturer links.
        /// </summary>
        public string UrlTemplatePrivate { get; set; }
        public string UrlTemplatePublic { get; set; }

        /// <summary>
        /// Saved and loaded as child rows together with the log, because the service uses Save with
        /// references and LoadSelect.
        /// </summary>
        [Reference]
        public List<CourseRequestAttendees> Attendees { get; set; }
    }

    [Alias("ITEM_COURSEREQUEST_ATTS")]
    public class CourseRequestAttendees
    {
        [AutoIncrement]
        public long Id { get; set; }

        [References(typeof(InternalOrder))]
        public long CourseRequestLogId { get; set; }
        /// <summary>
        /// Holds the attendee's PersonId converted with ToInt when the log is built.
        /// </summary>
        public int PersonId { get; set; }
    }

    public class CourseRequestService : ServiceBase
    {
        public SearchHelper SearchHelper { get; set; }
        public ILecturerRepository LecturerRepository { get; set; }
        public IAsyncEmailSender AsyncEmailService { get; set; }
        public ICourseRepository CourseRepository { get; set; }
        /// <summary>
        /// Produces and checks the hash and salt in the lecturer token; both methods hash the same
        /// "lecturerLocalId|courseLocalId" text.
        /// </summary>
        public ServiceStack.Auth.IHashProvider HashProvider { get; set; }

        [RequireDbFilter]
        [LogRequest]
        public CourseRequestResponse Any(CourseRequest request)
        {
            request.ThrowIfNull();

            request.RequestedCourse.ThrowIfNull("RequestedCourse");
            request.RequestedCourse.Title.ThrowIfNullOrEmpty("RequestedCourse.Title");
            request.RequestedCourse.Summary.ThrowIfNullOrEmpty("RequestedCourse.Summary");
            // Lecturers are later searched by these qualification ids.
            request.RequestedCourse.LecturerQualificationIds.ThrowIfNullOrEmpty("LecturerQualificationIds");

            request.Company.ThrowIfNull("Company");
            request.Company.LastName.ThrowIfNullOrEmpty("Company.LastName");

            // At least one reachable person is required: a named contact person, or otherwise
            // attendees who all have first and last names. With neither, the request is rejected.
            // Attendees are not checked when a contact person is present.
            if (request.ContactPerson != null)
            {
                request.ContactPerson.FirstName.ThrowIfNullOrEmpty("ContactPerson.FirstName");
                request.ContactPerson.LastName.ThrowIfNullOrEmpty("ContactPerson.LastName");
            }
            else if (!request.Attendees.IsNullOrEmpty())
            {
                if (request.Attendees.Any(x => x.LastName.IsNullOrEmpty() || x.FirstName.IsNullOrEmpty()))
                    throw new ArgumentException("Attendees must provide first and last name.");
            }
            else
            {
                throw new ArgumentException("Provide either contact person or attendees list.");
            }

            // Safe lets a missing date list pass, but every date that is given needs both a start
            // and an end.
            foreach (var date in request.RequestedCourse.Dates.Safe())
            {
                if (!date.StartDate.HasRealValue() || !date.EndDate.HasRealValue())
                    throw new ArgumentException("Dates must provide start and end date.");
            }

            // source person id is empty if we do not know this person yet
            if (request.Company.PersonId.IsEmpty())
            {
                request.Company.PersonId = State.GlobalizePersonId(Guid.NewGuid().ToString());
            }

            request.Company.Gender = "F";
            if (request.ContactPerson != null && request.ContactPerson.PersonId.IsEmpty())
            {
                // The contact person's new id is built directly from the vendor and person type,
                // unlike the company's, which goes through GlobalizePersonId.
                request.ContactPerson.PersonId = new GlobalId(State.VendorId, GlobalId.PersonType, Guid.NewGuid().ToString());
            }
            // Ties the request's persons together for the lookups below. The account id is the
            // contact person's id when there is one, otherwise the company's, and null entries are
            // dropped from the list.
            var account = new ServiceModel.UserAccount
            {
                Id = (request.ContactPerson ?? request.Company).PersonId,
                PersonList = new List<Person>{
                    request.Company,
                    request.ContactPerson
                }.Where(x => x != null).ToList()
            };

            var status = new StatusContainer();
            // The returned persons replace the request's own, so every later step uses the found
            // or created records.
            request.Company = SearchHelper.SearchOrCreatePerson(DbContext, account, status, request.Company);
            if (request.ContactPerson != null)
                request.ContactPerson = SearchHelper.SearchOrCreatePerson(DbContext, account, status, request.ContactPerson);

            if (!request.Attendees.IsNullOrEmpty())
            {
                account.PersonList.AddRange(request.Attendees);
                // Every attendee gets a fresh id before the lookup, replacing any id that was
                // sent. The list is updated by index so the result replaces the original entry,
                // while account.PersonList keeps the objects added above.
                for (var index = 0; index < request.Attendees.Count; index++)
                {
                    request.Attendees[index].PersonId = State.GlobalizePersonId(Guid.NewGuid().ToString());
                    request.Attendees[index] = SearchHelper.SearchOrCreatePerson(DbContext, account, status, request.Attendees[index]);
                }
            }

            var course = CourseRepository.CreateCourseRequest(DbContext, request);
            course.CourseRequest = request.RequestedCourse;
            // The protocol entry is collected in status.Protocols, which is handed to the mail
            // context below.
            status.AddProtocol(CourseRequests.CourseRequestCreatedHeader, CourseRequests.CourseRequestCreatedBody.Fmt(course), "course_request.course_created", ProtocolRecipient.Admin);

            request.RequestedCourse.Qualifications = CourseRepository.GetQualifications(DbContext, request.RequestedCourse.LecturerQualificationIds);
            var requestId = Guid.NewGuid().ToString();
            // Keys are compared without regard to case.
            var mappings = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            // Prefers the global id; a course without one is identified by its plain CourseId.
            mappings["courseId"] = course.GlobalId.IsEmpty() ? course.CourseId : course.GlobalId.ToString();
            mappings["requestId"] = requestId;
            // Matches a name in braces, such as {courseId} in "/course/{courseId}?r={requestId}",
            // and captures the text inside.
            const string urlTemplateSplitter = "\\{([\\w}]+)\\}";
            var splitter = new Regex(urlTemplateSplitter);
            request.UrlTemplatePublic = StringHelper.Eval(mappings, request.UrlTemplatePublic, splitter);
            // Only the request-wide values are present here. The token and lecturerId are added to
            // mappings inside the loop and applied separately for each lecturer's mail.
            request.UrlTemplatePrivate = StringHelper.Eval(mappings, request.UrlTemplatePrivate, splitter);
            var lecturers = LecturerRepository.SearchByQualificationIds(DbContext, request.RequestedCourse.LecturerQualificationIds);
            var context = new CourseRequestMailContext
            {
                Institution = ConfigurationManager.Institution,
                Course = course,
                RequestedCourse = request.RequestedCourse,
                AllLecturers = lecturers,
                ContactPerson = request.ContactPerson,
                Company = request.Company,
                Attendees = request.Attendees,
                Protocols = status.Protocols
            };
            // One mail per lecturer. All of them share one context object, whose MailTo, Lecturer
            // and Url are overwritten on each pass.
            foreach (var lecturer in lecturers)
            {
                string hash, salt;
                // The hashed text is "lecturerLocalId|courseLocalId", the same text AssignLecturer
                // verifies.
                HashProvider.GetHashAndSaltString("{0}|{1}".Fmt(lecturer.Id.LocalId, course.GlobalId.LocalId), out hash, out salt);
                // The token is the base64 of "hash.salt.millis", three dot-separated parts that
                // AssignLecturer splits apart again.
                mappings["token"] = ("{0}.{1}.{2}".Fmt(hash, salt, DateTime.Now.ToUnixMillis())).Base64Encode();
                context.MailTo = lecturer.GetFirstEmail();
                context.Lecturer = lecturer;
                mappings["lecturerId"] = lecturer.Id.ToString();
                context.Url = StringHelper.Eval(mappings, request.UrlTemplatePrivate, splitter);
                var email = new SendEmail
                {
                    Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "course_request_lecturer.tmpl",
                    DataContext = context,
                    DataContextType = context.GetType(),
                    DueDate = DateTime.Now
                };
                AsyncEmailService.SendAsync(email);
            }

            // Removed so the public URLs below cannot pick up the last lecturer's id and token.
            mappings.Remove("lecturerId");
            mappings.Remove("token");
            if (request.ContactPerson != null || request.Company != null)
            {
                // The confirmation goes to the contact person's first address, or to the company's
                // when no contact was given.
                if (request.ContactPerson != null)
                    context.MailTo = request.ContactPerson.GetFirstEmail();
                else if (request.Company != null)
                    context.MailTo = request.Company.GetFirstEmail();
                context.Lecturer = null;
                context.Url = StringHelper.Eval(mappings, request.UrlTemplatePublic, splitter);
                var email = new SendEmail
                {
                    Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "course_request_confirmation.tmpl",
                    DataContext = context,
                    DataContextType = context.GetType(),
                    DueDate = DateTime.Now
                };
                AsyncEmailService.SendAsync(email);
            }

            // The log mail has no recipient or lecturer and is handed to NotificationManager
            // instead of the mail sender.
            context.MailTo = null;
            context.Lecturer = null;
            context.Url = StringHelper.Eval(mappings, request.UrlTemplatePublic, splitter);
            var logEmail = new SendEmail
            {
                Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "course_request_log.tmpl",
                DataContext = context,
                DataContextType = context.GetType(),
                DueDate = DateTime.Now
            };
            NotificationManager.Notify("course_request.log", CourseRequests.CourseRequestProcessedHeader, CourseRequests.CourseRequestProcessedBody.Fmt(course, request.ContactPerson), logEmail);

            // Persisted last, after the mails are queued. Its RequestId matches the one in the
            // response and in the {requestId} placeholder.
            var log = new CourseRequestLog
            {
                RequestId = requestId,
                Date = DateTime.Now,
                CourseId = course.CourseId,
                ContactPerson = request.ContactPerson,
                Company = request.Company,
                UrlTemplatePrivate = request.UrlTemplatePrivate,
                UrlTemplatePublic = request.UrlTemplatePublic,
                RequestedCourse = request.RequestedCourse
            };
            if (request.ContactPerson != null)
                log.ContactId = request.ContactPerson.PersonId.LocalId;
            if (request.Company != null)
                log.CompanyId = request.Company.PersonId.LocalId;
            if (!request.Attendees.IsNullOrEmpty())
                log.Attendees = request.Attendees.Select(x => new CourseRequestAttendees{PersonId = x.PersonId.ToInt()}).ToList();
            // Passing true also saves the Attendees child rows, with CourseRequestLogId taken from
            // the saved log.
            DbContext.Connection.Save(log, true);
            return new CourseRequestResponse {Course = course, RequestId = requestId};
        }

        [RequireDbFilter]
        [LogRequest]
        public AssignLecturerResponse Any(AssignLecturer request)
        {
            request.ThrowIfNull();
            if (request.CourseId.IsEmpty() || string.IsNullOrWhiteSpace(request.RequestId))
                throw new ArgumentException("CourseId and RequestId missing.");
            request.LecturerId.ThrowIfEmpty("LecturerId");
            request.Token.ThrowIfNullOrEmpty("Token");

            // Reverses the token built in the course request. The decoded "hash.salt.millis" text
            // must split into exactly three parts.
            var decoded = request.Token.Base64Decode();
            var tokenElements = decoded.Split(new[] { '.' });
            if (tokenElements.Length != 3)
            {
                log.Error("Could not parse token.");
                throw new UnauthorizedException("Invalid token.");
            }
            var hash = tokenElements[0];
            var salt = tokenElements[1];
            // Rebuilds the hashed text from this request's own lecturer and course ids, so a token
            // issued for a different lecturer or course fails here.
            if (!HashProvider.VerifyHashString("{0}|{1}".Fmt(request.LecturerId.LocalId, request.CourseId.LocalId), hash, salt))
            {
                log.Error("Token contains invalid hashcode.");
                throw new UnauthorizedException("Invalid token.");
            }

            // Looks the log up by RequestId first and falls back to CourseId when nothing matches.
            // LoadSelect also fills Attendees.
            CourseRequestLog requestLog = null;
            if (!string.IsNullOrWhiteSpace(request.RequestId))
            {
                requestLog = DbContext.Connection.LoadSelect<CourseRequestLog>(x => x.RequestId == request.RequestId).FirstOrDefault();
            }
            if(requestLog == null && !request.CourseId.IsEmpty())
            {
                requestLog = DbContext.Connection.LoadSelect<CourseRequestLog>(x => x.CourseId == request.CourseId.LocalId).FirstOrDefault();
            }
            if (requestLog == null)
                throw new NotFoundException("RequestNotFound", "Course request cannot be found for course request {0}".Fmt(request.CourseId.LocalId ?? request.RequestId));
            // The stored CourseId is parsed so its local part can be compared with the course that
            // the token was checked against.
            var courseId = requestLog.CourseId.ParseGlobalId().LocalId;
            if (courseId != request.CourseId.LocalId)
            {
                log.Error("Token does not match the requested course.");
                throw new UnauthorizedException("Invalid token.");
            }
            var course = CourseRepository.GetCourseDetails(DbContext, courseId);
            // Once any lecturer is assigned, the course counts as filled, so only the first
            // accepted application goes through.
            if (!course.Lecturers.IsNullOrEmpty())
                throw new cyvivanConnectException("PositionFilled", CourseRequests.PositionFilled.Fmt(course));

            // we want to catch any exception if the lecturer is not found (also we need the full data for e-mail).
            var lecturer = LecturerRepository.ApplyToCourse(DbContext, course, request.LecturerId);
            var context = new CourseRequestMailContext
            {
                Institution = ConfigurationManager.Institution,
                Course = course,
                RequestedCourse = requestLog.RequestedCourse,
                ContactPerson = requestLog.ContactPerson,
                Company = requestLog.Company,
                Lecturer = lecturer
            };
            // One context serves the lecturer mail, the contact confirmation and the log
            // notification; only MailTo changes between them.
            context.MailTo = lecturer.GetFirstEmail();
            var email = new SendEmail
            {
                Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "lecturer_application_lecturer.tmpl",
                DataContext = context,
                DataContextType = context.GetType(),
                DueDate = DateTime.Now
            };
            AsyncEmailService.SendAsync(email);
            context.MailTo = requestLog.ContactPerson.GetFirstEmail();
            var emailConfirmation = new SendEmail
            {
                Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "lecturer_application_confirmation.tmpl",
                DataContext = context,
                DataContextType = context.GetType(),
                DueDate = DateTime.Now
            };
            AsyncEmailService.SendAsync(emailConfirmation);
            context.MailTo = null;
            var logEmail = new SendEmail
            {
                Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "lecturer_application_log.tmpl",
                DataContext = context,
                DataContextType = context.GetType(),
                DueDate = DateTime.Now
            };
            NotificationManager.Notify("lecturer_application.log", CourseRequests.LecturerApplicationHeader, CourseRequests.LecturerApplicationBody.Fmt(lecturer, course), logEmail);
            return new AssignLecturerResponse();
        }
    }
}

/*
 * Reads course attendees and stores profile images for addresses. GetCourseAttendees walks each
 * course's registrations, leaves out cancelled ones, and loads every person only once, even when
 * that person appears in several courses. The profile image is kept in a single OBJECT row linked
 * to the address through SID and marked by TYPE. The getter returns the stored value either as a
 * URL or as image data, and the setter creates, overwrites or deletes that row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class UserAccountRepository
    {
        private const string PROFILE_IMAGE_TYPE = "PIC";

        /// <summary>
        /// The registrations of the courses (not cancelled ones) with the persons behind them and
        /// the lecturers assigned to each course.
        /// </summary>
        public GetCourseAttendeesResponse GetCourseAttendees(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
        {
            var response = new GetCourseAttendeesResponse
            {
                AttendeeContainers = new List<CourseAttendeesContainer>(),
                AttendeeData = new List<Person>(),
            };
            // This cache is shared across all courses, so each address is looked up once, and
            // AttendeeData lists each person once.
            var persons = new Dictionary<int, Person>();
            // The containers follow the order of courseIds, with one container per requested
            // course, even when a course has no attendees.
            foreach (var courseId in courseIds.Safe())
            {
                var kursId = courseId.LocalId.ToInt();
                var attendees = new List<CourseAttendee>();
                foreach (var reg in dbContext.LoadExistingRegistrations(kursId))
                {
                    var level = reg.STATUS.ToRegistrationLevel(null, false);
                    if (level == RegistrationLevel.Cancelled)
                        continue;
                    // Only the first registration of an address triggers GetPersonById. Later
                    // registrations of the same address reuse the cached person.
                    if (!persons.TryGetValue(reg.AdressenId, out var person))
                        persons[reg.AdressenId] = person = GetPersonById(dbContext, State.GlobalizePersonId(reg.AdressenId));
                    attendees.Add(new CourseAttendee
                    {
                        Id = person.Id,
                        FirstName = person.FirstName,
                        LastName = person.LastName,
                        InternalRegistrationId = reg.Id,
                        RegistrationLevel = level,
                    });
                }
                response.AttendeeContainers.Add(new CourseAttendeesContainer
                {
                    CourseId = courseId,
                    Attendees = attendees,
                    LecturerIds = dbContext.GetAssignedLecturerIds(kursId).Select(x => State.GlobalizeLecturerId(x)).ToList(),
                });
            }
            response.AttendeeData.AddRange(persons.Values);
            return response;
        }

        /// <summary>The profile image of the address: an OBJECT row of type PIC holding the image (Base64) or its URL.</summary>
        public GetUserAccountProfileImageResponse GetUserAccountProfileImage(IOrmLiteDbContext dbContext, GlobalId userAccountId)
        {
            var adrId = userAccountId.LocalId.ToInt();
            // The lookup takes the first OBJECT row of this type for the address, or null when
            // there is none.
            var image = dbContext.Connection.Single<OBJECT>(x => x.SID == adrId && x.TYPE == PROFILE_IMAGE_TYPE);
            var response = new GetUserAccountProfileImageResponse();
            if (image?.VALUE == null)
                return response;
            // Only a well-formed absolute URI goes to ImageUrl. Any other text, such as Base64
            // data, goes to ImageData.
            if (Uri.IsWellFormedUriString(image.VALUE, UriKind.Absolute))
                response.ImageUrl = image.VALUE;
            else
                response.ImageData = image.VALUE;
            return response;
        }

        /// <summary>Stores the image (Base64) or, without one, its URL; with neither the image is removed.</summary>
        public void SetUserAccountProfileImage(IOrmLiteDbContext dbContext, SetUserAccountProfileImage request)
        {
            var adrId = request.UserAccountId.LocalId.ToInt();
            // The value is chosen in this order of precedence: Base64 text, then raw bytes
            // converted to Base64, then the URL.
            var value = !string.IsNullOrEmpty(request.ImageData64) ? request.ImageData64
                : request.ImageData != null && request.ImageData.Length > 0 ? Convert.ToBase64String(request.ImageData)
                : request.ImageUrl;
            var image = dbContext.Connection.Single<OBJECT>(x => x.SID == adrId && x.TYPE == PROFILE_IMAGE_TYPE);
            // If all three inputs are empty, the existing image row is deleted, or nothing happens
            // when there is none.
            if (string.IsNullOrEmpty(value))
            {
                if (image != null)
                    dbContext.Connection.DeleteById<OBJECT>(image.Id);
                return;
            }
            // A new row takes its id from GetNextId(1), and ORDER is set to 1. An existing row
            // keeps its id and is overwritten.
            image = image ?? new OBJECT { Id = dbContext.GetNextId(1), SID = adrId, TYPE = PROFILE_IMAGE_TYPE, ORDER = 1 };
            image.VALUE = value;
            // ROWID gets a new Guid on every save, including updates.
            image.ROWID = Guid.NewGuid();
            // Save inserts the row when its primary key is new and otherwise updates it.
            dbContext.Connection.Save(image);
        }
    }
}

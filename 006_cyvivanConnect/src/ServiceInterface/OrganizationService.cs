/*
 * Serves the organization role's requests: reading and saving an organization account, and
 * listing, creating, updating and deleting the courses that organization runs. Every handler first
 * rejects a null request or missing ids, then works through the repository and service properties,
 * always passing the shared DbContext. Course handlers first rewrite OrganizationId with
 * AssertGlobalOrganizationId against State.VendorId, so later comparisons and repository calls see
 * the normalized id. Create and update save changed lecturers and venues before the course itself,
 * then reload the course details so the response shows what was stored.
 */
using ServiceStack;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Handlers are the public Any overloads, one per request type; the attributes on each require
    /// a database filter and an authenticated organization account.
    /// </summary>
    public class OrganizationService : ServiceBase
    {
        /// <summary>
        /// Collaborators are set through these settable properties rather than the constructor, so
        /// each must be assigned before a handler that uses it runs.
        /// </summary>
        public IOrganizationRepository OrganizationRepository { get; set; }

        public ICourseRepository CourseRepository { get; set; }

        public ILecturerRepository LecturerRepository { get; set; }

        public IVenueRepository VenueRepository { get; set; }

        public IImageRepository ImageRepository { get; set; }

        /// <summary>
        /// Used only by the account save, to store agreement checks separately from the account
        /// itself.
        /// </summary>
        public NewsletterService NewsletterService { get; set; }

        public OrganizationService()
        {
            log.Debug("OrganizationService created.");
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Organization)]
        public GetOrganizationAccountResponse Any(GetOrganizationAccount request)
        {
            request.ThrowIfNull(nameof(request));
            request.OrganizationAccountId.ThrowIfEmpty(nameof(request.OrganizationAccountId));

            OrganizationAccount account = OrganizationRepository.GetOrganizationAccountById(DbContext, request.OrganizationAccountId);
            account.FixSortOrder();

            if (account != null)
            {
                Person person = account.GetUserAccountPerson();

                // If the account carries a person whose non-empty id is typed as something other
                // than an organization, that id is rewritten to the organization-typed id from
                // AssertType throughout the account, matched with CompleteIdComparer.
                if (person != null
                        && !person.Id.IsEmpty()
                        && person.Id.TypeCode != GlobalId.OrganizationType)
                {
                    GlobalId personId = person.Id;
                    GlobalId organizationId = personId.AssertType(GlobalId.OrganizationType);

                    account.ChangePersonId(
                            personId,
                            organizationId,
                            GlobalId.CompleteIdComparer);
                }
                else if (!account.Id.IsEmpty()
                        && account.Id.TypeCode != GlobalId.OrganizationType)
                {
                    GlobalId personId = account.Id;
                    GlobalId organizationId = personId.AssertType(GlobalId.OrganizationType);

                    account.ChangePersonId(
                            personId,
                            organizationId,
                            GlobalId.CompleteIdComparer);
                }
            }

            return new GetOrganizationAccountResponse
            {
                OrganizationAccount = account
            };
        }

        [RequireDbFilter]
        [LogRequest]
        [AuthenticateUserAccount(false, UserAccountRole.Organization)]
        public SetOrganizationAccountResponse Any(SetOrganizationAccount request)
        {
            request.ThrowIfNull(nameof(request));
            request.OrganizationAccount.ThrowIfNull("request.OrganizationAccount");

            // DO NOT UPDATE PERSON ON/WITH ANY ORGANIZATIONACCOUNT!!! Use PersonService explicitly!!!
            request.OrganizationAccount.SetDbChangeAction(
                   true,
                   item => DbChangeAction.none,
                   item => item.IsCompletedAction());

            // The stored account is loaded only so its contact values can be merged in for the
            // agreement save below.
            OrganizationAccount existing = OrganizationRepository.GetOrganizationAccountById(DbContext, request.OrganizationAccount.Id);

            // mergedAccount is used only for agreements; the account written next is still
            // request.OrganizationAccount, with its person entries already set to no change above.
            OrganizationAccount mergedAccount = request.OrganizationAccount.MergeContactValues(existing);

            // can't update here because request.OrganizationAccount does not necessarily has all AgreementChecks
            // Conversely, mergedAccount.AgreementCheks do not necessarily have the same NewsletterGroupId and Validation as the original
            try
            {
                // A failure here is logged and swallowed, so the account is still saved even when
                // agreements are not.
                NewsletterService.SaveAgreements(DbContext, mergedAccount);
            }
            catch (Exception ex)
            {
                log.Error("Fehler bei Speichern der Agreements im Dozentenprofil", ex);
            }

            // The repository's return value replaces the request's account, so the response and
            // the reset below act on the saved state.
            request.OrganizationAccount = OrganizationRepository.SetOrganizationAccount(
                    DbContext,
                    request.OrganizationAccount);

            // do not update person through account, because it would lead to JobTitle.LocalId = 0 errors
            // see PersonService.SetPerson
            request.OrganizationAccount.SetDbChangeAction(
                    true,
                    item => DbChangeAction.none,
                    item => item.IsPendingAction());

            return new SetOrganizationAccountResponse
            {
                OrganizationAccount = request.OrganizationAccount
            };
        }

        /// <summary>
        /// Returns newAccount itself, edited in place; when existingAccount is null or either
        /// person list is empty it comes back untouched.
        /// </summary>
        private OrganizationAccount MergeContactEntries(
                OrganizationAccount newAccount,
                OrganizationAccount existingAccount)
        {
            if (existingAccount != null
                    && !existingAccount.PersonList.IsNullOrEmpty()
                    && !newAccount.PersonList.IsNullOrEmpty())
            {
                // ToDictionary throws if two stored persons share a PersonId.
                var knownPersons = existingAccount
                        .PersonList
                        .ToDictionary(x => x.PersonId);

                var states = new StatusContainer();

                // Only changed entries are merged; unchanged persons keep their contact
                // information as sent.
                foreach (Person newPerson in newAccount.PersonList.GetChangedEntries(true))
                {
                    Person existingPerson;

                    if (knownPersons.TryGetValue(newPerson.Id, out existingPerson))
                    {
                        // Describes one merge: the incoming person receives data from the stored
                        // one, with localized header and body templates and a routing key
                        // attached.
                        var mergeInfo = new BookingExtensions.MergeFieldInfo<Person>
                        {
                            HeaderTemplate
                                    = Localization.Booking.MergePersonalDataHeader,

                            BodyTemplate
                                    = Localization.Booking.MergePersonalDataBody,

                            RoutingKey = "search.person.merge",
                            MergeInto = newPerson,
                            MergeFrom = existingPerson
                        };

                        // Do not mark the entire list as "unknown" if "SetPerson" still wants to add entries:
                        newPerson.ContactInformation.SetDbChangeAction(
                                false,
                                item => DbChangeAction.insert,
                                item => !item.IsChanged(true));

                        // The merged list replaces the incoming contact information; entries were
                        // marked for insert just before, so unchanged ones are not treated as
                        // unknown.
                        newPerson.ContactInformation = states.MergeContactEntries(
                                mergeInfo,
                                existingPerson.ContactInformation,
                                newPerson.ContactInformation);
                    }
                }
            }

            return newAccount;
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Organization)]
        public GetOrganizedCoursesResponse Any(GetOrganizedCourses request)
        {
            request.ThrowIfNull(nameof(request));
            request.OrganizationId.ThrowIfEmpty(nameof(request.OrganizationId));

            request.OrganizationId = request.OrganizationId.AssertGlobalOrganizationId(
                    State.VendorId);

            var courseIds = CourseRepository.GetOrganizedCourseIds(
                    DbContext,
                    request);

            // An empty result is only an error when specific courses were asked for: no CourseIds
            // in the request gives an empty response, while CourseIds that match nothing for this
            // organization throw NotFoundException.
            if (courseIds.IsNullOrEmpty())
            {
                if (request.CourseIds.IsNullOrEmpty())
                {
                    return new GetOrganizedCoursesResponse();
                }

                throw new NotFoundException();
            }
            
            var courses = CourseRepository.GetCourseDetails(
                    DbContext,
                    courseIds);

            return new GetOrganizedCoursesResponse
            {
                Courses = courses
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Organization)]
        public CreateOrganizedCourseResponse Any(CreateOrganizedCourse request)
        {
            request.ThrowIfNull(nameof(request));
            request.OrganizationId.ThrowIfEmpty(nameof(request.OrganizationId));
            request.Course.ThrowIfNull(nameof(request.Course));

            request.OrganizationId = request.OrganizationId.AssertGlobalOrganizationId(
                    State.VendorId);

            // Lecturers and venues are written before the course is created from the request.
            SaveLecturersAndVenues(request.Course);

            GlobalId courseId = CourseRepository.CreateOrganizedCourse(
                    DbContext,
                    request);

            // The course is reloaded by the local part of the new id, so the response holds the
            // stored details rather than the input.
            CourseDetails course = CourseRepository.GetCourseDetails(
                    DbContext,
                    courseId.LocalId);

            return new CreateOrganizedCourseResponse
            {
                Course = course
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Organization)]
        public UpdateOrganizedCourseResponse Any(UpdateOrganizedCourse request)
        {
            request.ThrowIfNull(nameof(request));
            request.OrganizationId.ThrowIfEmpty(nameof(request.OrganizationId));
            request.Course.ThrowIfNull("request.Course");
            request.Course.CourseId.ThrowIfNullOrEmpty("request.Course.CourseId");

            request.OrganizationId = request.OrganizationId.AssertGlobalOrganizationId(
                    State.VendorId);

            // The stored course is loaded first so ownership can be checked before anything is
            // written.
            CourseDetails course = CourseRepository.GetCourseDetails(
                    DbContext,
                    request.Course.CourseId);

            // The organizer must equal the normalized id from above; otherwise the request fails
            // with a localized Unauthorized message, and no lecturer, venue or course is saved.
            if (course.OrganizerId != request.OrganizationId)
            {
                throw new UnauthorizedException(Localization.Organization.Unauthorized);
            }

            // Runs only after the ownership check passes, with the same save order as in course
            // creation.
            SaveLecturersAndVenues(request.Course);

            GlobalId courseId = CourseRepository.UpdateOrganizedCourse(
                    DbContext,
                    request);

            // Reloaded by the id the update returns, so the response reflects the stored result.
            course = CourseRepository.GetCourseDetails(
                    DbContext,
                    courseId.LocalId);

            return new UpdateOrganizedCourseResponse
            {
                Course = course
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(false, UserAccountRole.Organization)]
        public DeleteOrganizedCourseResponse Any(DeleteOrganizedCourse request)
        {
            request.ThrowIfNull(nameof(request));
            request.OrganizationId.ThrowIfEmpty(nameof(request.OrganizationId));
            request.CourseId.ThrowIfEmpty("request.CourseId");

            request.OrganizationId = request.OrganizationId.AssertGlobalOrganizationId(
                    State.VendorId);

            CourseDetails course = CourseRepository.GetCourseDetails(
                   DbContext,
                   request.CourseId.LocalId);

            // Deletion uses the same ownership rule as update: a course organized by another
            // organization is refused before the delete call.
            if (course.OrganizerId != request.OrganizationId)
            {
                throw new UnauthorizedException(Localization.Organization.Unauthorized);
            }

            CourseRepository.DeleteOrganizedCourse(
                    DbContext,
                    request);

            return new DeleteOrganizedCourseResponse();
        }

        /// <summary>
        /// A null course does nothing; otherwise each changed lecturer and each changed venue is
        /// saved on its own.
        /// </summary>
        private void SaveLecturersAndVenues(
                CourseDetails course)
        {
            if (course == null)
            {
                return;
            }

            foreach (CourseLecturer lect in course.Lecturers.Safe())
            {
                // A lecturer without a person id is marked for insert, so the changed check below
                // picks it up and it is stored as a new person.
                if (lect.PersonId.IsEmpty())
                {
                    lect.SetDbChangeAction(
                            false,
                            item => DbChangeAction.insert);
                }
                if (lect.IsChanged(true))
                {
                    // Each lecturer is saved inside its own one-member LecturerAccount group,
                    // which SetPerson takes together with the lecturer.
                    var group = new LecturerAccount
                    {
                        PersonList = new List<Lecturer> { lect }
                    };

                    LecturerRepository.SetPerson(
                        DbContext,
                        group,
                        lect);
                }
            }

            // Unchanged venues are skipped; each changed one is saved separately.
            foreach (CourseVenue ven in course.Venues.Safe().Where(x => x.IsChanged(true)))
            {
                VenueRepository.SetVenue(DbContext, ven);
            }
        }
    }
}

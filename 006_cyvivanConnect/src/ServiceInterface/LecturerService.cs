/*
 * Serves lecturer-facing requests: profile read and save, notifications, course details and
 * planning updates, attendance, per-date notes, and a two-step billing flow. Each handler checks
 * its request, settles which person it acts for (the session user, or for admins an id taken from
 * the request), and calls the injected repositories with the shared DbContext. Depending on
 * configuration settings, it then writes an audit system message through ChatRepository and queues
 * mail through NotificationManager or AsyncEmailService. SubmitBillingRequest marks dates pending
 * and may store a Confirmation holding the serialized billable course under a fresh token.
 * ConfirmPartialBillingRequest later reads that token, rebuilds the course through
 * EnhanceDataBillableCourse and runs PerformBilling.
 */
using ServiceStack;
using ServiceStack.Messaging;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
   /// <summary>
   /// Class LecturerService.
   /// </summary>
   /// <seealso cref="ServiceBase" />
   public class LecturerService : ServiceBase
   {
      /// <summary>
      /// Gets or sets the lecturer repository.
      /// </summary>
      /// <value>The lecturer repository.</value>
      public ILecturerRepository LecturerRepository { get; set; }

      /// <summary>
      /// Gets or sets the confirmation repository.
      /// </summary>
      /// <value>The confirmation repository.</value>
      public IConfirmationRepository ConfirmationRepository { get; set; }

      /// <summary>
      /// Gets or sets the course repository.
      /// </summary>
      /// <value>The course repository.</value>
      public ICourseRepository CourseRepository { get; set; }

      /// <summary>
      /// Gets or sets the attendance repository.
      /// </summary>
      /// <value>The attendance repository.</value>
      public IAttendanceRepository AttendanceRepository { get; set; }

      /// <summary>
      /// In this class it is used only for CreateSystemMessage, which writes the audit entries that
      /// the AuditOptions checks switch on.
      /// </summary>
      public IChatRepository ChatRepository { get; set; }

      /// <summary>
      /// Gets or sets the image repository.
      /// </summary>
      /// <value>The image repository.</value>
      public IImageRepository ImageRepository { get; set; }

      /// <summary>
      /// Used while saving a lecturer account, to store the newsletter agreements carried on the
      /// merged account.
      /// </summary>
      public NewsletterService NewsletterService { get; set; }

      public ChatService ChatService { get; set; }

      /// <summary>
      /// Email service for async processing
      /// </summary>
      public IAsyncEmailSender AsyncEmailService { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="LecturerService"/> class.
      /// </summary>
      public LecturerService()
      {
         log.Debug("LecturerService created.");
      }

      /// <summary>
      /// gets the Lecturer notifications.
      /// </summary>
      /// <param name="request">The request.</param>
      /// <returns>GetLecturerNotificationsResponse.</returns>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public GetLecturerNotificationsResponse Any(GetLecturerNotifications request)
      {
         // Admins act on the lecturer named in the request, while every other caller is pinned to
         // their own session id. A lecturer therefore cannot read someone else's notifications by
         // filling LecturerAccountId. An admin who leaves it null gets GlobalId.Empty, whose local
         // id fails the following ThrowIfNullOrEmpty.
         var lecturerId = request.HasRole(UserAccountRole.Admin)
            ? request.LecturerAccountId ?? GlobalId.Empty
            : request.Session.UserAccountId;
         lecturerId.LocalId.ThrowIfNullOrEmpty();
         // The repository receives the id as returned by AssertGlobalPersonId for the current
         // vendor, not the raw id from the request or session.
         lecturerId = lecturerId.AssertGlobalPersonId(State.VendorId);

         var notifications = LecturerRepository.GetLecturerNotifications(DbContext, lecturerId);
         return new GetLecturerNotificationsResponse
         {
            Notifications = notifications
         };
      }

      /// <summary>
      /// Gets the lecturer account.
      /// </summary>
      /// <param name="request">The request.</param>
      /// <returns>GetLecturerAccountResponse.</returns>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public GetLecturerAccountResponse Any(GetLecturerAccount request)
      {
         request.ThrowIfNull(nameof(request));
         request.LecturerAccountId.ThrowIfEmpty(nameof(request.LecturerAccountId));
         // Non-admins pass their session user name as the required login, so the lookup is tied to
         // the account owned by that login. Admins pass null, which leaves the lookup
         // unconstrained by login.
         var account = LecturerRepository.GetLecturerAccountById(DbContext, request.LecturerAccountId, request.HasRole(UserAccountRole.Admin) ? null : request.Session?.UserName);
         account.FixSortOrder();

         // fix bad lecturer id (typecode must not be empty)
         if (account != null)
         {
            var lecturer = account.GetUserAccountPerson();
            if (lecturer != null && !lecturer.Id.IsEmpty())
            {
               // A person id whose type code differs from LecturerType is replaced by the
               // lecturer-typed id from AssertType. ChangePersonId swaps the old value for the new
               // one throughout the account, matching entries with CompleteIdComparer. The old
               // value is kept in a local because ChangePersonId needs both ids.
               if (lecturer.Id.TypeCode != GlobalId.LecturerType)
               {
                  var tempLecturerPersonId = lecturer.Id;
                  var lecturerPersonId = tempLecturerPersonId.AssertType(GlobalId.LecturerType);
                  account.ChangePersonId(tempLecturerPersonId, lecturerPersonId, GlobalId.CompleteIdComparer);
               }
            }
         }

         return new GetLecturerAccountResponse
         {
            LecturerAccount = account
         };
      }

      /// <summary>
      /// Records the Lecturer account.
      /// </summary>
      /// <param name="request">The request.</param>
      /// <returns>SetLecturerAccountResponse.</returns>
      [RequireDbFilter]
      [LogRequest]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public SetLecturerAccountResponse Any(SetLecturerAccount request)
      {
         request.ThrowIfNull(nameof(request));
         request.LecturerAccount.ThrowIfNull($"{nameof(request.LecturerAccount)}");
         // The incoming account's change actions are normalized with SetDbChangeAction before
         // anything is merged. After a direct save, the same call is repeated with
         // IsPendingAction.
         request.LecturerAccount.SetDbChangeAction(true, x => DbChangeAction.none, x => x.IsCompletedAction());
         // This value is reused for the initial lookup, the direct save and the second lookup, so
         // admins and lecturers get the same login rule throughout the method.
         string requiredLogin = request.HasRole(UserAccountRole.Admin) ? null : request.Session?.UserName;
         var existingAccount = LecturerRepository.GetLecturerAccountById(DbContext, request.LecturerAccount.Id, requiredLogin);
         // Contact values from the stored account are merged into the submitted one. The merged
         // object is what either branch below saves or compares.
         var acc = request.LecturerAccount.MergeContactValues(existingAccount);

         // Saving the agreements is isolated: if it throws, the error is logged and the profile
         // save continues regardless.
         try
         {
            NewsletterService.SaveAgreements(DbContext, acc);
         }
         catch (Exception e)
         {
            log.Error("Fehler bei Speichern der Agreements im Dozentenprofil", e);
         }

         #region Edit without correction

         // In Direct mode the merged account is written at once and returned. Any other save mode
         // falls through to the correction path, which writes nothing to the account. That path
         // only reports the differences for review and returns the stored account.
         if (ConfigurationManager.Settings.LecturerAccountOptions.PublicDataSaveMode == SaveMode.Direct)
         {
            // The saved account returned by the repository replaces acc, so the response reflects
            // what was actually written. Duplicate bank accounts are then removed from that
            // returned object.
            acc = LecturerRepository.SetLecturerAccount(DbContext, acc, new SetAccountOptions { RequiredLogin = requiredLogin });
            acc.RemoveDuplicateBankAccounts();
            request.LecturerAccount.SetDbChangeAction(true, x => DbChangeAction.none, x => x.IsPendingAction());
            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerAccountActions())
            {
               // The audit actor falls back to the account id when there is no session. The
               // message has no body, goes to "InternalTownSquare" and is tied to no entity
               // (GlobalId.Empty).
               ChatRepository.CreateSystemMessage(
                  DbContext,
                  request.Session?.UserAccountId ?? request.LecturerAccount.Id, 
                  null,
                  "lecturer_account_changed", 
                  false, 
                  "InternalTownSquare", 
                  GlobalId.Empty);
            }
            return new SetLecturerAccountResponse
            {
               LecturerAccount = acc
            };
         }

         #endregion

         #region Edit with correction

         // The stored account is fetched again, separately from existingAccount, which is the
         // object later flagged and returned. The person on this copy is the baseline that
         // MergeLecturer compares against.
         var existing = LecturerRepository.GetLecturerAccountById(DbContext, request.LecturerAccount.Id, requiredLogin);
         // StatusContainer collects protocol entries. MergeLecturer adds one for each difference
         // between the stored person and the submitted person.
         var protocol = new StatusContainer(); protocol.MergeLecturer(existing.GetUserAccountPerson(), acc.GetUserAccountPerson());
         acc.RemoveDuplicateBankAccounts();

         // Only bank accounts carrying a change action come back here. Each one becomes an
         // admin-addressed protocol entry showing its IBAN and BIC.
         var bankForm = acc.BankAccounts.GetChangedEntries(true);

         foreach (var ba in bankForm)
         {
            // Inserts and updates are both reported as a new bank account. Every other change
            // action is reported as a deletion.
            if (ba.DbChangeAction.IsIn(DbChangeAction.insert, DbChangeAction.update))
               protocol.AddProtocol("Neues Bankkonto",
                  "Neues Bankkonto\r\n" +
                  "Iban: " + ba.Iban + "\r\n" +
                  " Bic: " + ba.Bic,
                  "person.merge.bank", ProtocolRecipient.Admin);
            else
               protocol.AddProtocol("Bankkonto Löschen",
                  "Bankkonto Löschen\r\n" +
                  "Iban: " + ba.Iban + "\r\n" +
                  "Bic: " + ba.Bic,
                  "person.merge.bank", ProtocolRecipient.Admin);
         }

         // With no recorded difference nothing is flagged, mailed or audited, and the stored
         // account is returned as it was read.
         if (!protocol.Protocols.IsNullOrEmpty())
         {
            // The pending flag is set only on the object returned to the caller. No repository
            // save happens in this branch.
            existingAccount.HasPendingProfileChanges = true;

            var mergeContext = new LecturerAccountChangedMailContext
            {
               LecturerAccount = existingAccount,
               ChangedData = protocol.Protocols
            };

            // The request culture wins, falling back to the configured default culture.
            // DataContextId is the account's local id converted to Int64.
            var mail = new SendEmail
            {
               Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
               TemplateName = "lecturer_account_changed.tmpl",
               DataContext = mergeContext,
               DataContextType = typeof(LecturerAccountChangedMailContext),
               DataContextId = existingAccount.Id.LocalId.ToInt64()
            };

            // Sent through NotificationManager under the "info.lecturer.account.changed" key
            // rather than to a fixed address.
            NotificationManager.Notify("info.lecturer.account.changed", mail);

            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerAccountActions())
            {
               // Unlike the direct-save audit, this message carries the serialized protocols as
               // its body. Reviewers therefore see which values were submitted.
               ChatRepository.CreateSystemMessage(
                  DbContext,
                  request.Session?.UserAccountId ?? request.LecturerAccount.Id,
                  protocol.SerializeProtocols(),
                  "lecturer_account_change_requested", 
                  false, 
                  "InternalTownSquare", 
                  GlobalId.Empty);
            }
         }

         // Returns the stored state rather than the submitted values, so a client sees its changes
         // only after they have been applied.
         return new SetLecturerAccountResponse { LecturerAccount = existingAccount };

         #endregion
      }

      /// <summary>
      /// Admins skip the course check. Any other caller must appear among the course's lecturers,
      /// or ValidateCourseAccess throws before attendances are read.
      /// </summary>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public GetCourseAttendancesResponse Any(GetCourseAttendances request)
      {
         request.ThrowIfNull(nameof(request));
         request.CourseId.ThrowIfNull(nameof(request.CourseId));
         if (!request.HasRole(UserAccountRole.Admin))
         {
            ValidateCourseAccess(DbContext, request.CourseId, request.Session.UserAccountId);
         }

         return AttendanceRepository.GetCourseAttendances(DbContext, request.CourseId);
      }

      /// <summary>
      /// Course and date ids are required before the access check, which uses the same
      /// lecturer-membership rule as reading attendances.
      /// </summary>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public SaveCourseAttendanceResponse Any(SaveCourseAttendance request)
      {
         request.ThrowIfNull(nameof(request));
         request.CourseDateAttendances.ThrowIfNull(nameof(request.CourseDateAttendances));
         request.CourseDateAttendances.CourseId.ThrowIfNull(nameof(request.CourseDateAttendances.CourseId));
         request.CourseDateAttendances.CourseDateId.ThrowIfNull(nameof(request.CourseDateAttendances.CourseDateId));
         if (!request.HasRole(UserAccountRole.Admin))
         {
            ValidateCourseAccess(DbContext, request.CourseDateAttendances.CourseId, request.Session.UserAccountId);
         }

         // An empty or missing detail list returns an empty response at once: nothing is saved and
         // no audit message is written.
         if (request.CourseDateAttendances.AttendanceDetails.IsNullOrEmpty())
         {
            return new SaveCourseAttendanceResponse();
         }

         AttendanceRepository.SaveCourseAttendance(DbContext, request.CourseDateAttendances);
         if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerCourseActions())
         {
            // Attendance audits go to "InternalStaffDiscussion" tied to the course id. The actor
            // is GlobalId.Empty when there is no session.
            ChatRepository.CreateSystemMessage(
               DbContext,
               request.Session?.UserAccountId ?? GlobalId.Empty, 
               null, 
               "attendances_recorded", 
               false, 
               "InternalStaffDiscussion", 
               request.CourseDateAttendances.CourseId);
         }

         return new SaveCourseAttendanceResponse();
      }

      /// <summary>
      /// Requires a session user id but runs no course membership check. It passes 0 as the date
      /// id, whereas SaveCourseDateData passes a single date id when it rereads one date.
      /// </summary>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public GetCourseDateDataResponse Any(GetCourseDateData request)
      {
         request.ThrowIfNull(nameof(request));
         request.CourseId.ThrowIfEmpty(nameof(request.CourseId));
         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.ThrowIfEmpty(nameof(request.Session.UserAccountId));

         var dateData = CourseRepository.GetCourseDateData(
            DbContext,
            request.CourseId,
            0);

         return new GetCourseDateDataResponse
         {
            DateData = dateData
         };
      }

      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public SaveCourseDateDataResponse Any(SaveCourseDateData request)
      {
         request.ThrowIfNull(nameof(request));
         // Non-positive date ids are rejected with a plain Exception before any session or course
         // checks run.
         if (request.DateId <= 0)
         {
            throw new Exception("Missing DateId on request");
         }

         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.ThrowIfEmpty(nameof(request.Session.UserAccountId));
         request.CourseId.ThrowIfEmpty(nameof(request.CourseId));

         // The returned count decides the rest of the method. When it is zero or less, no audit,
         // mail or reread happens and an empty response is returned.
         var result = CourseRepository.SaveCourseDateData(
                        DbContext,
                        request.DateId, 
                        request.DateData);

         if (result > 0)
         {
            
            if (ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerCourseActions())
            {
               ChatRepository.CreateSystemMessage(
                  DbContext,
                  request.Session?.UserAccountId, 
                  null, 
                  "course_date_data_changed", 
                  false, 
                  "InternalStaffDiscussion", 
                  request.CourseId);
            }

            // Recipient setting: None sends nothing; NotificationRecipients uses only
            // NotificationManager; Hpm only mails the course staffer; All does both.
            if (ConfigurationManager.Settings.NotificationOptions.LecturerCourseDateNoteUpdateRecipients != PlanningUpdateRecipients.None)
            {
               // Single throws unless exactly one date comes back for the id. The date's start
               // date and start time fill the mail text.
               var date = CourseRepository.GetCourseDatesByIds(DbContext, new List<int> { request.DateId }).Single();
               // The subject carries the course's local id. The body embeds the start date as
               // dd.MM.yyyy, the start time as HH:mm and the "note" entry of the submitted date
               // data.
               var mailContext = new GeneralMailContext
               {
                  Subject = $"itm:PORTAL: Es wurde eine neue Notiz zu einem Kurstag von Kurs {request.CourseId.LocalId}" +
                  $" hinzugefügt",
                  Body = "Sehr geehrte Damen und Herren,\n\nfür den Kurstag am " +
                  $"{date.StartDate?.ToString("dd.MM.yyyy")} um {date.StartTime?.ToString("HH:mm")} Uhr für den Kurs {request.CourseId.LocalId}" +
                  $" wurde eine Notiz hinzugefügt:\n" +
                  $"{request.DateData["note"]}"
               };

               var mail = new SendEmail
               {
                  Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                  TemplateName = "general.tmpl",
                  DataContext = mailContext,
                  DataContextType = typeof(GeneralMailContext),
                  DataContextId = request.DateId,
                  DueDate = DateTime.Now
               };

               if (ConfigurationManager.Settings.NotificationOptions.LecturerCourseDateNoteUpdateRecipients
                  .IsIn(PlanningUpdateRecipients.All, PlanningUpdateRecipients.NotificationRecipients))
               {
                  NotificationManager.Notify("info.lecturer.datenote.update", mail);
               }

               if (ConfigurationManager.Settings.NotificationOptions.LecturerCourseDateNoteUpdateRecipients
                  .IsIn(PlanningUpdateRecipients.All, PlanningUpdateRecipients.Hpm))
               {
                  // The staffer address is looked up per course. A blank or whitespace result
                  // means the direct mail is skipped.
                  var hpmMailTo = CourseRepository.GetCourseStafferEMailByCourseId(DbContext, request.CourseId);
                  if (!string.IsNullOrWhiteSpace(hpmMailTo))
                  {
                     mailContext.MailTo = hpmMailTo;
                     AsyncEmailService.SendAsync(mail);
                  }
               }
            }

            // The data is reread for this one date after saving, so the response holds stored
            // values. If the date is missing from the result, the empty response below is
            // returned.
            var newData = CourseRepository.GetCourseDateData(
                                    DbContext,
                                    request.CourseId,
                                    request.DateId);

            if (!newData.IsNullOrEmpty() && newData.ContainsKey(request.DateId))
            {
               return new SaveCourseDateDataResponse
               {
                  DateData = newData[request.DateId]
               };
            }
         }

         return new SaveCourseDateDataResponse();
      }

      /// <summary>
      /// Gets the lectured course details for the logged in lecturer.
      /// </summary>
      /// <param name="request">The request.</param>
      /// <returns>GetLecturedCourseDetailsResponse.</returns>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public GetLecturedCourseDetailsResponse Any(GetLecturedCourseDetails request)
      {
         // The normalized person id is written back onto the session, and the later access check
         // and lookup use it.
         request.ThrowIfNull(nameof(request));
         request.CourseId.LocalId.ThrowIfNull(nameof(request.CourseId));
         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.LocalId.ThrowIfNull(nameof(request.Session.UserAccountId));
         request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);

         // The access check doubles as the lookup: it returns the course details it loaded, or
         // throws when the course is missing or the user is not one of its lecturers.
         var courseDetails = this.ValidateCourseAccess(DbContext, request.CourseId, request.Session.UserAccountId);

         return new GetLecturedCourseDetailsResponse
         {
            Course = courseDetails
         };
      }

      /// <summary>
      /// Gets all courses details for the logged in lecturer.
      /// </summary>
      /// <param name="request">The request.</param>
      /// <returns>GetLecturedCoursesResponse.</returns>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public GetLecturedCoursesResponse Any(GetLecturedCourses request)
      {
         request.ThrowIfNull(nameof(request));
         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.LocalId.ThrowIfNull(nameof(request.Session.UserAccountId));
         request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);
         // ExtraCourseConstraint is mapped to a SQL template name, which is null for PlanningWrite
         // and unknown values. The request itself is also handed to the repository.
         var sqlConstraint = GetCourseConstraintTemplateName(request.ExtraCourseConstraint);
         var courses = LecturerRepository.GetLecturedCourses(DbContext, request.Session.UserAccountId, sqlConstraint, request);

         return new GetLecturedCoursesResponse
         {
            Courses = courses
         };
      }

      /// <summary>
      /// Updates the (limited) lecturer planning data.
      /// </summary>
      /// <param name="request">The request.</param>
      /// <returns>UpdateLecturedCourseResponse.</returns>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public UpdateLecturedCourseResponse Any(UpdateLecturedCourse request)
      {
         request.ThrowIfNull(nameof(request));
         request.Course.ThrowIfNull("request.Course");
         request.Course.CourseId.ThrowIfNullOrEmpty("request.Course.CourseId");
         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.LocalId.ThrowIfNull(nameof(request.Session.UserAccountId));
         request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);

         // First the user must be a lecturer of the course. The lecturer's courses under the
         // PlanningReadOnly constraint are then loaded to decide whether an offer answer may be
         // recorded.
         ValidateCourseAccess(DbContext, request.Course.GlobalId, request.Session.UserAccountId);
         var courseAccessModeSqlConstraint = GetCourseConstraintTemplateName(CourseConstraint.PlanningReadOnly);
         var checkUserHadAccessToCourse = LecturerRepository.GetLecturedCourses(
            DbContext,
            request.Session.UserAccountId,
            courseAccessModeSqlConstraint,
            null);

         CoursePlanningMailResult mail;

         // If the course is among those read-only courses, OfferAccepted is cleared. The update
         // then runs without an offer answer, and the audit below is skipped because it requires a
         // non-null value.
         if (!checkUserHadAccessToCourse.IsNullOrEmpty() && checkUserHadAccessToCourse.Any(c => c.GlobalId.LocalId == request.Course.GlobalId.LocalId) && request.OfferAccepted != null)
         {
            request.OfferAccepted = null;
         }

         // The repository returns the mail header, body, staffer address and course id. The
         // notification and the final course reload below all draw on this result.
         mail = CourseRepository.UpdateLecturedCourse(
                                 DbContext,
                                 request);

         if (request.OfferAccepted != null && this.ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerPlanningActions())
         {
            ChatRepository.CreateSystemMessage(
               DbContext,
               request.Session?.UserAccountId,
               mail.Body, 
               "course_planning_accepted_offer", 
               false, 
               "InternalStaffDiscussion", 
               request.Course.GlobalId);
         }

         // Same recipient rule as date notes, except that the Hpm mail also requires a non-empty
         // HpmMailTo. DataContextId is the session user id as an int.
         var mailRecipient = this.ConfigurationManager.Settings.NotificationOptions.CoursePlanningUpdateMailRecipients;
         if (this.ConfigurationManager.Settings.NotificationOptions.CoursePlanningUpdateMailRecipients != PlanningUpdateRecipients.None)
         {
            var mailContext = new GeneralMailContext
            {
               MailTo = mail.HpmMailTo,
               Subject = mail.Header,
               Body = mail.Body
            };

            var sendEmail = new SendEmail
            {
               Culture = this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
               TemplateName = "general.tmpl",
               DataContext = mailContext,
               DataContextType = typeof(GeneralMailContext),
               DataContextId = request.Session.UserAccountId.ToInt(),
               DueDate = DateTime.Now
            };

            if (!string.IsNullOrEmpty(mail.HpmMailTo) && mailRecipient.IsIn(PlanningUpdateRecipients.Hpm, PlanningUpdateRecipients.All))
              this.AsyncEmailService.SendAsync(sendEmail);

            if (mailRecipient.IsIn(PlanningUpdateRecipients.NotificationRecipients, PlanningUpdateRecipients.All))              
               this.NotificationManager.Notify(
                  "lecturer.planning.update",
                  sendEmail);
         }

         // The course is reloaded by the id from the update result, so the response shows the
         // state after the update.
         var course = this.CourseRepository.GetCourseDetails(this.DbContext, mail.CourseId.LocalId);

         return new UpdateLecturedCourseResponse
         {
            Course = course
         };
      }

      /// <summary>
      /// Admins pick the lecturer through LecturerAccountId, and others are pinned to their session
      /// id, as with notifications. A missing id ends in ThrowIfNullOrEmpty.
      /// </summary>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public GetBillableCoursesResponse Any(GetBillableCourses request)
      {
         request.ThrowIfNull(nameof(request));
         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.LocalId.ThrowIfNull(nameof(request.Session.UserAccountId));
         var lecturerId = request.HasRole(UserAccountRole.Admin)
            ? request.LecturerAccountId ?? GlobalId.Empty
            : request.Session.UserAccountId;
         lecturerId.LocalId.ThrowIfNullOrEmpty();
         lecturerId = lecturerId.AssertGlobalPersonId(State.VendorId);

         var billableCourses = this.LecturerRepository.GetBillableCourses(
                                                      this.DbContext,
                                                      lecturerId,
                                                      request.CourseId,
                                                      true);
         // Report filters come from the first Report attachment of the response template. When
         // that yields null or empty, the request template is tried instead.
         var reportFilter = this.GetDynamicReportFilters("lecturer_billing_response.tmpl");
         if (reportFilter.IsNullOrEmpty())
            reportFilter = this.GetDynamicReportFilters("lecturer_billing_request.tmpl");

         return new GetBillableCoursesResponse
         {
            BillableCourses = billableCourses,
            DynamicReportData = reportFilter
         };
      }

      /// <summary>
      /// Builds a billing request from the stored billable course of the session lecturer. It may
      /// save a Confirmation, may bill at once, and mails the confirmation recipient and the
      /// lecturer.
      /// </summary>
      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public SubmitBillingRequestResponse Any(SubmitBillingRequest request)
      {
         request.ThrowIfNull(nameof(request));
         request.Session.ThrowIfNull(nameof(request.Session));
         request.Session.UserAccountId.LocalId.ThrowIfNull(nameof(request.Session.UserAccountId));
         request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);

         // The lecturer account is required for the bank details and the lecturer's mail address.
         // A missing account ends in NotFoundException.
         var lecturerAccount = this.LecturerRepository.GetLecturerAccountById(
                                                                          this.DbContext,
                                                                          request.Session.UserAccountId,
            null);
         if (lecturerAccount == null)
            throw new NotFoundException(
               "Kursleitung konnte nicht gefunden werden.");
         var billableCourses = this.LecturerRepository.GetBillableCourses(
                                                      this.DbContext,
                                                      request.Session.UserAccountId,
                                                      request.CourseId,
                                                      true);
         // Only the first billable course returned for the requested course id is processed.
         var billedCourse = billableCourses?.FirstOrDefault();

         // At least one submitted date is needed, even though only Budget mode uses the submitted
         // dates.
         if (request.BilledCourseDates.IsNullOrEmpty())
            throw new ArgumentException(
               "Es wurden keine Termine zur Abrechnung übertragen.");

         // A course that already has a date in Pending state cannot be submitted again until that
         // review is finished.
         if (billedCourse.BillableDates.Any(bd => bd.BillingState == BillingState.Pending))
            throw new ArgumentException(
               "Der Kurs hat bereits Termine zur Prüfung.");

         // In Budget mode the submitted dates replace the stored ones. In every other mode the
         // stored billable dates are billed, and all of them are marked pending.
         if (billedCourse.CourseBillingMode == CourseBillingMode.Budget)
         {
            billedCourse.BillableDates = request.BilledCourseDates;
         }

         #region Fill Datetime Information

         // Lesson time is the minutes from start to end minus the break. For example, 09:00–12:30
         // with a 30-minute break gives 210 − 30 = 180. If either time is missing, the result is 0
         // minus the break.
         billedCourse.BillableDates.ForEach(bd =>
         {
            // state
            bd.BillingState = BillingState.Pending;

            // unit count
            bd.LessonTime = (short)(bd.EndDate.HasValue && bd.StartDate.HasValue ? bd.EndDate.Value.Subtract(bd.StartDate.Value).TotalMinutes : 0) - bd.BreakTime;
            // Units are lesson minutes divided by minutes per unit, rounded to five decimals:
            // 180/45 = 4, 100/45 = 2.22222. Without a positive unit length, LessonUnits is left as
            // it was.
            if (billedCourse.LecturerAssignment?.MinutesPerUnitCount > 0)
            {
               bd.LessonUnits = Math.Round((bd.LessonTime ?? 0) 
                                         / ((double)billedCourse.LecturerAssignment.MinutesPerUnitCount), 5);
            }
         });

         // Sorting by start date makes the first and last entries the bounds of the billing period
         // used in the mails.
         billedCourse.BillableDates = billedCourse.BillableDates.OrderBy(bd => bd.StartDate).ToList();

         #endregion

         // Without a lecturer assignment id or any dates, nothing is saved or mailed and an empty
         // response is returned.
         if ((billedCourse.LecturerAssignmentId > 0) && !billedCourse.BillableDates.IsNullOrEmpty())
         {
            var courseNumber = billedCourse.Course?.CourseNumber;
            billedCourse.LecturerId = request.Session.UserAccountId;
            // When no confirmation is created, the mails carry the literal token "Mail".
            var tempToken = "Mail";
            // A confirmation is stored only in ConfirmAndMail or Both mode. BillNow and other
            // modes skip it.
            if (this.ConfigurationManager.Settings.LecturerAccountOptions.BillingMode == BillingMode.ConfirmAndMail || 
               this.ConfigurationManager.Settings.LecturerAccountOptions.BillingMode == BillingMode.Both)
            {
               // Ohne Kurs, da der Link sonst zu lang wird.
               var x = billedCourse.Course;
               // Course is nulled only for the ToJson call and restored afterwards. When the
               // confirmation is read back, EnhanceDataBillableCourse reloads the course details
               // by CourseId.
               billedCourse.Course = null;
               // The confirmation starts Pending, expires 18 months after creation, uses a new
               // GUID as its token and is keyed by the lecturer assignment id.
               var confirmation = new Confirmation
               {
                  CreatedAt = DateTime.Now,
                  DataContext = billedCourse.ToJson(),
                  DataContextId = billedCourse.LecturerAssignmentId.ToString(),
                  ExpiresAt = DateTime.Now.AddMonths(18),
                  State = ConfirmationState.Pending,
                  Token = Guid.NewGuid().ToString(),
                  Note = request.InternalNote,
                  DataContextType = ConfirmationContextType.BillableCourse
               };
               tempToken = confirmation.Token;
               this.ConfirmationRepository.SaveConfirmation(this.DbContext, confirmation);
               billedCourse.Course = x;
            }

            // Billing runs immediately only in BillNow mode, and with false as its flag. In every
            // other mode billingresult stays null in the mails.
            var billingresult = this.ConfigurationManager.Settings.LecturerAccountOptions.BillingMode == BillingMode.BillNow ? this.LecturerRepository.PerformBilling(this.DbContext, billedCourse, false) : null;

            // Because the dates were sorted, these are the earliest and latest start dates. When
            // they are equal, BillingTo stays unset in both mails.
            var billingFrom = billedCourse.BillableDates.Select(d => d.StartDate).FirstOrDefault();
            var billingTo = billedCourse.BillableDates.Select(d => d.StartDate).LastOrDefault();
            var submittedAt = DateTime.Now;
            // The default is the bank account with the lowest SortIndex. A positive BankAccountId
            // that matches an account's Id, compared as a string, overrides it.
            var defaultBank = lecturerAccount.BankAccounts?.OrderBy(b => b.SortIndex)?.FirstOrDefault();
            if (request.BankAccountId.GetValueOrDefault(0) > 0 && !lecturerAccount.BankAccounts.IsNullOrEmpty() && lecturerAccount.BankAccounts.Any(b => b.Id == request.BankAccountId.Value.ToString()))
            {
               defaultBank = lecturerAccount.BankAccounts.FirstOrDefault(b => b.Id == request.BankAccountId.Value.ToString());
            }

            // Mail to CYVIVAN
            if (!string.IsNullOrEmpty(billedCourse.ConfirmationRecipient))
            {
               // Sent only when the billable course names a confirmation recipient. It uses its
               // own template but the same data as the lecturer mail.
               var context = new BillingRequestMailContext
               {
                  MailTo = billedCourse.ConfirmationRecipient,
                  CourseId = billedCourse.CourseId,
                  CourseNumber = courseNumber,
                  BillableDates = billedCourse.BillableDates,
                  BillingFrom = billingFrom.Value.ToString("dd.MM.yy"),
                  Lecturer = lecturerAccount.GetUserAccountPerson(),
                  SubmittedAt = submittedAt,
                  ConfirmationToken = tempToken,
                  DynamicReportData = request.DynamicReportData,
                  InternalNote = request.InternalNote,
                  LecturerBank = defaultBank,
                  LecturerAssignmentFees = billedCourse?.LecturerAssignment?.Fees,
                  BillingResult = billingresult,
                  BillableCourse = billedCourse
               };
               if (!billingFrom.Value.Equals(billingTo.Value))
               {
                  context.BillingTo = billingTo.Value.ToString("dd.MM.yy");
               }

               var sendEmail = new SendEmail
               {
                  Culture = this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                  TemplateName = "lecturer_billing_request_cyvivan.tmpl",
                  DataContext = context,
                  DataContextType = typeof(BillingRequestMailContext),
                  DataContextId = billedCourse.LecturerAssignmentId,
                  DueDate = DateTime.Now
               };

               this.AsyncEmailService.SendAsync(sendEmail);
            }

            // Mail to Dozenten
            var template = new BillingRequestMailContext
            {
               MailTo = lecturerAccount.GetUserAccountPerson().GetFirstEmail(),
               CourseId = billedCourse.CourseId,
               CourseNumber = courseNumber,
               BillableDates = billedCourse.BillableDates,
               BillingFrom = billingFrom.Value.ToString("dd.MM.yy"),
               Lecturer = lecturerAccount.GetUserAccountPerson(),
               SubmittedAt = submittedAt,
               ConfirmationToken = tempToken,
               DynamicReportData = request.DynamicReportData,
               InternalNote = request.InternalNote,
               LecturerBank = defaultBank,
               LecturerAssignmentFees = billedCourse?.LecturerAssignment?.Fees,
               BillingResult = billingresult,
               BillableCourse = billedCourse
            };
            // The lecturer mail goes to the first email of the account's person. It is sent in
            // every case that reaches this branch, whether or not a confirmation or billing took
            // place.
            if (!billingFrom.Value.Equals(billingTo.Value))
            {
               template.BillingTo = billingTo.Value.ToString("dd.MM.yy");
            }

            var lecturerMail = new SendEmail
            {
               Culture = this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
               TemplateName = "lecturer_billing_request.tmpl",
               DataContext = template,
               DataContextType = typeof(BillingRequestMailContext),
               DataContextId = billedCourse.LecturerAssignmentId,
               DueDate = DateTime.Now
            };

            this.AsyncEmailService.SendAsync(lecturerMail);
         }

         return new SubmitBillingRequestResponse();
      }

      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public GetConfirmationResponse Any(GetConfirmation request)
      {
         request.ThrowIfNull(nameof(request));
         request.Token.ThrowIfNullOrEmpty(nameof(request.Token));

         // The type check means a token of a different kind yields NotFoundException, never a
         // confirmation of another type.
         var confirmation = this.ConfirmationRepository.GetConfirmationByToken(this.DbContext, request.Token);
         if (confirmation == null || confirmation.DataContextType != request.DataContextType)
            throw new NotFoundException($"Bestätigung '{request.Token}' nicht gefunden.");

         // For billable courses, DataContext is re-serialized with the current course details
         // attached to the returned object.
         if (confirmation.DataContextType == ConfirmationContextType.BillableCourse)
            this.EnhanceDataBillableCourse(this.DbContext, confirmation);

         return new GetConfirmationResponse
         {
            Confirmation = confirmation
         };
      }

      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer, UserAccountRole.Admin)]
      public GetConfirmationsResponse Any(GetConfirmationsRequest request)
      {
         request.ThrowIfNull(nameof(request));
         request.Session.UserAccountId.LocalId.ThrowIfNull(nameof(request.Session.UserAccountId));

         // Lecturers see their own confirmations; staff those of the courses, of their own courses or of the lecturer.
         List<Confirmation> confirmations;
         // Callers with neither Branch nor Admin see their own confirmations. Otherwise, explicit
         // CourseIds win, then a Branch user's staffer courses unless IgnoreStaffer is set.
         // Everything else, including admins without course ids, falls to LecturerAccountId.
         if (!request.HasRole(UserAccountRole.Branch) && !request.HasRole(UserAccountRole.Admin))
            confirmations = this.ConfirmationRepository.GetBillingConfirmationsByLecturerId(this.DbContext, request.Session.UserAccountId, request.ConfirmationStates);
         else if (!request.CourseIds.IsNullOrEmpty())
            confirmations = this.ConfirmationRepository.GetBillingConfirmationsByCourseIds(this.DbContext, request.CourseIds, request.ConfirmationStates);
         else if (request.HasRole(UserAccountRole.Branch) && !request.IgnoreStaffer)
            confirmations = this.ConfirmationRepository.GetBillingConfirmationsByStaffer(this.DbContext, request.Session.UserAccountId, request.ConfirmationStates);
         else
            confirmations = this.ConfirmationRepository.GetBillingConfirmationsByLecturerId(this.DbContext, request.LecturerAccountId, request.ConfirmationStates);

         // Page numbers are zero-based and default to 0, with 20 per page. For example, page 2 of
         // 45 confirmations skips 40 and returns 5 items. If the skip reaches the total, Content
         // is left unset.
         var res = new GetConfirmationsResponse
         {
            TotalElements = confirmations.Count,
            PageNumber = request.PageNumber.GetValueOrDefault(0),
            PageSize = request.PageSize.GetValueOrDefault(20)
         };
         var skip = res.PageSize * res.PageNumber;
         if (skip < res.TotalElements)
         {
            res.Content = confirmations.Skip(skip).Take(res.PageSize).ToList();
            res.Elements = res.Content.Count;
         }
         return res;
      }

      [RequireDbFilter]
      [AuthenticateUserAccount(false, UserAccountRole.Branch, UserAccountRole.Admin)]
      public UpdateConfirmationStateResponse Any(UpdateConfirmationState request)
      {
         request.ThrowIfNull(nameof(request));
         request.Token.ThrowIfNullOrEmpty(nameof(request.Token));

         // Confirm applies the requested state. A null Note keeps the existing note, and
         // ConfirmedBy records the session user name before the confirmation is saved again.
         var confirmation = this.ConfirmationRepository.Confirm(this.DbContext, request.Token, request.ConfirmationState);
         confirmation.Note = request.Note ?? confirmation.Note;
         confirmation.ConfirmedBy = request.Session.UserName;
         this.ConfirmationRepository.SaveConfirmation(this.DbContext, confirmation);

         return new UpdateConfirmationStateResponse();
      }

      /// <summary>
      /// Accepts the billing request of the token (the link of the billing request mail): bills the course where the
      /// billing mode executes on confirmation and mails the response to the lecturer.
      /// </summary>
      [RequireDbFilter]
      [LogRequest]
      public ConfirmPartialBillingRequestResponse Any(ConfirmPartialBillingRequest request)
      {
         request.ThrowIfNull(nameof(request));
         request.Token.ThrowIfNullOrEmpty(nameof(request.Token));

         // Only billable-course confirmations are accepted; any other type, or an unknown token,
         // yields NotFoundException.
         var confirmation = this.ConfirmationRepository.GetConfirmationByToken(this.DbContext, request.Token);
         if (confirmation == null || confirmation.DataContextType != ConfirmationContextType.BillableCourse)
            throw new NotFoundException($"Bestätigung '{request.Token}' nicht gefunden.");

         // The state is set to Accepted before billing, and the course is rebuilt with current
         // course details from the stored JSON.
         confirmation = this.ConfirmationRepository.Confirm(this.DbContext, request.Token, ConfirmationState.Accepted);
         var billedCourse = this.EnhanceDataBillableCourse(this.DbContext, confirmation);

         var billingMode = this.ConfigurationManager.Settings.LecturerAccountOptions.BillingMode;
         // Billing is executed in ConfirmAndExecute or Both mode. PerformBilling is called in
         // every case, with this flag passed through.
         var executeBilling = billingMode == BillingMode.ConfirmAndExecute || billingMode == BillingMode.Both;
         var billingResult = this.LecturerRepository.PerformBilling(this.DbContext, billedCourse, executeBilling);

         // The lecturer comes from the LecturerId stored in the confirmation's course, which
         // SubmitBillingRequest set to the submitting session user.
         var lecturer = this.LecturerRepository.GetLecturerAccountById(this.DbContext, billedCourse.LecturerId, null).GetUserAccountPerson();
         var billingFrom = billedCourse.BillableDates.Select(d => d.StartDate).FirstOrDefault();
         var billingTo = billedCourse.BillableDates.Select(d => d.StartDate).LastOrDefault();
         // BillingTo is null when the period is one date. SubmittedAt is the confirmation's
         // creation time, and the result of the confirmation is reported back to the lecturer.
         var context = new BillingRequestMailContext
         {
            MailTo = lecturer.GetFirstEmail(),
            CourseId = billedCourse.CourseId,
            CourseNumber = billedCourse.Course?.CourseNumber,
            BillableDates = billedCourse.BillableDates,
            BillingFrom = billingFrom?.ToString("dd.MM.yy"),
            BillingTo = billingTo.Equals(billingFrom) ? null : billingTo?.ToString("dd.MM.yy"),
            Lecturer = lecturer,
            SubmittedAt = confirmation.CreatedAt,
            ConfirmationToken = confirmation.Token,
            ConfirmationState = confirmation.State.ToString(),
            ConfirmationNote = confirmation.Note,
            LecturerAssignmentFees = billedCourse.LecturerAssignment?.Fees,
            BillingResult = billingResult,
            BillingExecuted = executeBilling,
            BillableCourse = billedCourse
         };

         this.AsyncEmailService.SendAsync(new SendEmail
         {
            Culture = this.ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
            TemplateName = MailTemplateNames.LecturerBillingResponse,
            DataContext = context,
            DataContextType = typeof(BillingRequestMailContext),
            DataContextId = billedCourse.LecturerAssignmentId,
            DueDate = DateTime.Now
         });

         return new ConfirmPartialBillingRequestResponse();
      }

      /// <summary>
      /// Saves an image of the lecturer's own account (legacy form of <see cref="SaveImage"/>).
      /// </summary>
      [RequireDbFilter]
      [LogRequest]
      [AuthenticateUserAccount(false, UserAccountRole.Lecturer)]
      public SaveImageResponse Any(SaveLecturerImage request)
      {
         request.ThrowIfNull(nameof(request));
         request.ImageContainer.ThrowIfNull(nameof(request.ImageContainer));
         // Owner type is forced to Lecturer, and the owner id comes from the session rather than
         // the request.
         request.ImageContainer.OwnerType = OwnerType.Lecturer;

         // The work is delegated to ImageService resolved from the container. The using block
         // disposes it after the call.
         using (var imageService = this.TryResolve<ImageService>())
         {
            return imageService.Any(new SaveImage
            {
               OwnerId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId),
               ImageContainer = request.ImageContainer
            });
         }
      }

      /// <summary>
      /// Deserializes the course from the confirmation, attaches current course details and
      /// re-serializes it into DataContext on the in-memory confirmation; nothing is saved here. On
      /// an exception the error is logged, and the course as far as it got, possibly null, is
      /// returned.
      /// </summary>
      private BillableCourse EnhanceDataBillableCourse(IOrmLiteDbContext dbContext, Confirmation confirmation)
      {
         if (!string.IsNullOrEmpty(confirmation?.DataContext))
         {
            BillableCourse course = null;

            try
            {
               course = confirmation.DataContext.FromJson<BillableCourse>();
               course.Course = this.CourseRepository.GetCourseDetails(dbContext, course.CourseId.LocalId);
               confirmation.DataContext = course.ToJson();
            }
            catch (Exception e)
            {
               log.Error("Error during enhancing of BillableCourse.", e);
            }

            return course;
         }

         return null;
      }

      /// <summary>
      /// Membership compares only the local parts of the user id and the lecturer ids. A missing
      /// course and a missing membership both throw a plain Exception.
      /// </summary>
      private CourseDetails ValidateCourseAccess(IOrmLiteDbContext dbContext, GlobalId courseId, GlobalId userAccountId)
      {
         var courseDetails = this.CourseRepository.GetCourseDetails(this.DbContext, courseId.LocalId);
         if (courseDetails == null)
         {
            throw new Exception("Kurs konnte nicht gefunden werden.");
         }

         if (courseDetails.Lecturers.IsNullOrEmpty() || !courseDetails.Lecturers.Any(l => userAccountId.LocalId.Equals(l.Id.LocalId)))
         {
            throw new Exception("Der Kurs wurde gefunden, jedoch besteht kein Zugriff auf diesen Kurs.");
         }

         return courseDetails;
      }

      /// <summary>
      /// Maps a constraint to a repository template name. PlanningWrite and any unlisted value
      /// return null.
      /// </summary>
      private string GetCourseConstraintTemplateName(CourseConstraint courseConstraint)
      {
         switch (courseConstraint)
         {
            case CourseConstraint.PlanningWrite: return null;
            case CourseConstraint.Planning: return "CourseConstraint";
            case CourseConstraint.All: return "CourseConstraintAll";
            case CourseConstraint.PlanningPersonalLecturer: return "CourseConstraintPlanning";
            case CourseConstraint.PlanningReadOnly: return "CourseConstraintPlanningReadOnly";
            default: return null;
         }
      }

      /// <summary>
      /// Reads the de-DE version of the template and returns the DynamicReportData of its first
      /// Report attachment. The result is null when the template, its attachments or such an
      /// attachment is missing.
      /// </summary>
      private List<InternalReportFilter> GetDynamicReportFilters(string templateName)
      {
         return this.ConfigurationManager.MailTemplates.GetRawTemplate(templateName, "de-DE")?
                                        .AttachmentsTemplates?
                                        .FirstOrDefault(att => att.Type == AttachmentType.Report)?
                                        .DynamicReportData;
      }
   }
}

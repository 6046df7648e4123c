/*
 * Handles user account requests: reading and deleting accounts, saving account changes,
 * notifications, course dates, profile images, invoice documents, online access checks and
 * uploaded attachments. Each endpoint checks its request, passes data access to repositories
 * through the shared DbContext, and wraps the result in a response object. SetUserAccount and
 * SetUserAccountOneWay both lead into setUserAccount. That method replaces temporary ids, merges
 * with the stored account, warns about likely duplicate persons, saves newsletter agreements,
 * persists the account and clears change flags before returning. Deletion and attachment upload
 * also send templated emails through NotificationManager or the asynchronous email sender.
 */
#region Using Directives

using System;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.Web;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Data;
using ServiceStack.FluentValidation;
using ServiceStack.IO;
using ServiceStack.Messaging;
using ServiceStack.Model;
using ServiceStack.OrmLite;
using ServiceStack.Text;
using ServiceStack.Web;
using ServiceStack.Auth;
using ServiceStack.Logging;

#endregion Using Directives

namespace cyvivan.Connect.ServiceInterface
{
    public class UserAccountService : ServiceBase
    {
        /// <summary>
        /// Collaborators are public settable properties, which ServiceStack's container fills by
        /// property injection. Every repository call below receives the DbContext that this service
        /// provides.
        /// </summary>
        public IUserAccountRepository UserAccountRepository { get; set;}

        public SearchHelper SearchHelper { get; set;}

        /// <summary>
        /// Used only by setUserAccount: temporary ids are replaced before the account is processed
        /// and saved again after it is persisted.
        /// </summary>
        public TmpIdsRepository TmpIdsRepository { get; set; }

        public NewsletterService NewsletterService { get; set;}

        public IConfirmationRepository ConfirmationRepository { get; set;}

        public IAttachmentService AttachmentService { get; set; }

        public IOrderRepository OrderRepository { get; set; }

        public ICourseRepository CourseRepository { get; set; }

        /// <summary>
        /// Sends the user-facing deletion mail. Admin-facing mails go through NotificationManager
        /// instead.
        /// </summary>
        public IAsyncEmailSender AsyncEmailService { get; set; }

        public UserAccountService()
        {
            log.Debug("UserAccountService created.");
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public GetInvoiceDocumentResponse Any(GetInvoiceDocument request)
        {
            // UserAccountId must be non-empty and InternalRegistrationId non-null before the
            // ownership lookup can run.
            request.ThrowIfNull("request");
            request.UserAccountId.ThrowIfEmpty("UserAccountId");
            request.InternalRegistrationId.ThrowIfNull("InternalRegistrationId");

            // Ownership is computed for every caller, but it only decides the outcome for callers
            // without the Admin role. Admins get the document even for registrations they do not
            // own.
            var isOwner = this.OrderRepository.CanAccessRegistration(DbContext, request.UserAccountId, request.InternalRegistrationId);

            if (!request.HasRole(UserAccountRole.Admin)
             && !isOwner)
            {
                // A non-admin caller whose account has no access to the registration gets an
                // exception, and no document is loaded.
                throw new Exception("User hat keine Anmeldung unter der InternalId");
            }

            return new GetInvoiceDocumentResponse()
            {
                DocumentFile = UserAccountRepository.GetInvoiceDocument(DbContext, request.InternalRegistrationId)
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public GetOnlineAccessResponse Any(GetOnlineAccess request)
        {
            request.ThrowIfNull("request");

            // A null or empty list of course registration containers is rejected before the
            // repository is asked for online access data.
            if (request.CourseRegistrationContainers.IsNullOrEmpty())
            {
                throw new Exception("Es wurden keine Anmeldungen zur Prüfung übergeben.");
            }

            var onlineAccessInfos = CourseRepository.GetOnlineAccessInfos(DbContext, request.CourseRegistrationContainers);

            return new GetOnlineAccessResponse()
            {
                OnlineAccessInfos = onlineAccessInfos
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Partner,
                UserAccountRole.Admin,
                UserAccountRole.Functionary
            })]
        public GetUserAccountResponse Any(GetUserAccount request)
        {
            request.ThrowIfNull("request");
            request.UserAccountId.ThrowIfEmpty("UserAccountId");

            // Loads the account by the id given in the request. Which ids a caller may ask for is
            // left to the authentication attribute and the repository.
            var result = UserAccountRepository.GetUserAccountById(DbContext, request.UserAccountId);

            result.FixSortOrder();

            return new GetUserAccountResponse()
            {
                UserAccount = result
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Partner,
                UserAccountRole.Admin,
                UserAccountRole.Functionary
            })]
        public DeleteUserAccountResponse Any(DeleteUserAccount request)
        {
            request.ThrowIfNull("request");
            request.UserAccountId.ThrowIfEmpty("UserAccountId");

            // The account and its person are read before any deletion, because the mail context
            // needs the name, login and number after the stored account may be gone.
            var userAccount = UserAccountRepository.GetUserAccountById(DbContext, request.UserAccountId);
            var userAccountPerson = userAccount.GetUserAccountPerson();

            // PersonNumber falls back to the id's LocalId when the person has no number of its
            // own. DeletedWeblogin tells the mail templates whether the login was really removed,
            // using the same setting that guards the delete below.
            var deleteUserAccountMailContext = new DeleteUserAccountMailContext
            {
                MailTo = userAccount.UserName,
                UserEmail = userAccount.UserName,
                UserFirstName = userAccountPerson.FirstName,
                UserLastName = userAccountPerson.LastName,
                PersonNumber = userAccountPerson.Number ?? request.UserAccountId.LocalId,
                DeletedWeblogin = !ConfigurationManager.Settings.UserAccountOptions.IgnoreWebloginDeletion
            };

            // When IgnoreWebloginDeletion is set, the account stays in the database, but both
            // mails below are still sent.
            if (!ConfigurationManager.Settings.UserAccountOptions.IgnoreWebloginDeletion)
            {
                UserAccountRepository.DeleteUserAccountById(DbContext, request.UserAccountId);
            }


            // The summary notification always uses the default culture, while the user's copy
            // below prefers the request's culture.
            NotificationManager.Notify(
                key: "success.useraccount.delete.summary",
                mail: new SendEmail
                {
                    Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "request_user_delete.tmpl",
                    DataContext = deleteUserAccountMailContext,
                    DataContextType = typeof(DeleteUserAccountMailContext)
                });

            // DataContextId is the numeric form of the account's LocalId. The response below
            // carries no data, so success is signalled only by the absence of an exception.
            AsyncEmailService.SendAsync(new SendEmail
            {
                Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "request_user_delete_user.tmpl",
                DataContext = deleteUserAccountMailContext,
                DataContextType = typeof(DeleteUserAccountMailContext),
                DataContextId = request.UserAccountId.LocalId.ToInt()
            });

            return new DeleteUserAccountResponse
            {
            };
        }

        [RequireDbFilter]
        [LogRequest]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public SetUserAccountResponse Any(SetUserAccount request)
        {
            request.ThrowIfNull("request");
            request.UserAccount.ThrowIfNull("request.UserAccount");

            // Only admins may remove discount details or a date of birth through this save.
            var isAdmin = request.HasRole(UserAccountRole.Admin);
            
            // For callers with the User role, RequiredLogin is the submitted account's UserName
            // and is passed to the lookup of the stored account. Callers without that role pass an
            // empty string.
            return this.setUserAccount(request.UserAccount, 
                new SetAccountOptions {
                    AllowDeleteOfDiscountDetails = isAdmin,
                    AllowDeleteOfDateOfBirth = isAdmin,
                    RequiredLogin = request.HasRole(UserAccountRole.User) ? request.UserAccount?.UserName : string.Empty
                });
        }

        /// <summary>
        /// Same logic as SetUserAccount, but it uses WaitForDbRequestFilter instead of
        /// RequireDbFilter, and authentication is optional.
        /// </summary>
        [WaitForDbRequestFilter]
        [LogRequest]
        [AuthenticateUserAccount(
            isOptional: true,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public SetUserAccountResponse Any(SetUserAccountOneWay request)
        {
            request.ThrowIfNull("request");
            request.UserAccount.ThrowIfNull("request.UserAccount");

            var isAdmin = request.HasRole(UserAccountRole.Admin);
            
            return this.setUserAccount(request.UserAccount, 
                new SetAccountOptions {
                    AllowDeleteOfDiscountDetails = isAdmin,
                    AllowDeleteOfDateOfBirth = isAdmin,
                    RequiredLogin = request.HasRole(UserAccountRole.User) ? request.UserAccount?.UserName : string.Empty
                });
        }

        /// <summary>
        /// Saves an account. The order matters: ids are resolved first, then flags are adjusted,
        /// the stored state is merged, the account is persisted, notifications are sent, and
        /// finally pending flags are cleared on the object that is returned.
        /// </summary>
        private SetUserAccountResponse setUserAccount(UserAccount user, SetAccountOptions options)
        {
            // Temporary ids must be replaced first, so that the lookup, the duplicate search and
            // the save all work with real ids.
            this.TmpIdsRepository.ReplaceTmpIds(user);

            // Called with none as the new action and IsCompletedAction as the selector, so actions
            // already marked completed are reset before the account is saved.
            user.SetDbChangeAction(
                true,
                x => DbChangeAction.none,
                x => x.IsCompletedAction()
            );

            // The Where is evaluated lazily when ExecAll enumerates it. Each person marked for
            // anonymization passes the same flag to its contact information, so the contact data
            // is handled along with the person.
            var personsToMarkForAnonymisiation = user.PersonList
                .Where(p => ((ITrackChanges)p).DbChangeAction == DbChangeAction.MarkForAnonymization);

            personsToMarkForAnonymisiation.ExecAll(p => {
                p.ContactInformation.SetDbChangeAction(false, x => DbChangeAction.MarkForAnonymization, null);
            });

            // Loads the stored account, limited to RequiredLogin when one was given. Its contact
            // values are then merged into the incoming account.
            var existingUser = this.UserAccountRepository.GetUserAccountById(DbContext, user.Id, options?.RequiredLogin);

            user.MergeContactValues(existingUser);

            // ToList takes a snapshot of the new persons before the search loop runs.
            foreach( var newPerson in user.PersonList
                .Where(x => x.IsNew())
                .ToList()
            ) {
                // A null search result means no candidate was found, so the person is skipped.
                var result = SearchHelper.SearchPerson(DbContext, newPerson, user.Id);

                if (result is null)
                    continue;

                // Uses FindPersonWarningThreshold when it is set, otherwise FindPersonThreshold.
                // For example, with no warning threshold, a FindPersonThreshold of 0.8 and a
                // confidence of 0.85, the warning is raised.
                if (result.Confidence >= (ConfigurationManager.Settings.SearchOptions.FindPersonWarningThreshold ?? ConfigurationManager.Settings.SearchOptions.FindPersonThreshold))
                {
                    // Only a notification is raised. The person is still saved, so a duplicate
                    // never blocks the save.
                    NotificationManager.Notify(
                        key: "warn.useraccount.createPerson.potentialDuplicate",
                        title: Localization.Booking.DuplicateWarningHeader,
                        body: Localization.Booking.DuplicateWarningBody.Fmt(
                            newPerson,
                            result.Person)
                    );
                }
            }

            // If saving newsletter agreements fails, the error is logged and swallowed, so the
            // account itself is still persisted.
            try {
                NewsletterService.SaveAgreements(DbContext, user);
            }
            catch(Exception ex)
            {
                log.Error($"Fehler bei Speichern der Agreements im Benutzerprofil", ex);
            }

            UserAccountRepository.SetUserAccount(DbContext, user, options);

            // Runs after the account is persisted, so the temporary-id mappings are saved for the
            // ids the save produced.
            TmpIdsRepository.SaveTmpIds(user);

            // Because of the && short-circuit, ConcatChangedRoutingKeys is only called when change
            // notifications are enabled. It must report changes and return a key suffix before any
            // mail is built.
            if (ConfigurationManager.Settings.NotificationOptions.EnableUserAccountChangedNotification
             && user.ConcatChangedRoutingKeys(out var userAccountChangedActionName)
            ) {
                // The suffix is appended to a fixed prefix. A suffix of ".email" would give
                // "setuseraccount.useraccount.changed.email".
                userAccountChangedActionName = "setuseraccount.useraccount.changed" + userAccountChangedActionName;

                var mail = new SendEmail(){
                    Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "useraccount_changed_log.tmpl",
                    DataContext = user.CreateUserAccountChangedMailContext(userAccountChangedActionName),
                    DataContextType = typeof(UserAccountChangedMailContext),
                    DataContextId = user.Id.ToInt()
                };

                NotificationManager.Notify(userAccountChangedActionName, Localization.Booking.BookingCompleteHeader, "User Account changed", mail);
            }

            // After the save, pending change actions are reset to none, so the returned account no
            // longer shows them as outstanding.
            user.SetDbChangeAction(
                true,
                x => DbChangeAction.none,
                x => x.IsPendingAction()
            );

            // Duplicate bank accounts are removed only from the returned object, after the
            // database save has already run.
            user.RemoveDuplicateBankAccounts();

            return new SetUserAccountResponse()
            {
                UserAccount = user
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public GetUserAccountNotificationsResponse Any(GetUserAccountNotifications request)
        {
            request.UserAccountId.ThrowIfEmpty(nameof(request.UserAccountId));
            // The id is normalised through AssertGlobalPersonId with the current VendorId before
            // it reaches the repository.
            request.UserAccountId = request.UserAccountId.AssertGlobalPersonId(State.VendorId);

            var notifications = UserAccountRepository.GetUserAccountNotifications(DbContext, request.UserAccountId);

            return new GetUserAccountNotificationsResponse()
            {
                Notifications = notifications,
            };
        }

        [Obsolete("Currently not in use. HB parses orders from get-order-call manually. => Will be removed!")]
        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public GetUserAccountCourseDatesResponse Any(GetUserAccountCourseDates request)
        {
            // The session's account id is used, not an id from the request, so callers only see
            // their own course dates.
            request.Session.UserAccountId = request.Session.UserAccountId.AssertGlobalPersonId(State.VendorId);

            var courseDates = UserAccountRepository.GetUserAccountCourseDates(DbContext, request.Session.UserAccountId);

            return new GetUserAccountCourseDatesResponse()
            {
                CourseDates = courseDates,
            };
        }

        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public GetUserAccountProfileImageResponse Any(GetUserAccountProfileImage request)
        {
            // A session and a non-empty id are required, and the id is normalised for the vendor.
            // The repository builds the response object directly.
            request.Session.ThrowIfNull();
            request.UserAccountId.ThrowIfEmpty("UserAccountId");
            request.UserAccountId = request.UserAccountId.AssertGlobalPersonId(State.VendorId);

            return UserAccountRepository.GetUserAccountProfileImage(DbContext, request.UserAccountId);
        }  
            
        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public SetUserAccountProfileImageResponse Any(SetUserAccountProfileImage request)
        {
            request.Session.ThrowIfNull();
            request.UserAccountId.ThrowIfEmpty("UserAccountId");
            request.UserAccountId = request.UserAccountId.AssertGlobalPersonId(State.VendorId); 

            // When the raw bytes are empty but ImageData64 is filled, the bytes are decoded from
            // base64 before scaling.
            if (request.ImageData.IsNullOrEmpty() && !string.IsNullOrEmpty(request.ImageData64))
            {
                // Old api  body
                request.ImageData = Convert.FromBase64String(request.ImageData64);
            }

            if (!request.ImageData.IsNullOrEmpty())
            {
                // The image is scaled down to fit 512 by 512, and forced square when the
                // configured cropping mode is Squared. Both the byte and the base64 form are then
                // taken from the container, so they stay consistent.
                var imageContainer = new ImageContainer
                {
                    ImageData = request.ImageData
                };

                ImageHelper.ScaleDownImage(
                    imageContainer,
                    512, 512,
                    forceSquared: ConfigurationManager.Settings.UserAccountOptions.ProfileImageCroppingMode
                        == ImageCroppingMode.Squared);

                request.ImageData = imageContainer.ImageData;
                request.ImageData64 = imageContainer.ImageData64;
            }

            // The repository is called even when there is no image data, with ImageData and
            // ImageData64 as they arrived.
            UserAccountRepository.SetUserAccountProfileImage(DbContext, request);

            // The response returns the scaled image as base64 together with the description and
            // URL that were received.
            return new SetUserAccountProfileImageResponse()
            {
                ImageData = request.ImageData64,
                ImageDescription = request.ImageDescription,
                ImageUrl = request.ImageUrl
            };
        }
    
        [RequireDbFilter]
        [AuthenticateUserAccount(
            isOptional: false,
            roles: new[] {
                UserAccountRole.User,
                UserAccountRole.Admin
            })]
        public AddAttachmentResponse Any(AddUserAttachment request)
        {
            // All of these fields must be non-null before the attachment is stored.
            request.ThrowIfNull(nameof(request));
            request.Data64.ThrowIfNull(nameof(request.Data64));
            request.Purpose.ThrowIfNull(nameof(request.Purpose));
            request.FileName.ThrowIfNull(nameof(request.FileName));
            request.PersonId.ThrowIfNull(nameof(request.PersonId));

            // A null result from the attachment service means nothing was stored, and the request
            // fails before any mail is attempted.
            var attachmentInfo = AttachmentService.AddTempAttachment(request.Data64, request.Attachment, request.Ocr);
            if (attachmentInfo != null)
            {
                UserAccountRepository.PersistAttachment(DbContext, attachmentInfo);
            }
            else
            {
                throw new Exception("Anhang konnte nicht gespeichert werden.");
            }

            // The attachment is already persisted at this point. A failure while building or
            // sending the log mail is only logged and does not fail the request.
            try
            {
                var mail = new SendEmail(){
                    Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                    TemplateName = "attachment_user_log.tmpl",
                    DataContext = new AddUserAttachmentMailContext(){PersonId = attachmentInfo.PersonId.LocalId, Purpose=attachmentInfo.Purpose },
                    DataContextType = typeof(AddUserAttachmentMailContext),
                    DataContextId = attachmentInfo.PersonId
                };

                NotificationManager.Notify("attachment.user.log", "Teilnehmernachweis hochgeladen", $"{attachmentInfo.Purpose} wurde von {attachmentInfo.PersonId} hochgeladen.", mail);
            }
            catch(Exception ex)
            {
                log.Error($"Fehler beim Mailversand für AddUserAttachment",ex);
            }

            return new AddAttachmentResponse
            {
                Attachment = attachmentInfo
            };
        }
        
    }
}

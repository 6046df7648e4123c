/*
 * Handles newsletter subscription, unsubscription, double opt-in confirmation and contact export
 * as ServiceStack request handlers. Subscribing either sets the newsletter agreement on a person,
 * lecturer or organization account, or, when double opt-in is enabled, stores a Confirmation with
 * a token and mails a link. Confirming that token routes by DataContextType to a save method that
 * sets the agreement or replays the stored subscribe request. The SaveAgreements overloads are the
 * shared entry for agreement changes and turn a newly granted newsletter flag into a double
 * opt-in. Contact export collects contacts, splits out unsubscribers, and can upload them through
 * temporary message queues, wait for the API's reply, apply returned unsubscribers and record
 * statistics in State and the ITEM_STATES table.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Manages newsletter contacts and newsletter export.
    /// </summary>
    public class NewsletterService : ServiceBase
    {
        /// <summary>
        /// Repository to manage contacts (providing low-level features).
        /// </summary>
        public INewsletterRepository NewsletterRepository { get; set; }
        
        /// <summary>
        /// Repository to manage doi confirmations.
        /// </summary>
        public IConfirmationRepository ConfirmationRepository { get; set; }
        
        /// <summary>
        /// Factory providing message queue tools.
        /// </summary>
        public IExportMessageFactory ExportMessageFactory { get; set; }

        /// <summary>
        /// Repository to manage user accounts.
        /// </summary>
        public IUserAccountRepository UserRepository { get; set; }
        
        /// <summary>
        /// Repository to manage lecturer accounts.
        /// </summary>
        public ILecturerRepository LecturerRepository { get; set; }
        
        /// <summary>
        /// Repository to manage org accounts.
        /// </summary>
        public IOrganizationRepository OrganizationRepository { get; set; }
        
        /// <summary>
        /// Merges the DoubleOptInUrl setting as a template with session data when the setting
        /// starts with a #if directive.
        /// </summary>
        public IMailCreator MailCreator { get; set; }
        
        /// <summary>
        /// Queues every double opt-in and confirmation mail this service builds; each mail goes
        /// through SendAsync with a due date of now.
        /// </summary>
        public IAsyncEmailSender AsyncEmailService { get; set; }
            
        /// <summary>
        /// Replaces MqPackageSize when a request asks for MQ upload with a package size below 1.
        /// </summary>
        private const int DEFAULT_PACKAGE_SIZE = 50;
        private const string DatacontextTypeNewsletterUser = "NewsletterUser";
        private const string DataContextTypeNewlsetterLecturer = "NewsletterLecturer";
        private const string DataContextTypeNewsletterOrganization = "NewsletterOrganization";
        private const string DataContextTypeNewsletterSubscriber = "SubscribeNewsletter";

        /// <summary>
        /// Add a person to the newsletter contacts.
        /// </summary>
        /// <param name="request">a valid personId and/or email address.</param>
        /// <returns>subscription result json.</returns>
        [RequireDbFilter]
        [NotNull]
        public SubscribeNewsletterResponse Any([NotNull] SubscribeNewsletter request)
        {
            AssertExtensions.ThrowIfNull(request, nameof(request));

            // Only a request with both identifiers missing is rejected; an email of only
            // whitespace counts as missing, so a whitespace email with an empty PersonId fails
            // here.
            if (request.Email.IsNullOrEmptyAfterTrim() && request.PersonId.IsEmpty())
            {
                throw new cyvivanConnectArgumentException("SubscribeNewsletter request must contain either email or personId.");
            }

            // A complete person, lecturer or organization id takes the account path: the
            // newsletter agreement is set on the account itself, and the DOI setting is applied
            // later inside SaveAgreements. Anything else, such as an email-only request or an id
            // of another type, falls through to the anonymous subscriber paths.
            if (request.PersonId.IsComplete() && request.PersonId.TypeCode.IsIn(GlobalId.PersonType, GlobalId.LecturerType, GlobalId.OrganizationType))
            {

                // Builds a fresh AgreementsContainer marked as an update with only Newsletter set;
                // SaveAgreementsById puts it in place of the account's whole Agreements object.
                SaveAgreementsById(DbContext, request.PersonId, new AgreementsContainer { Newsletter = true, DbChangeAction = DbChangeAction.update });

                // Topic subscriptions are written only when topics are given; without topics the
                // account agreement alone records the subscription.
                if (!request.TopicIds.IsNullOrEmpty())
                {
                    NewsletterRepository.Subscribe(DbContext, request);
                }

            }
            else if (ConfigurationManager.Settings.NotificationOptions.EnableNewsletterDOI)
            {
                // Personal fields for the mail context, passed to the DOI mail as
                // UserAccountPerson; the full request JSON goes into the confirmation so
                // SaveNewsletterSubscriber can replay it after confirmation.
                Person person = new Person
                {
                    PersonId = request.PersonId,
                    Title = request.Title,
                    FirstName = request.FirstName,
                    LastName = request.LastName,
                    Gender = request.Gender,
                    DateOfBirth = request.DateofBirth,
                    PostalCode = request.PostalCode,
                    City = request.City
                };
                // The email is used as DataContextId, so repeated requests for the same address
                // reuse one confirmation and its token; expiry is 30 days from the latest request.
                CreateNewsletterDoubleOptIn(DbContext, request.Email, ConfirmationContextType.SubscribeNewsletter, request.Email, person, request.ToJson(), 30);
            }
            else
            {
                // Without double opt-in an anonymous subscription is written immediately.
                NewsletterRepository.Subscribe(DbContext, request);
            }
            
            return new SubscribeNewsletterResponse();
        }

        /// <summary>
        /// Remove a person from the newsletter contacts (asynchronous).
        /// </summary>
        /// <param name="request">a valid personId and/or email address.</param>
        /// <returns><see cref="UnsubscribeNewsletterResponse"/>.</returns>
        [WaitForDbRequestFilter]
        [NotNull]
        public UnsubscribeNewsletterResponse Any([NotNull] UnsubscribeNewsletterOneWay request)
        {
            // The one-way request is cast to UnsubscribeNewsletter, so it goes through the same
            // validation and repository call as the synchronous handler.
            return Any((UnsubscribeNewsletter)request);
        }
        
        /// <summary>
        /// Remove a person from the newsletter contacts.
        /// </summary>
        /// <param name="request">a valid personId and/or email address.</param>
        /// <returns><see cref="UnsubscribeNewsletterResponse"/>.</returns>
        [RequireDbFilter]
        [NotNull]
        public UnsubscribeNewsletterResponse Any([NotNull] UnsubscribeNewsletter request)
        {
            log.Debug("Starting unsubscribe newsletter");
            
            AssertExtensions.ThrowIfNull(request);

            // Same rule as subscribing: an email with non-whitespace content or a non-empty
            // PersonId is required.
            if (request.Email.IsNullOrEmptyAfterTrim() && request.PersonId.IsEmpty())
            {
                throw new cyvivanConnectArgumentException("UnsubscribeNewsletter request must contain either email or personId.");
            }

            // The repository decides how email and PersonId are matched; this handler only
            // validates and returns an empty response.
            NewsletterRepository.Unsubscribe(DbContext, request);
            
            return new UnsubscribeNewsletterResponse();
        }

        /// <summary>
        /// Applies an already loaded confirmation with the same dispatch as the
        /// ConfirmNewsletterDOI handler.
        /// </summary>
        [NotNull]
        public void Subscribe(IOrmLiteDbContext dbContext, Confirmation confirmation)
        {
            // A null confirmation is reported as a not-found token rather than a null argument,
            // with a German message like the other user-facing texts here.
            if (confirmation == null)
            {
                throw new NotFoundException("Das Token wurde nicht gefunden oder bereits genutzt.");
            }

            // Each DataContextType maps to the save method matching the
            // CreateNewsletterDoubleOptIn call that produced the confirmation; an unknown type
            // throws NotSupportedException.
            switch (confirmation.DataContextType)
            {
                case ConfirmationContextType.NewsletterUser:
                    this.SaveNewsletterUser(DbContext, confirmation);
                    break;
                case ConfirmationContextType.NewsletterLecturer:
                    this.SaveNewsletterLecturer(DbContext, confirmation);
                break;
                case ConfirmationContextType.NewsletterOrganization:
                    this.SaveNewsletterOrganization(DbContext, confirmation);
                break;
                case ConfirmationContextType.SubscribeNewsletter:
                    this.SaveNewsletterSubscriber(DbContext, confirmation);
                break;
                default:
                    throw new NotSupportedException($"Falscher DataContextType ({confirmation.DataContextType})");
            }
        }
        
        /// <summary>
        /// Confirm newsletter double-opt-in.
        /// </summary>
        /// <param name="request">Has to contain a valid Token</param>
        /// <returns></returns>
        [RequireDbFilter]
        [NotNull]
        public ConfirmNewsletterDOIResponse Any([NotNull] ConfirmNewsletterDOI request)
        {
            AssertExtensions.ThrowIfNull(request);
            // An empty token is rejected before the repository is asked to confirm it.
            AssertExtensions.ThrowIfNullOrEmpty(request.Token, nameof(request.Token));

            // Marks the confirmation with this token as Accepted and returns it; its
            // DataContextType and DataContextId tell which account or stored request to act on.
            var confirmation = ConfirmationRepository.Confirm(DbContext, request.Token, ConfirmationState.Accepted);

            // Account confirmations set the agreement flag on the account named by DataContextId;
            // SubscribeNewsletter confirmations replay the request stored in DataContext.
            switch (confirmation.DataContextType)
            {
                case ConfirmationContextType.NewsletterUser:
                    this.SaveNewsletterUser(DbContext, confirmation);
                    break;
                case ConfirmationContextType.NewsletterLecturer:
                    this.SaveNewsletterLecturer(DbContext, confirmation);
                    break;
                case ConfirmationContextType.NewsletterOrganization:
                    this.SaveNewsletterOrganization(DbContext, confirmation);
                    break;
                case ConfirmationContextType.SubscribeNewsletter:
                    this.SaveNewsletterSubscriber(DbContext, confirmation);
                    break;
                default:
                    throw new NotSupportedException($"Falscher DataContextType ({confirmation.DataContextType})"); 
            }

            
                return new ConfirmNewsletterDOIResponse();
        }

        private void SaveNewsletterSubscriber(IOrmLiteDbContext dbContext, Confirmation doi)
        {
            // DataContext holds the SubscribeNewsletter request serialized with ToJson when the
            // confirmation was created in the email-only path of Any(SubscribeNewsletter).
            var doiData = doi.DataContext.FromJson<SubscribeNewsletter>();
            AssertExtensions.ThrowIfNull(doiData, "request");
            // The confirmation mail is queued before the repository write below.
            if (ConfigurationManager.Settings.NotificationOptions.SendNewsletterDOIConfirmation)
            {
                // The salutation is fixed here because an anonymous subscriber has no stored
                // salutation.
                var p = new Person {Salutation= "Sehr geehter Newsletter Interessent", FirstName = doiData.FirstName,LastName = doiData.LastName};
                SendDoiConfirmation(dbContext,doi.Id, doiData.Email, p);
            }

            // Subscribes with the original request, topics included, just as the non-DOI path
            // would have.
            NewsletterRepository.Subscribe(dbContext, doiData);
        }

        private void SendDoiConfirmation(IOrmLiteDbContext dbContext, long doiId,string mailTo, Person person)
        {
            // Unlike the opt-in mail, this context carries no Link; it only confirms the completed
            // subscription.
            NewsletterDOIMailContext context = new NewsletterDOIMailContext {MailTo = mailTo, Salutation = person.Salutation, UserAccountPerson = person};
                
            // DataContextId ties the queued mail to the confirmation record; this uses the
            // confirmation template, not the opt-in template.
            var request = new SendEmail
            {
                Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "newsletter_doi_confirmation.tmpl",
                DataContext = context,
                DataContextType = typeof(NewsletterDOIMailContext),
                DataContextId = doiId,
                DueDate = DateTime.Now
            };

            AsyncEmailService.SendAsync(request);
        }

        [NotNull]
        private void SaveNewsletterUser(IOrmLiteDbContext dbContext, Confirmation doi)
        {
            // DataContextId holds the local id stored by CreateNewsletterDoubleOptIn(UserAccount);
            // Globalize rebuilds the global person id with the current vendor.
            var userId = doi.DataContextId.Globalize(State.VendorId, GlobalId.PersonType);
            var userAccount = UserRepository.GetUserAccountById(dbContext, userId);
            if (userAccount == null)
            {
                throw new NotFoundException($"UserAccount {userId} could not be found!");
            }
            // An already granted flag ends here, so a second click on the same link changes
            // nothing and sends no second confirmation mail.
            if (userAccount.Agreements.Newsletter.HasValue && userAccount.Agreements.Newsletter.Value)
            {
                return;
            }
            userAccount.Agreements.Newsletter = true;
            userAccount.Agreements.DbChangeAction = DbChangeAction.update;
            // Saves through the repository directly; going through this.SaveAgreements with DOI
            // enabled would start a new double opt-in and set the flag back to null.
            UserRepository.SaveAgreements(dbContext, userAccount);
            
            if (ConfigurationManager.Settings.NotificationOptions.SendNewsletterDOIConfirmation)
            {
                var person = userAccount.GetUserAccountPerson();
                // Falls back to a generic German greeting when the account has no salutation.
                if (person.Salutation.IsNullOrEmpty())
                {
                    person.Salutation = "Guten Tag";
                }

                // The confirmation mail goes to the person's first email address.
                SendDoiConfirmation(dbContext, doi.Id, person.GetFirstEmail(), person);
            }
            
        }
        [NotNull]
        private void SaveNewsletterLecturer(IOrmLiteDbContext dbContext, Confirmation doi)
        {
            // Same flow as SaveNewsletterUser with the lecturer type code; no confirmation mail is
            // sent for lecturers.
            var userId = doi.DataContextId.Globalize(State.VendorId, GlobalId.LecturerType);
            var lecturerAccount = LecturerRepository.GetLecturerAccountById(dbContext, userId);
            if (lecturerAccount == null)
            {
                throw new NotFoundException($"UserAccount {userId} could not be found!");
            }
            // Already granted means nothing to do.
            if (lecturerAccount.Agreements.Newsletter.HasValue && lecturerAccount.Agreements.Newsletter.Value)
            {
                return;
            }
            lecturerAccount.Agreements.Newsletter = true;
            lecturerAccount.Agreements.DbChangeAction = DbChangeAction.update;
            LecturerRepository.SaveAgreements(dbContext, lecturerAccount);
        }
        [NotNull]
        private void SaveNewsletterOrganization(IOrmLiteDbContext dbContext, Confirmation doi)
        {

            // Same flow for organizations with the organization type code; no confirmation mail is
            // sent here either.
            var userId = doi.DataContextId.Globalize(State.VendorId, GlobalId.OrganizationType);
            var orgAccount = OrganizationRepository.GetOrganizationAccountById(dbContext, userId);
            if (orgAccount == null)
            {
                throw new NotFoundException($"OrganizationAccountBy {userId} could not be found!");
            }
            if (orgAccount.Agreements.Newsletter.HasValue && orgAccount.Agreements.Newsletter.Value)
            {
                return;
            }
            orgAccount.Agreements.Newsletter = true;
            orgAccount.Agreements.DbChangeAction = DbChangeAction.update;
            OrganizationRepository.SaveAgreements(dbContext, orgAccount);
        }
        
        [NotNull]
        private void CreateNewsletterDoubleOptIn(IOrmLiteDbContext dbContext, UserAccount userAccount)
        {
            // Reads the stored agreements rather than the in-memory ones, which SaveAgreements has
            // just set to true; an account already subscribed in storage gets no new DOI.
            var agreements = UserRepository.GetAgreements(dbContext, userAccount);
            if (agreements.Newsletter.HasValue && agreements.Newsletter.Value)
            {
                return;
            }

            // The local part of the account id is the confirmation key; SaveNewsletterUser
            // globalizes it back with the person type.
            CreateNewsletterDoubleOptIn(dbContext, userAccount.Id.LocalId, ConfirmationContextType.NewsletterUser, userAccount.GetUserMail(), userAccount.GetUserAccountPerson());
        }

        [NotNull]
        private void CreateNewsletterDoubleOptIn(IOrmLiteDbContext dbContext, LecturerAccount lecturerAccount)
        {
            var agreements = LecturerRepository.GetAgreements(dbContext, lecturerAccount);
            if (agreements.Newsletter.HasValue && agreements.Newsletter.Value)
            {
                return;
            }

            // The first email of the lecturer's person record is the recipient;
            // SaveNewsletterLecturer restores the id with the lecturer type.
            CreateNewsletterDoubleOptIn(dbContext, lecturerAccount.Id.LocalId, ConfirmationContextType.NewsletterLecturer, lecturerAccount.GetUserAccountPerson().GetFirstEmail(), lecturerAccount.GetUserAccountPerson());
        }

        [NotNull]
        private void CreateNewsletterDoubleOptIn(IOrmLiteDbContext dbContext, OrganizationAccount orgAccount)
        {
            var agreements = OrganizationRepository.GetAgreements(dbContext, orgAccount);
            if (agreements.Newsletter.HasValue && agreements.Newsletter.Value)
            {
                return;
            }

            // Same keying for organizations, restored in SaveNewsletterOrganization.
            CreateNewsletterDoubleOptIn(dbContext, orgAccount.Id.LocalId, ConfirmationContextType.NewsletterOrganization, orgAccount.GetUserAccountPerson().GetFirstEmail(), orgAccount.GetUserAccountPerson());
        }
        
        /// <summary>
        /// ceate a confrimation record and sends a mail with confirmation link
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="dataContextId"></param>
        /// <param name="dataContextType"></param>
        /// <param name="email"></param>
        /// <param name="p"></param>
        /// <param name="dataContext"></param>
        /// <param name="expiresInDays"></param>
        /// <exception cref="BadConfigException"></exception>
        private void CreateNewsletterDoubleOptIn(IOrmLiteDbContext dbContext, string dataContextId, ConfirmationContextType dataContextType, string email, Person p, string dataContext = null, int expiresInDays = 30)
        {
            // Create Confirmation (without save yet)
            var confirmation = ConfirmationRepository.GetConfirmationByDataContextId(dbContext, dataContextType, dataContextId);
            // Stays null for a new confirmation, so a first request always reaches the mail step.
            DateTime? lastRequest = null;
            if (confirmation == null)
            {
                // A new confirmation gets a fresh GUID token and stores dataContext, which only
                // the anonymous subscriber path sets.
                confirmation = new Confirmation
                {
                    CreatedAt = DateTime.Now,
                    ExpiresAt = DateTime.Now.AddDays(expiresInDays),
                    ModifiedAt = null,
                    Token = Guid.NewGuid().ToString(),
                    DataContextType = dataContextType,
                    DataContextId = dataContextId,
                    DataContext = dataContext
                };
            }
            else
            {
                // For an existing confirmation the token and DataContext stay unchanged, so links
                // in earlier mails keep working; only the modification time and the expiry move
                // forward.
                lastRequest = confirmation.ModifiedAt ?? confirmation.CreatedAt;
                confirmation.ModifiedAt = DateTime.Now;
                confirmation.ExpiresAt = DateTime.Now.AddDays(expiresInDays);
            }

            // Saved before the throttling check, so expiry is extended even when no mail is sent.
            ConfirmationRepository.SaveConfirmation(dbContext, confirmation);

            // send confirmation mail
            if (lastRequest.HasValue && lastRequest.Value.AddDays(1) > DateTime.Now)
            {
                // Reached when the previous request was less than a day ago: with a last request
                // 10 hours back, lastRequest plus one day lies 14 hours ahead, so no mail is sent
                // while the confirmation keeps its new expiry.
                log.Info("Newsletter DOI already requested within 24 hours. Skip sending mail. " + email);
                return;
            }


            // get DoubleOptInUrl from appsetting and add token query parameter.

            var baseUrl = this.ConfigurationManager.Settings.ActionUrls.DoubleOptInUrl;

            // Only a value starting with #if is treated as a template, and only when session data
            // exists; otherwise the configured string is used unchanged.
            try
            {
                if (!String.IsNullOrWhiteSpace(baseUrl)) // handle velocity syntax in url
                {
                    if (baseUrl.StartsWith("#if", StringComparison.OrdinalIgnoreCase))
                    {
                        // with login
                        if (AuthExtensions.TryGetSessionData(out SessionData sessiondata))
                        {
                            var ctx = new GeneralMailContext
                            {
                                Session = SessionSummary.From(sessiondata)
                            };
                            // Merges the template with a context holding only the session summary;
                            // an exception leaves baseUrl at the configured value because the
                            // assignment comes after the merge.
                            var newValue = this.MailCreator.MergeString(baseUrl, ctx, false, true, null);
                            var newUrl = newValue.SafeTrim();
                            // A log entry is written only when the merge changed the URL, compared
                            // after trimming.
                            if (
                                !ConfigurationManager.Settings.ActionUrls.DoubleOptInUrl.Trim()
                                    .EqualsIgnoreCase(newUrl))
                            {
                                log.Info($"Dynamic newsletter confirmation url: {newUrl}");
                            }

                            baseUrl = newUrl;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Merge failures are logged as warnings and do not stop the mail; the unmerged
                // setting is checked below.
                log.Warn($"Could not eval DoubleOptInUrl with velocity", ex);
            }

            // A missing setting, or a merge that yielded only whitespace, throws
            // BadConfigException after the confirmation has already been saved.
            if (String.IsNullOrWhiteSpace(baseUrl))
            {
                throw new BadConfigException("ActionUrls.DoubleOptInUrl has not been configured yet.");
            }

            // The link carries the token that ConfirmNewsletterDOI checks, plus type=newsletter.
            var confirmLink = baseUrl.AddQueryParam2("token", confirmation.Token, true).AddQueryParam2("type", "newsletter", true);

            // A salutation stored on the person wins; otherwise a German default per context type
            // is chosen, and any other type leaves it empty.
            string salutation = p.Salutation;
            if (salutation.IsNullOrEmpty())
            {
                switch (dataContextType)
                {
                    case ConfirmationContextType.NewsletterUser:
                        salutation = "Sehr geehrter Teilnehmer";
                        break;
                    case ConfirmationContextType.NewsletterLecturer:
                        salutation = "Sehr geehrter Dozent";
                        break;
                    case ConfirmationContextType.NewsletterOrganization:
                        salutation = "Sehr geehrte Damen und Herren";
                        break;
                    case ConfirmationContextType.SubscribeNewsletter:
                        salutation = "Sehr geehrter Newsletter Interessent";
                        break;
                }
            }
            NewsletterDOIMailContext context = new NewsletterDOIMailContext
            {
                MailTo = email, 
                Link = confirmLink, 
                Salutation = salutation,
                UserAccountPerson = p
            };

            // DataContextId ties the mail to the confirmation, read after SaveConfirmation above.
            var request = new SendEmail
            {
                Culture = ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
                TemplateName = "newsletter_doi.tmpl",
                DataContext = context,
                DataContextType = typeof(NewsletterDOIMailContext),
                DataContextId = confirmation.Id,
                DueDate = DateTime.Now
            };

            AsyncEmailService.SendAsync(request);
        }

        /// <summary>
        /// Saves Newsletter agreement to userAccount and creates DoubleOptIn if config requests it.
        /// </summary>
        [NotNull]
        public void SaveAgreementsById(IOrmLiteDbContext dbContext, [NotNull] GlobalId accountId, [NotNull] AgreementsContainer agreementsContainer)
        {


            // Dispatches on the type code string of the global id; other codes return without
            // changes. The passed container replaces the account's whole Agreements object before
            // the matching SaveAgreements overload runs, so DOI handling applies here too.
            switch (accountId.TypeCode)
            {
                case "P":
                    var userAccount = UserRepository.GetUserAccountById(dbContext, accountId);
                    // A missing account throws with this message.
                    AssertExtensions.ThrowIfNull(userAccount, $"SaveAgreements - Account not found {accountId}");
                    userAccount.Agreements = agreementsContainer;
                    this.SaveAgreements(dbContext, userAccount);
                    break;
                case "L":
                    var lecturerAccount = LecturerRepository.GetLecturerAccountById(dbContext, accountId);
                    AssertExtensions.ThrowIfNull(lecturerAccount, $"SaveAgreements - Account not found {accountId}");
                    lecturerAccount.Agreements = agreementsContainer;
                    this.SaveAgreements(dbContext, lecturerAccount);
                    break;
                case "ORG":
                    var orgAccount = OrganizationRepository.GetOrganizationAccountById(dbContext, accountId);
                    AssertExtensions.ThrowIfNull(orgAccount, $"SaveAgreements - Account not found {accountId}");
                    orgAccount.Agreements = agreementsContainer;
                    this.SaveAgreements(dbContext, orgAccount);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Saves Newsletter agreement to userAccount and creates DoubleOptIn if config requests it.
        /// </summary>
        [NotNull]
        public void SaveAgreements(IOrmLiteDbContext dbContext, [NotNull] UserAccount userAccount)
        {
            // Unchanged agreements end the call with no DOI and no save.
            if (!userAccount.Agreements.IsChanged(true))
            {
                return;
            }
            // With DOI enabled, a newly granted newsletter flag is not saved directly but turned
            // into a confirmation request.
            if (ConfigurationManager.Settings.NotificationOptions.EnableNewsletterDOI)
            {
                if (userAccount.Agreements?.Newsletter != null && userAccount.Agreements.Newsletter.Value)
                {
                    CreateNewsletterDoubleOptIn(dbContext, userAccount);
                    // Newsletter is saved as null instead of true; true is written only by
                    // SaveNewsletterUser once the token is confirmed. Other agreements in the
                    // container are saved as given.
                    userAccount.Agreements.Newsletter = null; // remove from userAccount (wird separat genommen)
                }
            }
            // Without DOI the agreements, including a granted newsletter flag, are saved as they
            // are.
            UserRepository.SaveAgreements(dbContext, userAccount);
        }

        [NotNull]
        public void SaveAgreements(IOrmLiteDbContext dbContext, [NotNull] LecturerAccount lecturerAccount)
        {
            // Same DOI handling as the user overload, for lecturer accounts.
            if (!lecturerAccount.Agreements.IsChanged(true))
            {
                return;
            }
            if (ConfigurationManager.Settings.NotificationOptions.EnableNewsletterDOI)
            {
                if (lecturerAccount.Agreements?.Newsletter != null && lecturerAccount.Agreements.Newsletter.Value)
                {
                    CreateNewsletterDoubleOptIn(dbContext, lecturerAccount);
                    lecturerAccount.Agreements.Newsletter = null; // remove from userAccount (wird separat genommen)
                }
            }
            LecturerRepository.SaveAgreements(dbContext, lecturerAccount);
        }

        [NotNull]
        public void SaveAgreements(IOrmLiteDbContext dbContext, [NotNull] OrganizationAccount orgAccount)
        {
            // Same DOI handling for organization accounts.
            if (!orgAccount.Agreements.IsChanged(true))
            {
                return;
            }
            if (ConfigurationManager.Settings.NotificationOptions.EnableNewsletterDOI)
            {
                if (orgAccount.Agreements?.Newsletter != null && orgAccount.Agreements.Newsletter.Value)
                {
                    CreateNewsletterDoubleOptIn(dbContext, orgAccount);
                    orgAccount.Agreements.Newsletter = null; // remove from userAccount (wird separat genommen)
                }
            }
            OrganizationRepository.SaveAgreements(dbContext, orgAccount);
        }

        [RequireDbFilter]
        [NotNull]
        public ContactExportResponse Any([NotNull] FullContactExport request)
        {
            log.Debug("Starting full contact export");
            // ExportContacts reads State through GetLastExportDate, so the stats stored below take
            // effect for the next export, not this one.
            var stats = ExportContacts(request, ExportType.Full);
            if (stats != null && stats.Stats != null)
            {
                // Replaces the stored full-export stats; when no stats came back they are cleared.
                State.LastFullContactStats = stats.Stats;
            }
            else
            {
                State.LastFullContactStats = null;
            }

            return stats;
        }

        [RequireDbFilter]
        [NotNull]
        public ContactExportResponse Any([NotNull] DiffContactExport request)
        {
            log.Debug("Starting diff contact export");
            // Same as the full export but with ExportType.Diff, recording into
            // LastDiffContactStats.
            var stats = ExportContacts(request, ExportType.Diff);
            if (stats != null && stats.Stats != null)
            {
                State.LastDiffContactStats = stats.Stats;
            }
            else
            {
                State.LastDiffContactStats = null;
            }
            return stats;
        }


        private ContactExportResponse ExportContacts(ContactExportRequestBase request, ExportType type)
        {
            // The response doubles as the MQ payload: it is published to the data queue with
            // contacts and to the contacts queue without them.
            ContactExportResponse result = new ContactExportResponse
            {
                Date = DateTime.Now,
                Type = type,
                DoubleOptIn = ConfigurationManager.Settings.NotificationOptions.EnableNewsletterDOI,
                Stats = new ContactExportStats()
            };

            // A positive ExportSqlCommandTimeout replaces the connection's command timeout for
            // this export; zero or negative keeps the current one.
            if (ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout > 0)
            {
                log.DebugFormat(
                    "Overwrite command timeout during contact export: {0}s => {1}s",
                    OrmLiteConfig.CommandTimeout,
                    ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout);
                DbContext.Connection.CommandTimeout =
                    ConfigurationManager.Settings.ExportOptions.ExportSqlCommandTimeout;
            }

            using (var stopWatch = new StopWatchContext("ContactExportQuery"))
            {
                // The export context wraps the db context and SQL templates; its Commit is reached
                // only after an accepted API reply.
                using (ContactExportContext ctx = new ContactExportContext(DbContext, ConfigurationManager.SqlTemplates,
                    ConfigurationManager.Settings.ExportOptions.ExportTarget, type: type))
                {
                    log.Debug("collect and upload contact data.");

                    // The repository returns the contacts for this export type; they are
                    // partitioned below by DbChangeAction.
                    var contacts = NewsletterRepository.ExportContacts(DbContext, ctx);

                    ctx.StopWatch.Measure("DataCollected");

                    result.Contacts = contacts.ToList();

                    // Deletions become UnsubContacts and are removed from Contacts; a diff export
                    // drops unchanged rows too. Example: 3 unchanged, 1 updated, 1 deleted give a
                    // full export 4 contacts and 1 unsubscriber, and a diff export 1 contact and 1
                    // unsubscriber.
                    result.UnsubContacts = result.Contacts.Where(c => c.DbChangeAction == DbChangeAction.delete).ToList();
                    
                    result.Contacts.RemoveAll(c => c.DbChangeAction == DbChangeAction.delete);
                    
                    if (type == ExportType.Diff)
                    {
                        result.Contacts.RemoveAll(c => c.DbChangeAction == DbChangeAction.none);
                    }

                    // Taken from State before the calling handler updates it.
                    result.LastExportDate = GetLastExportDate();
                    result.Stats.ContactCount = result.Contacts.Count();
                    result.Stats.UnsubCount = result.UnsubContacts.Count();
                    // ExportSize 1 marks success; it drops to 0 only when an MQ upload gets no
                    // acceptable API reply, so an export without MQ reports success.
                    result.ExportSize = 1;

                    if (request.ToMqServer)
                    {
                        // A package size below 1 is replaced by the default before the response is
                        // published.
                        if (request.MqPackageSize < 1)
                        {
                            request.MqPackageSize = DEFAULT_PACKAGE_SIZE;
                        }

                        // Upload credentials travel in the published response and are cleared
                        // again before it is returned.
                        result.Username = ConfigurationManager.Settings.ExportOptions.UploadUserName;
                        result.Password = ConfigurationManager.Settings.ExportOptions.UploadPassword;
                        
                        AssertExtensions.ThrowIfNull(this.ExportMessageFactory, "MQ-Server not configured for export.");

                        // Keeps the lists because each attempt sets them to null on result before
                        // the second publish; restoring them at the start of the lambda lets a
                        // retry upload the full data again.
                        var exportContacts = result.Contacts;
                        var exportUnsubContacts = result.UnsubContacts;

                        FuncHelper.TryAndCatchWhile(() =>
                        {
                            result.Contacts = exportContacts;
                            result.UnsubContacts = exportUnsubContacts;
                            // Every attempt creates its own producer and two new temporary queues,
                            // so a retry never reuses queues from a failed attempt.
                            using (var mqClient = this.ExportMessageFactory.CreateProducer())
                            {
                                // create temp queues for data and communication
                                result.DataQueueName = mqClient.CreateTempQueue();
                                result.CommQueueName = mqClient.CreateTempQueue();

                                // upload data
                                try
                                {
                                    // The full response, with contacts and credentials, goes to
                                    // the temporary data queue.
                                    mqClient.Publish("", result.DataQueueName, result);
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Error during contact export while uploading data to temp data queue", e);
                                }

                                // inform api
                                ctx.StopWatch.Measure("Upload");

                                // clear data before informing api via contacts queue
                                result.Contacts = null;
                                // The notice on the shared contacts queue carries queue names,
                                // stats and metadata but no contact lists.
                                result.UnsubContacts = null;

                                try
                                {
                                    mqClient.Publish("", "contacts", result);
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Error during contact export while informing api via contacts queue", e);
                                }

                                // retrieve response
                                try
                                {
                                    // Blocks for up to 1,800,000 ms, that is 30 minutes, on the
                                    // communication queue, or until the request's cancellation
                                    // token fires.
                                    var apiResponse = mqClient.Receive<ContactImportApiResponse>(
                                        result.CommQueueName, timeoutMs: 1800000,
                                        request.CancellationToken);

                                    result.ApiResponse = apiResponse;
                                }
                                catch (TimeoutException e)
                                {
                                    // Each failure is rethrown with a message naming the step, so
                                    // the retrying helper sees which stage failed.
                                    throw new TimeoutException("Timeout (API did not respond in time)", e);
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("Unexpected Exception during contact export while waiting for api to respond", e);
                                }
                                finally
                                {
                                    ctx.StopWatch.Measure("ApiResponse");
                                }
                            }

                            return true;
                        }, 3, "Error while uploading contact data.", 10);

                        
                                
                        

                        // Unsubscribers are applied and the export context committed only when the
                        // API reports success with a LastUnsubscriberImportDate year above the
                        // threshold; otherwise ExportSize becomes 0 and nothing is committed.
                        if (result?.ApiResponse != null && result.ApiResponse.Success && result.ApiResponse.LastUnsubscriberImportDate.Year > 2015)
                        {
                            if (!result.ApiResponse.Unsubscriber.IsNullOrEmpty())
                            {
                                NewsletterRepository.UpdateUnsubscriberContacts(DbContext, result.ApiResponse.Unsubscriber);
                            }
                            ctx.StopWatch.Measure("UpdateUnsubscriber");

                            // The unsubscriber list is dropped before the reply is logged as JSON
                            // and returned.
                            result.ApiResponse.Unsubscriber = null;
                            log.DebugFormat("Contact-Export processed by API: {0}", result.ApiResponse.ToJson());
                        
                            ctx.Commit();

                            stopWatch.Measure("Postscript");
                        }
                        else
                        {
                            result.ExportSize = 0;
                            log.Error("API Import Contacts erroneus.");
                        }

                    }
                }

                // The message is built from ExportSize and the API reply and returned in
                // ResponseStatus.
                var msg = "";
                if (result.ExportSize == 1)
                {
                    msg += $"Contact Export successfull.\r\n";
                }
                else
                {
                    msg += $"Contact Export failed.\r\n";
                }


                // Cleaning up:
                result.Username = null;
                // Credentials are removed from the response before it reaches the caller.
                result.Password = null;

                // Execution stats come from the outer stopwatch.
                result.Stats.ExecutionStats = stopWatch.GetResults();
                if (!request.ToMqServer)
                {
                    msg += "No Api Import because ToMqServer is false\r\n";
                }
                else
                {
                    if (result?.ApiResponse != null && result.ApiResponse.Success)
                    {
                        // Repeats the year check of the commit branch, so stats are persisted only
                        // when the commit ran.
                        if (result.ApiResponse.LastUnsubscriberImportDate.Year > 2015)
                        {
                            // The stats date is the API's unsubscriber import date, which
                            // GetLastExportDate later returns.
                            result.Stats.Date = result.ApiResponse.LastUnsubscriberImportDate;
                            // Written to LastFullContactStats for both export types; the calling
                            // handler then overwrites the matching State property.
                            State.LastFullContactStats = result.Stats;
                            var item = new ItemStates
                            {
                                ExportTarget = this.ConfigurationManager.Settings.ExportOptions.ExportTarget,
                                Key = "LastFullContactStats",
                                Value = State.LastFullContactStats.ToJson(),
                                Timestamp = DateTime.Now
                            };
                            // Delete then save keeps one ITEM_STATES row per key and export
                            // target.
                            DbContext.Connection.ExecuteNonQuery(
                               "DELETE FROM ITEM_STATES WHERE [key]=@key and export_target=@exportTarget",
                               new { key = item.Key, exportTarget = item.ExportTarget });
                            DbContext.Connection.Save(item);
                            
                            msg += "Api Import successfull\r\n";
                        }
                        else
                        {
                            msg += "Api Import erroneus\r\n";
                            if (result?.ApiResponse != null && !result.ApiResponse.Message.IsNullOrEmpty())
                            {
                                msg += result.ApiResponse.Message + Environment.NewLine;
                            }
                        }
                    }
                    else
                    {
                        // Missing or unsuccessful reply; the API message is appended when present.
                        msg += "Api Import erroneus\r\n";
                        if (result?.ApiResponse != null && !result.ApiResponse.Message.IsNullOrEmpty())
                        {
                            msg += result.ApiResponse.Message + Environment.NewLine;
                        }
                    }
                }

                result.ResponseStatus = new ResponseStatus
                {
                    Message = msg
                };
                return result;

            }
        }


        private DateTime GetLastExportDate()
        {

            // With both stats present the later date wins; a full export dated two days back and a
            // diff dated one day back return the diff date.
            if (State.LastFullContactStats != null && State.LastDiffContactStats != null)
            {
                if (DateTime.Compare(State.LastFullContactStats.Date, State.LastDiffContactStats.Date) > 0)
                {
                    return State.LastFullContactStats.Date;
                }
                return State.LastDiffContactStats.Date;
            }

            // With only one kind of stats its date is used; with none a fixed early fallback date
            // is returned.
            if (State.LastFullContactStats != null)
            {
                return State.LastFullContactStats.Date;
            }

            if (State.LastDiffContactStats != null)
            {
                return State.LastDiffContactStats.Date;
            }

            // if there is no Stats at all return 1971
            return new DateTime(1971, 1, 1, 0, 0, 0);
        }

    }
}

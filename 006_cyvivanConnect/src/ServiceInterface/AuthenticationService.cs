/*
 * Handles the account lifecycle: registering customers, adding logins to existing accounts,
 * signing in, reading login details, requesting password resets and changing passwords by token,
 * and verifying e-mail addresses. The role on a request picks which login repository is used:
 * user, lecturer, branch or organization. A login's Secret, SecretExpireDate and MailVerified
 * fields carry a token through every step. Registration, added logins and reset requests store a
 * token and mail a link that contains it. ChangePassword and VerifyMail compare the token from
 * that link and then clear it, and a successful Login also clears it. UseExternalAuthProvider
 * reads configuration and the current session to decide whether an external provider takes over
 * sign-in and must also accept new credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ServiceStack;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using ServiceStack.Configuration;
using ServiceStack.OrmLite;
using UserAccount = cyvivan.Connect.ServiceInterface.Localization.UserAccount;
using Booking = cyvivan.Connect.ServiceInterface.Localization.Booking;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// The authentication service.
	/// </summary>
	public class AuthenticationService : ServiceBase
	{
		/// <summary>
		/// A constant token to identify a session outside <see cref="SessionData"/> (most probably from <see cref="ExternalAuthenticationProvider"/>)
		/// </summary>
		public const string EXTERNAL_SESSION_TOKEN = "__EXTERNAL_SESSION_ID__";

		/// <summary>
		/// Gets or sets the helper class for various searches.
		/// </summary>
		/// <value>A search helper.</value>
		public SearchHelper SearchHelper { get; set; }

		/// <summary>
		/// Gets or sets the chat repository.
		/// </summary>
		/// <value>The chat repo.</value>
		public IChatRepository ChatRepository { get; set; }

		/// <summary>
		/// Gets or sets the user account repository.
		/// </summary>
		/// <value>The user repo.</value>
		public IUserAccountRepository UserRepository { get; set; }

		/// <summary>
		/// Gets or sets the lecturer repository.
		/// </summary>
		/// <value>The lecturer repo.</value>
		public ILecturerRepository LecturerRepository { get; set; }

		/// <summary>
		/// Gets or sets the branch repository.
		/// </summary>
		/// <value>The branch repo.</value>
		public IBranchRepository BranchRepository { get; set; }

		/// <summary>
		/// Gets or sets the organization repository.
		/// </summary>
		/// <value>The org repo.</value>
		public IOrganizationRepository OrganizationRepository { get; set; }

		/// <summary>
		/// Gets or sets the confirmation repository.
		/// </summary>
		/// <value>The confirmation repo.</value>
		public IConfirmationRepository ConfirmationRepository { get; set; }

		/// <summary>
		/// Gets or sets the asynchronous email service.
		/// </summary>
		/// <value>The asynchronous email service.</value>
		public IAsyncEmailSender AsyncEmailService { get; set; }

		/// <summary>
		/// Gets or sets the external authentication provider.
		/// </summary>
		/// <value>The authentication provider.</value>
		public IExternalAuthenticationProvider ExternalAuthenticationProvider { get; set; }

		/// <summary>
		/// Requests a registration of a new account for a customer. The new user may be possibly created.
		/// </summary>
		/// <param name="request">The service request data.</param>
		/// <returns>The service response.</returns>
		[RequireDbFilter]
		[LogRequest]
		public RegisterUserAccountResponse Any(RegisterUserAccount request)
		{
			// The checks run in this order: a password is required, then at least one of UserName
			// or Email, then a valid format for Email when it is given.
			request.ThrowIfNull();
			if (string.IsNullOrEmpty(request.Password))
			{
				throw new ArgumentException(UserAccount.PasswordMissing);
			}
			if (string.IsNullOrEmpty(request.UserName) && string.IsNullOrEmpty(request.Email))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			if (!string.IsNullOrEmpty(request.Email) && !StringHelper.IsValidEmail(request.Email))
			{
				throw new ArgumentException(UserAccount.InvalidEmailAdress.Fmt(request.Email));
			}
			if (string.IsNullOrEmpty(request.UserName) && !string.IsNullOrEmpty(request.Email))
			{
				// username may be omitted and would be taken from email value
				request.UserName = request.Email;
			}
			request.UserName.ThrowIfNullOrEmpty();

			// Has user e-mail already been registered?
			var login = UserRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// Registration is refused when the existing login is verified or has no verification
			// state (MailVerified true or null), or when its token is still valid. Only an
			// unverified login whose SecretExpireDate has passed or is null gets past this check.
			if (login != null
				&& (login.MailVerified != false
				|| login.SecretExpireDate > DateTime.Now))
			{
				// Account is verified or its verification has not expired yet
				throw new UnauthorizedException(UserAccount.UsernameAlreadyExistsBody);
			}

			// An abandoned unverified login is deleted and the whole request runs again from the
			// top. The second lookup then finds no login and goes on to create the account.
			if (login != null)
			{
				UserRepository.DeleteLoginByUserName(DbContext, login);
				return Any(request);
			}

			// When the external provider applies, it must accept the credentials before any local
			// record is written. A null result rejects the registration.
			if (UseExternalAuthProvider() && ExternalAuthenticationProvider.Login(request.UserName, request.Password) == null)
			{
				throw new UnauthorizedException(UserAccount.ExternalAuthenticationError.Fmt(ExternalAuthenticationProvider.ProviderName));
			}

			// Now create the account in back-end database 
			var newUser = UserRepository.Create(DbContext, request);

			// reload login for user's id
			login = UserRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// The login is read again after Create so that the UserAccountId given by the
			// repository can go into the response, and so that the token fields below are set on
			// the stored record.
			if (login == null)
			{
				throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(request.UserName));
			}

			// Send registration log
			var userMail = newUser.UserName;
			// The mail goes to the user name when that is an e-mail address. Otherwise it goes to
			// the e-mail contact value read from the account's person.
			if (!StringHelper.IsValidEmail(newUser.UserName))
				// normally not applicable to this web site
				userMail = newUser.GetUserAccountPerson().GetNonEmptyContactValue(ContactEntryType.email);

			// One mail context feeds both the verification mail and the registration log.
			// NewRecord true marks a newly created account, as opposed to AddLogin, which sets it
			// false.
			var mailContext = new ResetPasswordMailContext
			{
				MailTo = userMail,
				UserAccount = newUser,
				NewRecord = true,
				DynamicData = request.DynamicData
			};

			// Send verification e-mail
			if (!request.BaseLink.IsNullOrEmpty())
			{
				// The new token stays valid for 30 days and MailVerified becomes false. Until
				// VerifyMail succeeds, Login rejects this account, and the check above blocks
				// registering the same name again.
				login.Secret = RandomHelper.CreateToken();
				login.SecretExpireDate = DateTime.Now.AddDays(30);
				login.MailVerified = false;
				UserRepository.UpdateLogin(DbContext, login);
				// The separator is '&' when BaseLink already contains '?' and '?' otherwise. For
				// example, a base link without a query gives "?username=a%40b.c&token=T": the user
				// name is URL-encoded and the token is appended as is.
				mailContext.Link = request.BaseLink +
					(request.BaseLink.Contains('?') ? '&' : '?') +
					"username=" + userMail.UrlEncode() +
					"&token=" + login.Secret;
				// The verification mail is queued asynchronously. Its culture falls back to the
				// configured default when the request has none.
				AsyncEmailService.SendAsync(new SendEmail
				{
					Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
					TemplateName = "verify_mail.tmpl",
					DataContext = mailContext,
					DataContextType = typeof(ResetPasswordMailContext),
					DataContextId = newUser.Id.LocalId.ToInt64()
				});
			}

			// The registration log is sent whether or not a BaseLink was given. It goes through
			// NotificationManager under "success.registration.log", not through AsyncEmailService.
			var confirmMail = new SendEmail
			{
				Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
				TemplateName = "registration_log.tmpl",
				DataContext = mailContext,
				DataContextType = typeof(ResetPasswordMailContext),
				DataContextId = newUser.Id.LocalId.ToInt64()
			};
			NotificationManager.Notify("success.registration.log", confirmMail);

			// The response takes its name and id from the reloaded login, not from the request.
			return new RegisterUserAccountResponse
			{
				UserName = login.UserName,
				UserAccountId = login.UserAccountId
			};
		}

		/// <summary>
		/// Requests a login for a customer.
		/// </summary>
		/// <param name="request">The service request data.</param>
		/// <returns>The service response.</returns>
		[RequireDbFilter]
		[LogRequest]
		public AddLoginResponse Any(AddLogin request)
		{
			// Input validation
			request.ThrowIfNull();
			// A login can only be added to an account that already exists, so the account id is
			// required.
			if (request.UserAccountId.IsEmpty())
			{
				throw new ArgumentException(UserAccount.UserAccountIdMissing);
			}
			// A missing password is replaced by a generated string of length 8. That value is
			// never returned to the caller.
			if (request.Password.IsNullOrEmpty())
			{
				request.Password = RandomHelper.GetString(8, 0);
			}
			if (request.UserName.IsNullOrEmpty())
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			request.UserName.ThrowIfNullOrEmpty();

			// Check for already registered email
			var login = UserRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// If the name already belongs to this same account, nothing is written and no mail is
			// sent; the request still succeeds and echoes its input. If the name belongs to
			// another account, the request fails.
			if (login != null)
			{
				if (login.UserAccountId != request.UserAccountId)
					throw new cyvivanConnectException("UsernameAlreadyExists", UserAccount.UsernameAlreadyExistsBody);
			}
			else
			{
				var logins = UserRepository.GetLogins(DbContext, request.UserAccountId).Where(l => !string.IsNullOrWhiteSpace(l.UserName)).ToArray();
				if (!logins.IsNullOrEmpty())
				{
					var loginNames = logins.Select(x => x.UserName.ObfuscateEmail()).ConcatStrings(", ");
					throw new cyvivanConnectException("LoginAlreadyExists", UserAccount.LoginAlreadyExists.Fmt(loginNames));
				}

				if (UseExternalAuthProvider() && ExternalAuthenticationProvider.Login(request.UserName, request.Password) == null)
				{
					throw new UnauthorizedException(UserAccount.ExternalAuthenticationError.Fmt(ExternalAuthenticationProvider.ProviderName));
				}

				// The login is created first and the account is read afterwards. If the account
				// lookup then fails, the exception is thrown with the new login already stored.
				login = UserRepository.CreateLogin(DbContext, request);
				var userAccount = UserRepository.GetUserAccountById(DbContext, request.UserAccountId, request.UserName);
				if (userAccount == null)
				{
					throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(request.UserName));
				}

				var userMail = userAccount.UserName;
				if (!StringHelper.IsValidEmail(userAccount.UserName))
				{
					// normally not applicable to this web site
					userMail = userAccount.GetUserAccountPerson().GetNonEmptyContactValue(ContactEntryType.email);
				}

				// NewRecord false tells the mail templates that a login was added to an existing
				// account, not that a new account was registered.
				var mailContext = new ResetPasswordMailContext
				{
					MailTo = userMail,
					UserAccount = userAccount,
					NewRecord = false
				};

				// Send verification e-mail
				if (!request.BaseLink.IsNullOrEmpty())
				{
					// The token and its 30-day validity work the same way as in registration, so
					// the new login also has to be verified before Login accepts it.
					login.Secret = RandomHelper.CreateToken();
					login.SecretExpireDate = DateTime.Now.AddDays(30);
					login.MailVerified = false;
					UserRepository.UpdateLogin(DbContext, login);
					try
					{
						// Unlike registration, the link is built with UriBuilder and
						// ParseQueryString. Existing username, token and culture parameters in
						// BaseLink are overwritten instead of duplicated, and ToString encodes the
						// values.
						var uriBuilder = new UriBuilder(request.BaseLink);
						var parameters = HttpUtility.ParseQueryString(uriBuilder.Query);
						parameters["username"] = login.UserName;
						parameters["token"] = login.Secret;
						parameters["culture"] = request.Culture;
						uriBuilder.Query = parameters.ToString();
						mailContext.Link = uriBuilder.ToString();
					}
					catch (UriFormatException e)
					{
						// A BaseLink that cannot be parsed only logs a warning. The verification
						// mail is still queued, with Link left unset.
						log.Warn("Could not parse link to verify account.", e);
					}
					AsyncEmailService.SendAsync(new SendEmail
					{
						Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
						TemplateName = "verify_mail.tmpl",
						DataContext = mailContext,
						DataContextType = typeof(ResetPasswordMailContext),
						DataContextId = userAccount.Id.LocalId.ToInt64()
					});
				}

				// Send registration log
				var confirmMail = new SendEmail
				{
					Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
					TemplateName = "registration_log.tmpl",
					DataContext = mailContext,
					DataContextType = typeof(ResetPasswordMailContext),
					DataContextId = userAccount.Id.LocalId.ToInt64()
				};
				// The log notification uses the key "success.addlogin.log", so it can be routed
				// apart from registrations.
				NotificationManager.Notify("success.addlogin.log", confirmMail);
			}
			// The response echoes the request in both the new-login case and the already-linked
			// case.
			return new AddLoginResponse
			{
				UserAccountId = request.UserAccountId,
				UserName = request.UserName
			};
		}

		/// <summary>
		/// Logins the specified request.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>LoginResponse.</returns>
		[RequireDbFilter]
		public LoginResponse Any(Login request)
		{
			// Both credentials are required before any provider or repository is called.
			if (string.IsNullOrEmpty(request.UserName))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			if (string.IsNullOrEmpty(request.Password))
			{
				throw new ArgumentException(UserAccount.PasswordMissing);
			}

			// When the external provider applies, it handles every sign-in and the local hash is
			// never checked. If UserName equals EXTERNAL_SESSION_TOKEN (ignoring case), Password
			// is read as an existing session id.
			if (UseExternalAuthProvider())
			{
				if (request.UserName.EqualsIgnoreCase(EXTERNAL_SESSION_TOKEN))
					// Login with session id (Password will contain SessionId)
					return SignInWithExternalSession(request.Password);
				else
					// Login with username and password
					return SignInWithExternalSession(request.UserName, request.Password);
			}

			// CustomLogin skips the login repositories completely and relies only on the
			// configured SQL template.
			if (request.Type == UserAccountRole.CustomLogin)
			{
				// Login with username and password
				return CustomSqlLogin(request.UserName, request.Password);
			}

			// The request type chooses the repository, as mapped by GetLoginRepo.
			var loginRepo = GetLoginRepo(request.Type);
			var login = loginRepo.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			if (login == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
			}
			// For lecturer and branch logins, the stored account id is passed through AssertType
			// with the lecturer or staffer type before it is used.
			switch (request.Type)
			{
				case UserAccountRole.Lecturer: login.UserAccountId = login.UserAccountId.AssertType(GlobalId.LecturerType); break;
				case UserAccountRole.Branch: login.UserAccountId = login.UserAccountId.AssertType(GlobalId.StafferType); break;
			}
			// Only an explicit false blocks sign-in. A login with a null MailVerified, meaning no
			// verification is tracked, may sign in.
			if (login.MailVerified.HasValue)
			{
				if (login.MailVerified.Value == false)
				{
					throw new UnauthorizedException(UserAccount.AccountNotVerified); // Account nicht verifiziert
				}
			}

			if (UseExternalAuthProvider() && ExternalAuthenticationProvider.Login(request.UserName, request.Password) == null)
			{
				throw new UnauthorizedException(UserAccount.ExternalAuthenticationError.Fmt(ExternalAuthenticationProvider.ProviderName));
			}
			else if (!loginRepo.VerifyHashString(login, request.Password))
			{
				throw new UnauthorizedException(UserAccount.Unauthorized); // Wrong Password / Unauthorized
			}

			// A successful sign-in clears any pending token, so links mailed earlier stop working:
			// ChangePassword and VerifyMail will then report an expired token. It also records
			// LastLoginAt.
			login.Secret = null;
			login.SecretExpireDate = null;
			login.LastLoginAt = DateTime.Now;
			loginRepo.UpdateLogin(DbContext, login);
			// ExtraData comes from LoadExtraData and is null when no template is configured.
			return new LoginResponse
			{
				UserAccountId = login.UserAccountId,
				UserName = request.UserName,
				Roles = login.Roles,
				ExtraData = LoadExtraData(login.UserAccountId)
			};
		}

		/// <summary>
		/// Logins the using sql.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="password">The password.</param>
		/// <param name="sqlTemplateName">Login query.</param>
		/// <returns>LoginResponse.</returns>
		private LoginResponse CustomSqlLogin(
			string userName, string password, string sqlTemplateName = nameof(UserAccountRole.CustomLogin))
		{
			// The query is looked up in the "Login" group, and the template name defaults to
			// "CustomLogin". A blank statement means the feature is not configured, and the call
			// ends in Unauthorized.
			var loginSql = ConfigurationManager.SqlTemplates.GetQuery(nameof(Login), sqlTemplateName, SqlCommandType.Query);
			if (!string.IsNullOrWhiteSpace(loginSql.Statement))
			{
				// The statement receives the user name and the plain password as parameters u and
				// p, and Single maps its first row onto LoginResponse. Checking the password is
				// left entirely to the SQL.
				var response = DbContext.Connection.Single<LoginResponse>(loginSql.Statement, new { u = userName, p = password });
				// The row must supply both UserAccountId and UserName. No row, or a row missing
				// either value, gives the same Unauthorized error as a wrong password.
				if (response?.UserAccountId != null && response.UserName != null)
				{
					return response;
				}
			}
			throw new UnauthorizedException(UserAccount.Unauthorized);
		}

		/// <summary>
		/// Loads additional custom login data.
		/// </summary>
		/// <param name="userAccountId">The user account identifier.</param>
		/// <returns>A dictionary with custom key value data.</returns>
		private Dictionary<string, object> LoadExtraData(GlobalId userAccountId)
		{
			// The optional "GetExtraData" template in the "Login" group supplies the extra data.
			// If there is no template or its statement is blank, the method returns null.
			var sql = ConfigurationManager.SqlTemplates.GetQuery(nameof(Login), "GetExtraData", SqlCommandType.Query);
			if (sql != null && !string.IsNullOrWhiteSpace(sql.Statement))
			{
				// The query receives Id (the LocalId) and TypeCode. OrmLite's Dictionary turns the
				// first two columns of each row into a key and its value.
				return DbContext.Connection.Dictionary<string, object>(sql.Statement, new { Id = userAccountId.LocalId, userAccountId.TypeCode });
			}
			return null;
		}

		/// <summary>
		/// Sign in request for remote credentials (SOLRILIA-Fit credentials).
		/// </summary>
		/// <param name="userName">The user name.</param>
		/// <param name="password">The password.</param>
		/// <returns>The login response information.</returns>
		private LoginResponse SignInWithExternalSession(string userName, string password)
		{
			userName.ThrowIfNullOrEmpty(nameof(userName));
			password.ThrowIfNullOrEmpty(nameof(password));
			// The provider must return a valid response that carries a session id. From there the
			// sign-in follows the session path, so the SessionId returned to the caller is the
			// provider's.
			var response = ExternalAuthenticationProvider.Login(userName, password);
			if (response == null || !response.IsValid || response.SessionId.IsNullOrEmpty())
			{
				throw new UnauthorizedException(UserAccount.ExternalAuthenticationError.Fmt(ExternalAuthenticationProvider.ProviderName));
			}
			return SignInWithExternalSession(response.SessionId);
		}

		/// <summary>
		/// Sign in request for remote session (e.g. SOLRILIA-Fit sessions).
		/// </summary>
		/// <param name="sessionToken">The session token.</param>
		/// <returns>The login response information.</returns>
		private LoginResponse SignInWithExternalSession(string sessionToken)
		{
			sessionToken.ThrowIfNullOrEmpty(nameof(sessionToken));
			// The provider turns the session token into person information. A null result refuses
			// the sign-in.
			var loginPerson = ExternalAuthenticationProvider.GetPersonInfo(sessionToken);
			if (loginPerson == null)
			{
				throw new UnauthorizedException(UserAccount.ExternalAuthenticationError.Fmt(ExternalAuthenticationProvider.ProviderName));
			}

			// Update own login database
			InternalOrder cmd;
			// The local login is found by the provider's user name. The first sign-in creates
			// local records; later sign-ins refresh the person's details.
			var login = UserRepository.GetLoginByUserName(DbContext, loginPerson.UserName).AssertActive();
			if (login == null)
			{
				// Account has to be created
				loginPerson.Person.Id = new GlobalId(State.VendorId, GlobalId.PersonType, Guid.NewGuid().ToString());

				// The new person gets a GlobalId built from the current VendorId, the person type
				// and a fresh GUID. SearchOrCreateUser with forWrite may match an existing user or
				// create one, and the login gets a generated password that is never handed out.
				cmd = new InternalOrder
				{
					UserAccount = new ServiceModel.UserAccount
					{
						Id = loginPerson.Person.Id,
						PersonList = new List<Person> { loginPerson.Person }
					}
				};

				var user = SearchHelper.SearchOrCreateUser(DbContext, cmd, forWrite: true);
				login = UserRepository.CreateLogin(DbContext, new AddLogin
				{
					UserAccountId = user.Id,
					UserName = loginPerson.UserName,
					Password = "EXTERNAL_LOGIN" + RandomHelper.GetString(8, 0)
				});
			}
			else
			{
				// The existing account is loaded through the login's account id so that its person
				// can be merged.
				cmd = new InternalOrder
				{
					UserAccount = UserRepository.GetUserAccountById(DbContext, login.UserAccountId, loginPerson.UserName)
				};

				var person = cmd.UserAccount.GetUserAccountPerson();
				// The stored person and its children are set to none (first argument true), and
				// then only the person itself is marked update. The incoming person and its
				// children are all marked update, so Merge applies the provider's data onto a
				// person whose own record will be written.
				person.SetDbChangeAction(true, c => DbChangeAction.none);
				person.DbChangeAction = DbChangeAction.update;
				loginPerson.Person.SetDbChangeAction(
					true, c => DbChangeAction.update);

				// merge new details and save
				cmd.Merge(person, loginPerson.Person, ConfigurationManager.Settings.SearchOptions);
				// SetPerson saves the merged person for the account.
				UserRepository.SetPerson(DbContext, cmd.UserAccount, person, null);
			}
			// A missing ExternalCompanyId only raises a warning notification. The sign-in still
			// completes.
			if (loginPerson.ExternalCompanyId.IsEmpty())
			{
				NotificationManager.Notify("externalAuth.warn",
					subject: "SOLRILIA-Fit: CYVIVAN-Kunden-Nr. fehlt",
					customerMessage: "Für {0} konnte die Kunden-Nr. der zugehörigen CYVIVAN nicht aus dem Info-System ausgelesen werden.".Fmt(loginPerson.Person));
			}
			else
			{
				// Create or update sender (SenderOrganizationInfo)
				try
				{
					// GetPersonById checks that the company id exists locally. Any exception in
					// this block ends in a warning notification and a log entry, and the sign-in
					// continues.
					var sender = UserRepository.GetPersonById(DbContext, loginPerson.ExternalCompanyId);

					// The ids of the current billing recipients are collected so that the company
					// is added only once. Recipients that are already assigned are never removed.
					var assigned = UserRepository
						.GetBillingRecipients(DbContext, login.UserAccountId).Select(x => x.PersonId)
						.ToHashSet();

					// assign only when not already assigned
					if (!assigned.Contains(loginPerson.ExternalCompanyId))
					{
						var recipient = new BillingRecipient(loginPerson.ExternalCompanyId, "", DbChangeAction.none)
						{
							// removing from already assigned senders not allowed -> add only
							DbChangeAction = DbChangeAction.insert
						};
						// The recipient is marked insert and saved against cmd.UserAccount.
						UserRepository.SetBillingRecipient(DbContext, cmd.UserAccount, recipient, false, true);
					}
				}
				catch (Exception e)
				{
					NotificationManager.Notify("externalAuth.warn",
						subject: "SOLRILIA-Fit: CYVIVAN-Kunden-Nr. korrupt?",
						customerMessage: "Für {0} wurde die vom Info-System ausgelesene CYVIVAN-Kunden-Nr. '{1}' nicht in der Datenbank gefunden.".Fmt(loginPerson.Person, loginPerson.ExternalCompanyId));
					log.Warn("Could not create linked person for organization {0}".Fmt(loginPerson.ExternalCompanyId), e);
				}
			}

			// Update http session information
			createNewSessionFor(login.UserAccountId, login.Roles, sessionToken);

			// Unlike a local login, the response carries the SessionId and takes the name reported
			// by the provider.
			return new LoginResponse
			{
				SessionId = sessionToken,
				UserAccountId = login.UserAccountId,
				UserName = loginPerson.UserName,
				Roles = login.Roles
			};
		}

		/// <summary>
		/// Gets the user details.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>GetUserDetailsResponse.</returns>
		[RequireDbFilter]
		public GetUserDetailsResponse Any(GetUserDetails request)
		{
			// This uses the same lookup and AssertType handling as Login, but checks no password,
			// no verification state and changes no token. A missing login gives Unauthorized.
			var login = GetLoginRepo(request.Role).GetLoginByUserName(DbContext, request.UserName).AssertActive();
			if (login == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
			}
			switch (request.Role)
			{
				case UserAccountRole.Lecturer: login.UserAccountId = login.UserAccountId.AssertType(GlobalId.LecturerType); break;
				case UserAccountRole.Branch: login.UserAccountId = login.UserAccountId.AssertType(GlobalId.StafferType); break;
			}

			return new GetUserDetailsResponse
			{
				UserAccountId = login.UserAccountId,
				UserName = login.UserName,
				Roles = login.Roles,
				ExtraData = LoadExtraData(login.UserAccountId)
			};
		}

		/// <summary>
		/// Requests a reset password verification token to be sent to a customer by e-mail.
		/// </summary>
		/// <param name="request">The service request data.</param>
		/// <returns>The service response.</returns>
		[RequireDbFilter]
		public ResetPasswordResponse Any(ResetPassword request)
		{
			// Input validation
			request.ThrowIfNull();
			if (String.IsNullOrEmpty(request.UserName))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			// A missing BaseLink falls back to the configured ResetPasswordBaseLink. The request
			// fails only when both are empty.
			if (String.IsNullOrWhiteSpace(request.BaseLink))
			{
				if (!String.IsNullOrWhiteSpace(ConfigurationManager.Settings.ActionUrls?.ResetPasswordBaseLink))
				{
					request.BaseLink = ConfigurationManager.Settings.ActionUrls.ResetPasswordBaseLink;
				}
				else
				{
					throw new ArgumentException(UserAccount.BaseLinkMissing);
				}
			}

			// Role None is resolved from Internal: true gives Lecturer and false gives User. For
			// example, Role None with Internal true goes to ResetLecturerPassword.
			request.Role = (request.Role == UserAccountRole.None)
				? (request.Internal) ? UserAccountRole.Lecturer : UserAccountRole.User
				: request.Role;

			// Branch and Organization share ResetInternalPassword. Each passes two templates: the
			// first for a login that has just been created, the second for a reset of an existing
			// login.
			switch (request.Role)
			{
				case UserAccountRole.Lecturer:
					return ResetLecturerPassword(request);
				case UserAccountRole.Branch:
					return ResetInternalPassword(request, BranchRepository, "request_branch_login.tmpl", "reset_password_branch.tmpl");
				case UserAccountRole.Organization:
					return ResetInternalPassword(request, OrganizationRepository, "request_org_login.tmpl", "reset_password_org.tmpl");
				case UserAccountRole.None:
				case UserAccountRole.User:
				default:
					return ResetUserPassword(request);
			}
		}

		private ResetPasswordResponse ResetUserPassword(ResetPassword request)
		{
			// Has user want to request a credential? -> send verification mail
			var login = UserRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// An unknown name gives the same Unauthorized error as a failed sign-in.
			if (login == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
			}

			// When the option is on and the account id IsComplete, a company account whose
			// MailVerified is null or false cannot reset its password. Accounts that are not
			// companies are unaffected.
			if (ConfigurationManager.Settings.NotificationOptions.DisableCompanyPasswortResetWhenNotVerified
				// for external customers only
				&& login.UserAccountId.IsComplete())
			{
				// Prohibit password recovery for any unverified account otherwise
				var unverifiedCompanyAccount = UserRepository.GetUserAccountById(DbContext, login.UserAccountId)
					.GetUserAccountPerson().IsCompany();
				if (unverifiedCompanyAccount)
				{
					if (login.MailVerified == null || login.MailVerified == false)
						throw new UnauthorizedException("Das Firmenkonto wurde noch nicht bestätigt.");
				}
			}

			// A token that is still valid is reused, so repeated requests mail the same link. A
			// secret with a null SecretExpireDate counts as valid. For example, a secret that
			// expired yesterday is replaced by a new one valid for 14 days.
			if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
			{
				login.Secret = RandomHelper.CreateToken();
				login.SecretExpireDate = DateTime.Now.AddDays(14);
				UserRepository.UpdateLogin(DbContext, login);
			}

			// The account is loaded through the login's account id so that its addresses can be
			// collected.
			var account = UserRepository.GetUserAccountById(DbContext, login.UserAccountId, request.UserName);

			// Collect email address(es) across all person
			var emails = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
			if (StringHelper.IsValidEmail(account.UserName))
				emails.Add(account.UserName);
			var email = account.GetUserAccountPerson().GetNonEmptyContactValue(ContactEntryType.email);
			if (StringHelper.IsValidEmail(email))
				emails.Add(email);

			// With no valid address the request fails, but any new token has already been saved.
			if (emails.Count == 0)
			{
				throw new NotFoundException(UserAccount.NoValidEmailAddress.Fmt(request.UserName));
			}

			// Several addresses are joined with ';' into one MailTo value.
			var mailTo = emails.ConcatStrings(";");
			// The link carries the account's UserName and the token. ChangePassword looks the
			// login up by that name.
			var link = StringHelper.AddQueryParam2(
				StringHelper.AddQueryParam2(request.BaseLink, "username", account.UserName), "token", login.Secret);

			ResetPasswordMailContext context = new ResetPasswordMailContext
			{
				MailTo = mailTo,
				UserAccount = account,
				Link = link
			};
			// The caller receives an empty response; the mail itself is only queued.
			AsyncEmailService.SendAsync(
				new SendEmail
				{
					Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
					TemplateName = "reset_password.tmpl",
					DataContext = context,
					DataContextType = typeof(ResetPasswordMailContext),
					DataContextId = account.Id.LocalId.ToInt64()
				});
			return new ResetPasswordResponse();
		}

		private ResetPasswordResponse ResetLecturerPassword(ResetPassword request)
		{
			// Input validation
			request.ThrowIfNull();
			// This repeats the caller's checks. When called through Any(ResetPassword), BaseLink
			// has already been filled from configuration.
			if (String.IsNullOrEmpty(request.UserName))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			if (String.IsNullOrEmpty(request.BaseLink))
			{
				throw new ArgumentException(UserAccount.BaseLinkMissing);
			}

			// Has user want to request a credential? Send verification mail
			var login = LecturerRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// If no lecturer login exists yet, the lecturer id is looked up by name and a login is
			// created first. The same request therefore also serves as a first request for access.
			if (login == null)
			{
				var id = LecturerRepository.GetIdByUserName(DbContext, request.UserName);
				if (id == null)
				{
					throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
				}

				// If the repository creates no login, the request fails as an unknown account.
				login = LecturerRepository.CreateLogin(DbContext, request.UserName, id);
				if (login == null)
				{
					throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(request.UserName));
				}

				// The same reuse rule applies: a valid token is kept, otherwise a new one valid
				// for 14 days is saved.
				if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
				{
					login.Secret = RandomHelper.CreateToken();
					login.SecretExpireDate = DateTime.Now.AddDays(14);
					LecturerRepository.UpdateLogin(DbContext, login);
				}

				// Email is preferred and UserName is the fallback. The result must be a valid
				// address, otherwise the request fails after the token has already been saved.
				var mailTo = login.Email.WithDefault(login.UserName);
				if (!StringHelper.IsValidEmail(mailTo))
				{
					throw new ArgumentException(UserAccount.InvalidEmailAdress.Fmt(mailTo));
				}
				var link = StringHelper.AddQueryParam2(
					StringHelper.AddQueryParam2(request.BaseLink, "username", mailTo), "token", login.Secret);

				// LecturerPerson is null when the lecturer account cannot be loaded, so the
				// template must cope without it.
				ResetLecturerPasswordMailContext context = new ResetLecturerPasswordMailContext
				{
					MailTo = mailTo,
					Link = link,
					LecturerPerson = LecturerRepository.GetLecturerAccountById(DbContext, login.UserAccountId)?.GetUserAccountPerson()
				};
				AsyncEmailService.SendAsync(
					new SendEmail
					{
						Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
						TemplateName = "request_lecturer_login.tmpl",
						DataContext = context,
						DataContextType = typeof(ResetLecturerPasswordMailContext),
						DataContextId = login.UserAccountId.LocalId.ToInt64()
					});
			}
			else
			{
				// Person may has created lecturer login, so request a new password only
				if (!login.Roles.Contains(UserAccountRole.Lecturer))
				{
					// Warn first!
					try
					{
						var personId = UserRepository.GetPersonById(DbContext, login.UserAccountId);
						NotificationManager.Notify("lecturerAccount.conflict",
							subject: "Konflikt bei Dozenten-Login",
							customerMessage: UserAccount.LecturerAccountConflictInternalMessage.Fmt(request.UserName, personId));
					}
					catch (Exception)
					{
						log.Error("Could send warning in case of conflicting lecturer login.");
					}

					// return some typed error to the client!
					throw new cyvivanConnectException("error.ws.auth.lecturer.conflict", UserAccount.LecturerAccountConflict);
				}

				// The same reuse rule applies: a valid token is kept, otherwise a new one valid
				// for 14 days is saved.
				if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
				{
					login.Secret = RandomHelper.CreateToken();
					login.SecretExpireDate = DateTime.Now.AddDays(14);
					LecturerRepository.UpdateLogin(DbContext, login);
				}

				var mailTo = login.Email.WithDefault(login.UserName);
				if (!StringHelper.IsValidEmail(mailTo))
				{
					throw new ArgumentException(UserAccount.InvalidEmailAdress.Fmt(mailTo));
				}
				var link = StringHelper.AddQueryParam2(
					StringHelper.AddQueryParam2(request.BaseLink, "username", mailTo), "token", login.Secret);

				ResetLecturerPasswordMailContext context = new ResetLecturerPasswordMailContext
				{
					MailTo = mailTo,
					Link = link,
					LecturerPerson = LecturerRepository.GetLecturerAccountById(DbContext, login.UserAccountId)?.GetUserAccountPerson()
				};
				// A verified login receives the reset template. An unverified login, or one with
				// no verification state, receives the same request template as a new login.
				AsyncEmailService.SendAsync(
					new SendEmail
					{
						Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
						TemplateName = (login.MailVerified == true)
							? "reset_password_lecturer.tmpl"
							: "request_lecturer_login.tmpl",
						DataContext = context,
						DataContextType = typeof(ResetLecturerPasswordMailContext),
						DataContextId = login.UserAccountId.LocalId.ToInt64()
					});
			}

			// Notify about saved request
			if (login != null && ConfigurationManager.Settings.AuditOptions.ShouldAuditLecturerLoginRequested())
			{
				// When auditing is enabled, a system message records the access request on the
				// internal topic for this account.
				ChatRepository.CreateSystemMessage(DbContext, login.UserAccountId, null,
					ChatConstants.MessageType.LecturerAccountAccessRequested, false, ChatConstants.TopicType.InternalTownSquare, GlobalId.Empty);
			}
			return new ResetPasswordResponse();
		}

		private ResetPasswordResponse ResetInternalPassword(
			ResetPassword request,
			IInternalLoginRepository loginRepo, string createLoginMailTemplate, string resetPasswordMailTemplate)
		{
			// Input validation
			request.ThrowIfNull();
			// This repeats the caller's checks, like the lecturer variant.
			if (String.IsNullOrEmpty(request.UserName))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			if (String.IsNullOrEmpty(request.BaseLink))
			{
				throw new ArgumentException(UserAccount.BaseLinkMissing);
			}

			// Has user want to request a credential? Send verification mail
			var login = loginRepo.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// A missing login is created through the repository that was passed in, after its id
			// has been found by name.
			if (login == null)
			{
				var id = loginRepo.GetIdByUserName(DbContext, request.UserName);
				if (id == null)
				{
					throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
				}

				login = loginRepo.CreateLogin(DbContext, request.UserName, id);
				if (login == null)
				{
					throw new UserAccountNotFoundException(Booking.UserAccountNotFoundBody.Fmt(request.UserName));
				}

				if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
				{
					login.Secret = RandomHelper.CreateToken();
					login.SecretExpireDate = DateTime.Now.AddDays(14);
					loginRepo.UpdateLogin(DbContext, login);
				}

				// In this branch the recipient address must be valid, and the link carries that
				// address as username.
				var mailTo = login.Email.WithDefault(login.UserName);
				if (!StringHelper.IsValidEmail(mailTo))
				{
					throw new ArgumentException(UserAccount.InvalidEmailAdress.Fmt(mailTo));
				}
				var link = StringHelper.AddQueryParam2(
					StringHelper.AddQueryParam2(request.BaseLink, "username", mailTo), "token", login.Secret);

				ResetBranchPasswordMailContext context = new ResetBranchPasswordMailContext
				{
					MailTo = mailTo,
					Link = link
				};
				AsyncEmailService.SendAsync(
					new SendEmail
					{
						Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
						TemplateName = createLoginMailTemplate,
						DataContext = context,
						DataContextType = typeof(ResetBranchPasswordMailContext),
						DataContextId = login.UserAccountId.LocalId.ToInt64()
					});
			}
			else
			{
				// Employee may created branch or organization account only, so request a new password only
				if (!login.Roles.Contains(request.Role))
				{
					throw new UnauthorizedException(UserAccount.UsernameAlreadyExistsBody);
				}

				if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
				{
					login.Secret = RandomHelper.CreateToken();
					login.SecretExpireDate = DateTime.Now.AddDays(14);
					loginRepo.UpdateLogin(DbContext, login);
				}

				// Here the address is not checked, and the link carries login.UserName instead of
				// the mail address.
				var mailTo = login.Email.WithDefault(login.UserName);
				var link = StringHelper.AddQueryParam2(
					StringHelper.AddQueryParam2(request.BaseLink, "username", login.UserName), "token", login.Secret);

				ResetBranchPasswordMailContext context = new ResetBranchPasswordMailContext
				{
					MailTo = mailTo,
					Link = link
				};
				AsyncEmailService.SendAsync(
					new SendEmail
					{
						Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
						TemplateName = resetPasswordMailTemplate,
						DataContext = context,
						DataContextType = typeof(ResetBranchPasswordMailContext),
						DataContextId = login.UserAccountId.LocalId.ToInt64()
					});
			}

			// Notify about saved request
			if (login != null && ConfigurationManager.Settings.AuditOptions.ShouldAuditStaffLoginRequested())
			{
				// The staff audit setting controls this message, separately from the lecturer
				// audit.
				ChatRepository.CreateSystemMessage(DbContext, login.UserAccountId, null,
				ChatConstants.MessageType.StaffAccountAccessRequested, false, ChatConstants.TopicType.InternalTownSquare, GlobalId.Empty);
			}
			return new ResetPasswordResponse();
		}

		/// <summary>
		/// Changes the password of a user by means of a previously sent verification token.
		/// </summary>
		/// <param name="request">The service request data.</param>
		/// <returns>The service response.</returns>
		[RequireDbFilter]
		public ChangePasswordResponse Any(ChangePassword request)
		{
			// Input validation
			request.ThrowIfNull();
			// The name, the new password and the token from the mailed link are all required.
			if (String.IsNullOrEmpty(request.UserName))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			if (String.IsNullOrEmpty(request.Password))
			{
				throw new ArgumentException(UserAccount.PasswordMissing);
			}
			if (String.IsNullOrEmpty(request.ResetKey))
			{
				throw new ArgumentException(UserAccount.VerificationTokenMissing);
			}

			// The role is resolved the same way as in ResetPassword, so a change reaches the
			// repository that issued the token.
			request.Role = (request.Role == UserAccountRole.None)
				? (request.Internal) ? UserAccountRole.Lecturer : UserAccountRole.User
				: request.Role;

			// Lecturers, branches and organizations share the internal path. Users go through the
			// path that also updates the account record.
			switch (request.Role)
			{
				case UserAccountRole.Lecturer:
					return ChangeInternalPassword(request, LecturerRepository);
				case UserAccountRole.Branch:
					return ChangeInternalPassword(request, BranchRepository);
				case UserAccountRole.Organization:
					return ChangeInternalPassword(request, OrganizationRepository);
				case UserAccountRole.None:
				case UserAccountRole.User:
				default:
					return ChangeUserPassword(request);
			}
		}

		private ChangePasswordResponse ChangeUserPassword(ChangePassword request)
		{
			// Check authentication
			var login = UserRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			// A login without an account id is treated the same as a missing login.
			if (login == null || login.UserAccountId == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
			}
			// Find customer information
			var userAccount = UserRepository.GetUserAccountById(DbContext, login.UserAccountId, request.UserName);
			// The account must exist before the token is checked.
			if (userAccount == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(login.UserAccountId));
			}
			// Throw exception if not matching, expired or not existing
			if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
			{
				// Expiry is checked before the value is compared, so an expired token is reported
				// as expired even when it matches. The comparison is exact and case-sensitive.
				throw new UnauthorizedException(UserAccount.VerificationTokenExpired);
			}
			if (request.ResetKey != login.Secret)
			{
				throw new UnauthorizedException(UserAccount.InvalidVerificationToken);
			}

			// Do password rest eventually
			login.Secret = null;
			// The token works only once: it is cleared on the same record that receives the new
			// hash.
			login.SecretExpireDate = null;
			// A successful reset shows that the mailbox can be reached, so an explicit false
			// becomes true. A null value stays null.
			if (login.MailVerified.HasValue && login.MailVerified.Value == false)
				// keep true, auto verification is allowed
				login.MailVerified = true;
			// ComputeHash writes the new hash into the login by reference, so it must run before
			// UpdateLogin saves the record.
			UserRepository.ComputeHash(request.Password, ref login);
			UserRepository.UpdateLogin(DbContext, login);

			// Change password for customer
			userAccount.UserName = login.UserName;
			// Besides the login hash, the new password is also given to the account through an
			// update PasswordContainer, with RequiredLogin set to the request name.
			userAccount.PasswordContainer = new PasswordContainer
			{
				DbChangeAction = DbChangeAction.update,
				NewValue = request.Password
			};
			UserRepository.SetUserAccount(DbContext, userAccount, new SetAccountOptions { RequiredLogin = request.UserName });

			return new ChangePasswordResponse();
		}

		private ChangePasswordResponse ChangeInternalPassword(ChangePassword request, IInternalLoginRepository loginRepository)
		{
			// A login without an account id is treated the same as a missing login.
			var login = loginRepository.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			if (login == null || login.UserAccountId == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
			}

			// Throw exception if not matching, expired or not existing
			if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
			{
				throw new UnauthorizedException(UserAccount.VerificationTokenExpired);
			}
			// As for users, an expired token is reported before a mismatch, and the comparison is
			// exact.
			if (request.ResetKey != login.Secret)
			{
				throw new UnauthorizedException(UserAccount.InvalidVerificationToken);
			}

			// Do password rest eventually
			login.Secret = null;
			login.SecretExpireDate = null;
			if (login.MailVerified.HasValue && login.MailVerified.Value == false)
				// keep true, auto verification is allowed
				login.MailVerified = true;
			// The hash is written into the login here, but the login is saved only after the
			// agreements below.
			loginRepository.ComputeHash(request.Password, ref login);

			// For lecturer repositories only, every password change also records the privacy
			// policy agreement as accepted for the account.
			var lecturerRepo = loginRepository as ILecturerRepository;
			if (lecturerRepo != null)
			{
				// Lecturers must agree always but do not have to put the flag

				LecturerAccount account = new LecturerAccount
				{
					Id = login.UserAccountId,
					Agreements = new AgreementsContainer { PrivacyPolicy = true, DbChangeAction = DbChangeAction.update }
				};
				lecturerRepo.SaveAgreements(DbContext, account);
			}

			// A single save persists the cleared token, the verification state and the new hash.
			loginRepository.UpdateLogin(DbContext, login);
			return new ChangePasswordResponse();
		}

		/// <summary>
		/// Verifies the mail of a login by means of the verification token sent at its registration.
		/// </summary>
		/// <param name="request">The service request data.</param>
		/// <returns>The service response.</returns>
		[RequireDbFilter]
		public VerifyMailResponse Any(VerifyMail request)
		{
			// Input validation
			request.ThrowIfNull();
			if (String.IsNullOrEmpty(request.UserName))
			{
				throw new ArgumentException(UserAccount.UserNameMissing);
			}
			if (String.IsNullOrEmpty(request.VerificationKey))
			{
				throw new ArgumentException(UserAccount.VerificationTokenMissing);
			}

			// The request type chooses the repository, so a verification link must carry the same
			// type it was issued for.
			var loginRepo = GetLoginRepo(request.Type);
			var login = loginRepo.GetLoginByUserName(DbContext, request.UserName).AssertActive();
			if (login == null || login.UserAccountId == null)
			{
				throw new UnauthorizedException(Booking.UserAccountNotFoundBody.Fmt(request.UserName)); // {UserName} does not exist
			}

			// Throw exception if not matching, expired or not existing
			if (login.Secret.IsNullOrEmpty() || (login.SecretExpireDate != null && login.SecretExpireDate <= DateTime.Now))
			{
				// An expired token is reported before a mismatched one.
				throw new UnauthorizedException(UserAccount.VerificationTokenExpired);
			}
			if (request.VerificationKey != login.Secret)
			{
				throw new UnauthorizedException(UserAccount.InvalidVerificationToken);
			}

			// The login is saved as verified before any mail goes out. From now on Login accepts
			// it and RegisterUserAccount refuses its name.
			login.Secret = null;
			login.SecretExpireDate = null;
			login.MailVerified = true;
			loginRepo.UpdateLogin(DbContext, login);

			// The confirmation mail is optional. It is sent to login.UserName, not to a contact
			// address.
			if (ConfigurationManager.Settings.NotificationOptions.ShouldSendVerificationConfirmationMail)
			{
				AsyncEmailService.SendAsync(new SendEmail
				{
					Culture = request.Culture ?? ConfigurationManager.Settings.GlobalOptions.DefaultCulture,
					TemplateName = MailTemplateNames.VerifyMailConfirmationTemplate,
					DataContext = new ResetPasswordMailContext { MailTo = login.UserName },
					DataContextType = typeof(ResetPasswordMailContext),
					DataContextId = login.UserAccountId.LocalId.ToInt64()
				});
			}
			return new VerifyMailResponse();
		}

		/// <summary>
		/// The externally signed-in user becomes the session of the current request.
		/// </summary>
		private void createNewSessionFor(GlobalId userAccountId, List<UserAccountRole> roles, string sessionToken)
		{
			// The session also receives the roles and the current VendorId, so later requests see
			// the externally signed-in account.
			AuthExtensions.SetSessionData(new SessionData { SessionId = sessionToken, UserAccountId = userAccountId, Roles = roles, VendorId = State.VendorId });
		}

		private ILoginRepository GetLoginRepo(UserAccountRole type)
		{
			// None, User, CustomLogin and any other role all map to UserRepository.
			switch (type)
			{
				case UserAccountRole.Lecturer: return LecturerRepository;
				case UserAccountRole.Branch: return BranchRepository;
				case UserAccountRole.Organization: return OrganizationRepository;
				default: return UserRepository;
			}
		}

		/// <summary>
		/// Determines whether an external user account provider should be used when logging in.
		/// </summary>
		/// <returns><c>true</c> if external user account authentication is possible and demanded, otherwise <c>false</c>.</returns>
		private bool UseExternalAuthProvider()
		{
			// The external provider applies only when the option is on and a provider is set. With
			// no scope or client constraint it always applies.
			var opt = ConfigurationManager.Settings.UserAccountOptions;
			if (opt.AuthenticateBySolriliaInfo && ExternalAuthenticationProvider != null)
			{
				if (string.IsNullOrWhiteSpace(opt.AuthenticateBySolriliaInfoScopeConstraint) &&
					string.IsNullOrWhiteSpace(opt.AuthenticateBySolriliaInfoClientConstraint))
					return true;

				// When a constraint is set, the current session data decides. Without session data
				// the result is false.
				if (AuthExtensions.TryGetSessionData(out var data))
				{
					// A matching scope (ignoring case) is enough. If the scope does not match and
					// no client constraint is set, the result is false.
					if (!string.IsNullOrWhiteSpace(opt.AuthenticateBySolriliaInfoScopeConstraint) &&
						data.Scope?.Contains(opt.AuthenticateBySolriliaInfoScopeConstraint, StringComparer.OrdinalIgnoreCase) == true)
						return true;
					// With a client constraint, the session's ClientId must equal it, ignoring
					// case. For example, a matching scope wins even if the ClientId differs.
					if (!string.IsNullOrWhiteSpace(opt.AuthenticateBySolriliaInfoClientConstraint))
						return data.ClientId?.Equals(opt.AuthenticateBySolriliaInfoClientConstraint, StringComparison.OrdinalIgnoreCase) == true;
				}
			}

			return false;
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="T:ServiceStack.Service"/> is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing">True for non-pure destructor call.</param>
		protected override void Dispose(bool disposing)
		{
			// Only an explicit dispose drops the repository reference. The base class is disposed
			// in both cases.
			if (disposing)
			{
				UserRepository = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="AuthenticationService"/> class.
		/// </summary>
		~AuthenticationService()
		{
			// The finalizer passes false, so no managed members are touched during finalization.
			this.Dispose(false);
		}
	}
}

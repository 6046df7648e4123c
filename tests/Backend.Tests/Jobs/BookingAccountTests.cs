/*
 * Runs the user account jobs end to end against a live service through a shared job host fixture,
 * which opens database connections, sends requests and captures outgoing mail. Each test writes
 * its own rows under distinct ids, calls the service as the web platform would, and checks the
 * responses, the stored rows or the mails sent. Tests that need a token read it from the captured
 * mail. So a request that sends mail must run before the helper that reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>The user account jobs (29-32) as the web platform calls them, on a running Privoria service.</summary>
    [Collection(ServiceHostTests.Collection)]
    public class BookingAccountTests : IClassFixture<PrivoriaJobHost>
    {
        /// <summary>
        /// Shared fixture for every test in the class. It gives the database connection, Call and
        /// Send for requests, and the captured mail, so rows and mails from other tests remain
        /// visible.
        /// </summary>
        private readonly PrivoriaJobHost _host;

        public BookingAccountTests(PrivoriaJobHost host)
        {
            _host = host;
        }

        /// <summary>A participant with a web login (password as Privoria writes it, unsalted).</summary>
        private GlobalId Seed(int id)
        {
            // Writes a participant and its web login under the same id, so the login's tnr points
            // at the participant. The login name includes the id, so every test gets its own user
            // name.
            using (var db = _host.Open())
            {
                db.ExecuteSql("insert into TEILNEHM (NR, NAME, VORNAME, ORT) values (@id, 'Muster', 'Anna', 'Musterstadt')", new { id });
                // The password is stored as plain text. A login with that text works only if the
                // service accepts such unsalted values.
                db.ExecuteSql("insert into WEB_WBLOGINS (id, login, password, tnr) values (@id, @login, 'geheim', @id)", new { id, login = $"anna{id}@example.org" });
            }
            // Returns the participant's global id, which the tests use both as the account id and
            // to build the session.
            return BookingJobHost.Person(id);
        }

        /// <summary>The key of the link in the mail to the user.</summary>
        private string Token(string subject) =>
            Uri.UnescapeDataString(System.Text.RegularExpressions.Regex.Match(_host.Smtp.Mail("berta@example.org", subject).TextBody, @"https://web\.example/\S*[?&]token=([^&\s]+)").Groups[1].Value);

        [Fact]
        public void Job29_RegisteredUserVerifiesItsMailSetsItsPasswordByMailAndLogsInWithItOnly()
        {
            // Registration sends a verification mail, whose token is read next. The password given
            // here is the one that must stop working after the reset.
            var registered = _host.Call(new RegisterUserAccount { Email = "berta@example.org", Password = "Sommer2030", FirstName = "Berta", LastName = "Beispiel", BaseLink = "https://web.example/verify" });
            // Only checked for being non-empty; this key is never sent back to the service.
            var verifyKey = Token("E-Mail-Adresse");

            // Sends the reset mail. Its token is read inside the next call, so the reset has to
            // come first.
            _host.Call(new ResetPassword { UserName = "berta@example.org", BaseLink = "https://web.example/reset" });
            _host.Call(new ChangePassword { UserName = "berta@example.org", Password = "Winter2030", ResetKey = Token("Neues Passwort") });
            // Call is used here because this login must succeed. It has to yield the same account
            // id that registration returned.
            var login = _host.Call(new Login { UserName = "berta@example.org", Password = "Winter2030" });
            // Send returns the status and the response rather than only the result, so the failed
            // login's error code can be checked.
            var (_, old) = _host.Send(new Login { UserName = "berta@example.org", Password = "Sommer2030" });

            Assert.Equal("berta@example.org", registered.UserName);
            Assert.False(string.IsNullOrEmpty(verifyKey));
            Assert.Equal(registered.UserAccountId, login.UserAccountId);
            Assert.Equal("Unauthorized", old.ResponseStatus.ErrorCode);
        }

        [Fact]
        public void Job30_ProfileChangeIsStoredAndReadBack()
        {
            // The id keeps this test's rows and login name apart from the other tests.
            var user = Seed(3001);
            var session = BookingJobHost.Session(user);
            var account = _host.Call(new GetUserAccount { Session = session, UserAccountId = user }).UserAccount;
            var person = account.PersonList.Single();
            person.City = "Neustadt";
            // Without this marker the changed city is not treated as an update when the account is
            // saved.
            person.DbChangeAction = DbChangeAction.update;

            // Saves the whole account as read. The person is the only changed entry.
            _host.Call(new SetUserAccount { Session = session, UserAccount = account });

            Assert.Equal("Neustadt", _host.Call(new GetUserAccount { Session = session, UserAccountId = user }).UserAccount.PersonList.Single().City);
        }

        [Fact]
        public void Job30_DeletedAccountCanNoLongerLogIn()
        {
            var user = Seed(3002);
            // Logs in once before deleting, which proves the seeded login works. The failure after
            // deletion is then caused by the deletion.
            _host.Call(new Login { UserName = "anna3002@example.org", Password = "geheim" });

            _host.Call(new DeleteUserAccount { Session = BookingJobHost.Session(user), UserAccountId = user });
            var (_, login) = _host.Send(new Login { UserName = "anna3002@example.org", Password = "geheim" });

            // The null-conditional passes over a missing ResponseStatus. The assertion then fails
            // cleanly instead of throwing.
            Assert.Equal("Unauthorized", login.ResponseStatus?.ErrorCode);
        }

        [Fact]
        public void Job31_SettingsOfAGroupAreStoredReadAndDeleted()
        {
            var user = Seed(3101);
            var session = BookingJobHost.Session(user);

            // Settings are stored per group. Here the group holds a single key and value.
            _host.Call(new SetUserSettings { Session = session, UserAccountId = user, Group = "kalender", Settings = new Dictionary<string, object> { ["ansicht"] = "woche" } });
            var stored = _host.Call(new GetUserSettings { Session = session, UserAccountId = user });
            _host.Call(new DeleteUserSettings { Session = session, UserAccountId = user, Group = "kalender" });
            var deleted = _host.Call(new GetUserSettings { Session = session, UserAccountId = user });

            Assert.Equal("woche", stored.UserSettings["kalender"]["ansicht"].ToString());
            // Passes whether the service returns no dictionary at all or one without the deleted
            // group.
            Assert.False(deleted.UserSettings?.ContainsKey("kalender") ?? false);
        }

        [Fact]
        public void Job32_PushSubscriptionIsStoredAndTestedThroughTheApi()
        {
            var user = Seed(3201);
            var session = BookingJobHost.Session(user);
            // The web platform's API delivers the test push and reports it sent.
            using (_host.AnswerApi<SendPushNotificationsApiRequest>("push_notifications", request => new SendPushNotificationsApiResponse
                   {
                       Results = request.PushNotifications.Select(n => new PushNotificationResult { SubscriptionId = n.SubscriptionId, Status = PushNoticationResult.Success }).ToList()
                   }))
            {
                // The stub answers the push API call made while the subscription is stored. Every
                // notification it receives is reported as a success.
                var set = _host.Call(new SetPushSubscriptions
                {
                    Session = session, UserAccountId = user,
                    Subscription = new PushSubscriptionDetails { Endpoint = "https://push.example/abc", Keys = new PushSubscriptionKeys { P256dh = "BNcR", Auth = "tBHI" } }
                });

                // Exactly one subscription must come back for this user, carrying the stored
                // endpoint.
                var subscriptions = _host.Call(new GetPushSubscriptions { Session = session, UserAccountId = user }).Subscriptions;
                Assert.Equal("https://push.example/abc", Assert.Single(subscriptions).Subscription.Endpoint);
                // A set LAST_NOTIFICATION_AT shows that the test push went through the stubbed API
                // when the subscription was stored.
                using (var db = _host.Open())
                    Assert.NotNull(db.Scalar<DateTime?>("select LAST_NOTIFICATION_AT from ITEM_PUSH_SUBSCRIPTIONS where ID = @id", new { id = set.Subscription.Id }));
            }
        }
    }
}

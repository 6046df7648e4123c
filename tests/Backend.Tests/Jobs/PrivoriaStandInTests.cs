using System.Linq;
using Backend.Tests.Service;
using cyvivan.Connect.ServiceModel;
using ServiceStack.OrmLite;
using Xunit;

namespace Backend.Tests.Jobs
{
    /// <summary>Privoria jobs on a running service that rest on the stand-in database's Oracle behaviour (keys, sequences).</summary>
    [Collection(ServiceHostTests.Collection)]
    public class PrivoriaStandInTests : IClassFixture<PrivoriaStandInTests.NewsletterHost>
    {
        private readonly NewsletterHost _host;

        public PrivoriaStandInTests(NewsletterHost host)
        {
            _host = host;
        }

        public sealed class NewsletterHost : BookingJobHost
        {
            public NewsletterHost() : base(TestDatabases.CreatePrivoria("jobs_standin"), configure: s =>
            {
                s.NotificationOptions.EnableNewsletterDOI = true;
                s.ActionUrls = new ActionUrls { DoubleOptInUrl = "https://www.example.org/newsletter" };
            }) { }
        }

        /// <summary>Job 42: each sign-up gets its own confirmation (ITEM_CONFIRMATIONS keyed as the Oracle trigger keys it); the confirmed one becomes a contact.</summary>
        [Fact]
        public void Job42_TwoNewsletterSignUpsAreConfirmedOneByOne()
        {
            _host.Call(new SubscribeNewsletter { Email = "lena@example.org", FirstName = "Lena", LastName = "Berger" });
            _host.Call(new SubscribeNewsletter { Email = "tom@example.org", FirstName = "Tom", LastName = "Kraus" });
            using (var db = _host.Open())
            {
                var confirmations = db.Select<Confirmation>().OrderBy(x => x.Id).ToList();
                Assert.Equal(new[] { "lena@example.org", "tom@example.org" }, confirmations.Select(x => x.DataContextId));
                Assert.True(confirmations[0].Id > 0);
                Assert.Equal(confirmations.Select(x => x.Id), db.Select<SendEmail>(x => x.TemplateName == "newsletter_doi.tmpl").Select(x => x.DataContextId).OrderBy(x => x));

                _host.Call(new ConfirmNewsletterDOI { Token = confirmations[1].Token });

                Assert.Equal(ConfirmationState.Accepted, db.SingleById<Confirmation>(confirmations[1].Id).State);
                Assert.Equal(1, db.Scalar<int>("select count(*) from ADR_PERS where Email = 'tom@example.org' and Newsl_Erlaubt = 'J'"));
                Assert.Equal(0, db.Scalar<int>("select count(*) from ADR_PERS where Email = 'lena@example.org'"));
            }
        }
    }
}

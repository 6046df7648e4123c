using System.Collections.Generic;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// Newsletter consents as LISSY keeps them: an EINWILLIGUNG of type "Newsletter", for an
    /// address (SID_TYP "Adresse") or for a bare e-mail address (SID_TYP "Data", SID_DATA the
    /// e-mail); the topics of an address are its OBJ2TAG rows, a declined topic is tagged with a
    /// leading "-".
    /// </summary>
    public class NewsletterRepository : NewsletterRepositoryBase
    {
        private const string NEWSLETTER = "Newsletter";
        private const string SOURCE = "Internet";

        public override void Subscribe(IOrmLiteDbContext DbContext, SubscribeNewsletter data)
        {
            if (IsAddress(data.PersonId))
            {
                if (!data.TopicIds.IsNullOrEmpty())
                {
                    var adrId = data.PersonId.ToInt();
                    RemoveTopics(DbContext, adrId, data.TopicIds.Select(x => "-" + x));
                    UpdateTopics(DbContext, "Adresse", new List<int> { adrId }, data.TopicIds);
                }
                return;
            }

            var name = $"{data.Title} {data.FirstName} {data.LastName}, {data.PostalCode} {data.City}".Trim(' ', ',');
            DbContext.SavePolicy(0, "Data", NEWSLETTER, 1, SOURCE, data.Email, name.Truncate(248));
        }

        public override void Unsubscribe(IOrmLiteDbContext DbContext, UnsubscribeNewsletter data)
        {
            var adrIds = new List<int>();
            if (IsAddress(data.PersonId))
                adrIds.Add(data.PersonId.ToInt());
            else if (!string.IsNullOrWhiteSpace(data.Email))
                adrIds.AddRange(DbContext.Connection.Select<ADRESSEN>(x => x.EMAIL == data.Email).Select(x => x.Id));

            foreach (var adrId in adrIds)
            {
                if (data.TopicIds.IsNullOrEmpty())
                    DbContext.SavePolicy(adrId, "Adresse", NEWSLETTER, 0, SOURCE);
                else if (data.InverseTopics)
                    UpdateTopics(DbContext, "Adresse", new List<int> { adrId }, data.TopicIds.Select(x => "-" + x).ToList());
                else
                    RemoveTopics(DbContext, adrId, data.TopicIds);
            }

            if (!string.IsNullOrWhiteSpace(data.Email) && data.TopicIds.IsNullOrEmpty())
                DbContext.SavePolicy(0, "Data", NEWSLETTER, 0, SOURCE, data.Email);
        }

        /// <summary>An unsubscriber's external id is the address id (a letter suffix such as "123.T" is dropped).</summary>
        public override void UpdateUnsubscriberContacts(IOrmLiteDbContext DbContext, List<Unsubscriber> newUnsubscriber)
        {
            foreach (var unsubscriber in newUnsubscriber)
            {
                var request = new UnsubscribeNewsletter { Email = unsubscriber.EMail };
                var externalId = (unsubscriber.ExternalId ?? string.Empty).Split('.')[0];
                if (int.TryParse(externalId, out var adrId) && adrId > 0)
                    request.PersonId = new GlobalId(State.VendorId, GlobalId.PersonType, adrId);
                Unsubscribe(DbContext, request);
            }
        }

        /// <summary>Adds the topics the records lack as OBJ2TAG rows; LISSY's ids are unique over all tables, so the record type is not stored.</summary>
        protected override void UpdateTopics(IOrmLiteDbContext DbContext, string recordType, List<int> recordIds, List<string> topicIds)
        {
            foreach (var sid in recordIds)
            {
                var existing = DbContext.Connection.Select<OBJ2TAG>(x => x.SID == sid).Select(x => x.TAG).ToList();
                foreach (var topic in topicIds.Where(x => !string.IsNullOrWhiteSpace(x)).Except(existing))
                    DbContext.Connection.Insert(new OBJ2TAG { SID = sid, TAG = topic });
            }
        }

        private static void RemoveTopics(IOrmLiteDbContext dbContext, int sid, IEnumerable<string> topics)
        {
            var list = topics.ToList();
            dbContext.Connection.Delete<OBJ2TAG>(x => x.SID == sid && list.Contains(x.TAG));
        }

        private static bool IsAddress(GlobalId id) =>
            id.IsComplete() && id.TypeCode.IsIn(GlobalId.PersonType, GlobalId.LecturerType, GlobalId.OrganizationType);
    }
}

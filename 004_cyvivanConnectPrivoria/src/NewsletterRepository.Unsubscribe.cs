/*
 * Handles newsletter unsubscriptions and topic replacement in NEWSL_FB. Unsubscribe first collects
 * (kind, number) records, either the given person or every record carrying the e-mail address. For
 * each record it then deletes topic rows and, on a full unsubscription, marks the person as
 * refusing the newsletter. UpdateTopics replaces a record's topic set by deleting and reinserting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class NewsletterRepository
    {
        /// <summary>
        /// Without topics the newsletter is refused ("N") and every topic dropped; with topics only those are dropped.
        /// The record is the given person (participant, lecturer or contact "AP"), else every contact, participant and
        /// lecturer with the e-mail address.
        /// </summary>
        public override void Unsubscribe(IOrmLiteDbContext DbContext, UnsubscribeNewsletter data)
        {
            var records = new List<KeyValuePair<string, int>>();
            // A complete, positive person id wins; the e-mail address is used only without one,
            // and with neither nothing happens.
            if (data.PersonId.IsComplete() && data.PersonId.ToInt() > 0)
            {
                // Person ids map to "T", lecturer ids to "D", and any other type code to contact
                // "P".
                var type = data.PersonId.TypeCode == GlobalId.PersonType ? "T" : data.PersonId.TypeCode == GlobalId.LecturerType ? "D" : "P";
                records.Add(new KeyValuePair<string, int>(type, data.PersonId.ToInt()));
            }
            else if (!data.Email.IsNullOrEmpty())
            {
                records.AddRange(DbContext.Connection.Select<ADR_PERS>(a => a.Email == data.Email).Select(a => new KeyValuePair<string, int>("P", a.ID)));
                // Only e-mail entries ("E") of participants and lecturers are taken; numbers that
                // do not convert to a positive value are dropped.
                records.AddRange(DbContext.Connection.Select<KOMMUNIKATION>(k => k.Art == "E" && k.Wert == data.Email && (k.Typ == "T" || k.Typ == "D"))
                    .Select(k => new KeyValuePair<string, int>(k.Typ, k.NR.ToInt())).Where(r => r.Value > 0));
            }

            // A person found twice, for example through two matching entries, is processed once.
            foreach (var record in records.Distinct())
            {
                var nr = record.Value.ToString();
                if (!data.TopicIds.IsNullOrEmpty())
                {
                    // A partial unsubscription removes only the listed topics and leaves the
                    // newsletter consent unchanged.
                    DbContext.Connection.Delete<NEWSL_FB>(n => n.Typ == record.Key && n.Nr == nr && data.TopicIds.Contains(n.Kennz));
                    continue;
                }

                // A full unsubscription removes every topic before setting consent to "N" with the
                // remark, the configured user and the time.
                DbContext.Connection.Delete<NEWSL_FB>(n => n.Typ == record.Key && n.Nr == nr);
                var bemerk = "Abmeldung über Homepage";
                var userId = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                switch (record.Key)
                {
                    case "T":
                        DbContext.Connection.UpdateOnly(() => new TEILNEHM { Newsl_Erlaubt = "N", Newsl_Bemerk = bemerk, Newsl_AnlBearb = userId, Newsl_AnlDatum = DateTime.Now }, t => t.NR == record.Value);
                        break;
                    case "D":
                        DbContext.Connection.UpdateOnly(() => new DOZENTEN { Newsl_Erlaubt = "N", Newsl_Bemerk = bemerk, Newsl_AnlBearb = userId, Newsl_AnlDatum = DateTime.Now }, d => d.NR == record.Value);
                        break;
                    default:
                        DbContext.Connection.UpdateOnly(() => new ADR_PERS { Newsl_Erlaubt = "N", Newsl_Bemerk = bemerk, Newsl_Anlbearb = userId, Newsl_Anldatum = DateTime.Now }, a => a.ID == record.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// The topics of the records become the given ones (NEWSL_FB: record number, kind, topic).
        /// </summary>
        protected override void UpdateTopics(IOrmLiteDbContext DbContext, string recordType, List<int> recordIds, List<string> topicIds)
        {
            foreach (var recordId in recordIds)
            {
                var nr = recordId.ToString();
                // Existing topics are removed first, so the record ends with exactly the given
                // ones; an empty topic list clears them all.
                DbContext.Connection.Delete<NEWSL_FB>(n => n.Typ == recordType && n.Nr == nr);
                // Duplicate topics are inserted once.
                foreach (var topicId in topicIds.Distinct())
                    DbContext.Connection.Insert(new NEWSL_FB { Nr = nr, Typ = recordType, Kennz = topicId });
            }
        }
    }
}

/*
 * Records newsletter subscriptions and unsubscriptions in the target database. A subscription
 * whose PersonId is complete and of person or lecturer type only links topics to that record,
 * under code "T" or "D". Any other subscription becomes a contact row under one shared placeholder
 * address. That address is found by its name pair, created on first use, and re-enabled if its
 * flag is not "J". The contact is matched by address number, type "A" and e-mail, then created
 * with an e-mail communication row or updated in place, and linked to topics under code "P".
 * Unsubscriber lists are mapped back to typed ids and passed one at a time to Unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class NewsletterRepository : NewsletterRepositoryBase
    {
        public override void Subscribe(IOrmLiteDbContext DbContext, SubscribeNewsletter data)
        {
            // A PersonId that is incomplete, or complete but of another type, falls through to the
            // contact path below.
            if (data.PersonId.IsComplete())
            {
                if (data.PersonId.TypeCode == GlobalId.PersonType)
                {
                    if (!data.TopicIds.IsNullOrEmpty())
                    {
                        UpdateTopics(DbContext, "T", new List<int> { data.PersonId.ToInt() }, data.TopicIds);
                    }
                    // Returns even when no topics are given, so a known person or lecturer never
                    // gets a placeholder contact.
                    return;
                }
                else if (data.PersonId.TypeCode == GlobalId.LecturerType)
                {
                    if (!data.TopicIds.IsNullOrEmpty())
                    {
                        UpdateTopics(DbContext, "D", new List<int> { data.PersonId.ToInt() }, data.TopicIds);
                    }
                    return;
                }
            }

            // FirstOrDefault takes the first row if the name pair occurs more than once.
            var adresse = DbContext.Connection.Select<ADRESSEN>(a => a.NAME == "NEWSLETTER" && a.VORNAME == "VHSCONNECT")?.FirstOrDefault();
            if (adresse == null)
            {
                adresse = new ADRESSEN
                {
                    NR = DbContext.GetNextId<ADRESSEN>(),
                    NAME = "NEWSLETTER",
                    VORNAME = "VHSCONNECT",
                    ZUSATZ = "BITTE NICHT LÖSCHEN",
                    NAME_2 = "Empfänger sind unter Ansprechpartner zu finden!",
                    Newsl_Anlbearb = ConfigurationManager.Settings.TargetSystemOptions.UserId,
                    Newsl_Erlaubt = "J",
                    Newsl_Bemerk = "Anlage durch cyvivan.Connect",
                    Newsl_Anldatum = DateTime.Now,
                    Newsl_Erlart = "I"
                };
                DbContext.Connection.Save(adresse);
            }
            else if (adresse.Newsl_Erlaubt != "J")
            {
                // Only the permission fields are reset; the name fields of an existing address
                // stay as they are.
                adresse.Newsl_Erlaubt = "J";
                adresse.Newsl_Bemerk = "Anlage durch cyvivan.Connect";
                adresse.Newsl_Anldatum = DateTime.Now;
                adresse.Newsl_Erlart = "I";
                DbContext.Connection.Save(adresse);
            }

            // Contacts are keyed on address number, type "A" and exact e-mail, so the same e-mail
            // subscribing again updates that row instead of adding one.
            var topicContact = DbContext.Connection.Select<ADR_PERS>(a => a.Adrnr == adresse.NR && a.Typ == "A" && a.Email == data.Email)?.FirstOrDefault();
            if (topicContact == null)
            {
                topicContact = new ADR_PERS
                {
                    ID = DbContext.GetNextId<ADR_PERS>(),
                    Adrnr = adresse.NR,
                    Typ = "A",
                    Email = data.Email,
                    Titel = data.Title,
                    Vorname = data.FirstName,
                    Name = data.LastName.WithDefault(data.Email),
                    Geschlecht = data.Gender.MapGenderToPrivoria(true),
                    Gebdatadr = data.DateofBirth,
                    Ort = data.PostalCode + " " + data.City,
                    Newsl_Anlbearb = ConfigurationManager.Settings.TargetSystemOptions.UserId,
                    Newsl_Erlaubt = "J",
                    Newsl_Bemerk = "Anmeldung über Homepage",
                    Newsl_Anldatum = DateTime.Now,
                    Newsl_Erlart = "I"
                };
                DbContext.Connection.Save(topicContact);
                // The communication row refers to the contact through NR, which holds the contact
                // ID drawn above as text.
                var communication = new KOMMUNIKATION
                {
                    ID = DbContext.GetNextId<KOMMUNIKATION>(),
                    NR = $"{topicContact.ID}",
                    Art = "E",
                    Bezeichner = "E-Mail",
                    Wert = data.Email.Truncate(100),
                    Typ = "P",
                    Export = "1",
                    Sort = 1,
                    Druck = null,
                };
                DbContext.Connection.Save(communication);
            }
            else
            {
                // Stored values serve as fallbacks for empty incoming ones, but DateofBirth
                // further down is taken exactly as sent.
                topicContact.Titel = data.Title.WithDefault(topicContact.Titel);
                topicContact.Email = data.Email.WithDefault(topicContact.Email);
                topicContact.Vorname = data.FirstName.WithDefault(topicContact.Vorname);
                // Name falls back to the stored name, and to the e-mail when the stored name is
                // null or empty.
                topicContact.Name = data.LastName.WithDefault((topicContact.Name ?? data.Email).WithDefault(data.Email));
                // The fallback is applied before mapping, so a stored gender value also goes
                // through MapGenderToPrivoria again.
                topicContact.Geschlecht = data.Gender.WithDefault(topicContact.Geschlecht).MapGenderToPrivoria(true);
                topicContact.Gebdatadr = data.DateofBirth;
                topicContact.Ort = (data.PostalCode + " " + data.City).WithDefault(adresse.ORT);
                topicContact.Newsl_Anlbearb = ConfigurationManager.Settings.TargetSystemOptions.UserId;
                topicContact.Newsl_Erlaubt = "J";
                topicContact.Newsl_Bemerk = "Anmeldung über Homepage";
                topicContact.Newsl_Anldatum = DateTime.Now;
                // Newsl_Erlart is left unchanged here, unlike on creation.
                DbContext.Connection.Save(topicContact);
            }
            if (!data.TopicIds.IsNullOrEmpty())
            {
                // Topics are linked to the contact ID under code "P", not to the placeholder
                // address.
                UpdateTopics(DbContext, "P", new List<int> { topicContact.ID }, data.TopicIds);
            }
        }

        public override void UpdateUnsubscriberContacts(IOrmLiteDbContext DbContext, List<Unsubscriber> newUnsubscriber)
        {
            foreach (var newUnsub in newUnsubscriber)
            {
                var unsubEntry = new UnsubscribeNewsletter { Email = newUnsub.EMail };

                var subExternalId = newUnsub.ExternalId;
                // An ExternalId such as "12.T" is cut at the first dot, leaving "12" to parse;
                // without a dot the whole id must parse as an int.
                if(subExternalId.Contains('.')) subExternalId = subExternalId.Split('.')[0];
                var hasExternalId = int.TryParse(subExternalId, out var sqliteKeyValue);
                if (hasExternalId)
                {
                    // The letters are tested on the full upper-cased ExternalId in the order T, D,
                    // A, so the first match wins. With none of them, PersonId stays unset.
                    if (newUnsub.ExternalId.ToUpper().Contains("T"))
                    {
                        unsubEntry.PersonId = subExternalId.Globalize(State.VendorId, GlobalId.PersonType);
                    }
                    else if (newUnsub.ExternalId.ToUpper().Contains("D"))
                    {
                        unsubEntry.PersonId = subExternalId.Globalize(State.VendorId, GlobalId.LecturerType);
                    }
                    else if (newUnsub.ExternalId.ToUpper().Contains("A"))
                    {
                        unsubEntry.PersonId = subExternalId.Globalize(State.VendorId, "AP");
                    }
                }

                // Runs for every entry, including those whose id did not parse, which then carry
                // only the e-mail.
                Unsubscribe(DbContext, unsubEntry);
            }

        }
    }
}

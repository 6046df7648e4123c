/*
 * Merges personal data from an incoming record into a stored one, logs each change as a protocol
 * entry on an IHasStatus, and changes an attendant's registration level with an admin protocol
 * entry. Merge goes through a fixed list of Person fields and hands each one to MergeData,
 * skipping any field named in the opt-out list from SearchOptionsConfig. Every call shares one
 * MergeFieldInfo, whose FieldName is reset before each call so the protocol text names the right
 * field. Contact entries and the DynamicData dictionary are merged after the scalar fields. A few
 * values are then copied back onto the incoming record, and the stored one is flagged for update.
 * MergeLecturer merges the Vita field before running that Person merge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using ListExtensions = cyvivan.Connect.ServiceModel.ListExtensions;

namespace cyvivan.Connect.ServiceInterface
{
	public static partial class BookingExtensions
	{
        /// <summary>
        /// Shared string constants; none of the methods below read them.
        /// </summary>
        public const string ROUTINGKEY_SEP = "##";

        public const string NOTE_BY_CUSTOMER = "noteByCustomer";
        public const string INTERNAL_NOTE_BY_CUSTOMER = "internalNoteByCustomer";

        public const string HAST_WAITING_LIST = "hasWaitingList";

        public const string HAS_PROSPECTIVE_BUYER = "hasProspectiveBuyer";

        public const string HAS_ATTACHMENT = "hasAttachment";



        /// <summary>
        /// Nothing is changed or logged when the new level equals the current one. An empty header
        /// or body falls back to the localized sold-out templates, so callers only pass text to
        /// override them.
        /// </summary>
        public static void ChangeRegistrationLevel(this InternalOrderDetail internalOrderDetail, Attendant attendant,
            RegistrationLevel newLevel = RegistrationLevel.Normal, string headerText = "", string bodyText = "")
		{
	        // Captured before the assignment so the default body can name the level being replaced
	        // next to the new one, both localized, along with the person id and course id.
	        var oldLevel = attendant.RegistrationLevel;
            if (oldLevel != newLevel)
            {
                attendant.RegistrationLevel = newLevel;

                var h = string.IsNullOrEmpty(headerText)
                    ? Booking.RegistrationLevelChangedSoldOutHeader
                    : headerText;

                var b = string.IsNullOrEmpty(bodyText) ? Booking.RegistrationLevelChangedSoldOutBody
                    .Fmt(attendant.PersonId, internalOrderDetail.CourseId, oldLevel.Localize(), newLevel.Localize())
                    : bodyText;

                // The entry goes to admins only, under a fixed routing key.
                internalOrderDetail.AddProtocol(h, b, "warn.booking.validation.changed.registrationlevel",
                    ProtocolRecipient.Admin);

            }
		}

        /// <summary>
        /// Vita is merged first and ignores searchOptions, so it is still updated when
        /// DoNotOverwriteAnyContactData makes the Person merge return early.
        /// </summary>
        public static void MergeLecturer(this IHasStatus status, Lecturer recordInDb, Lecturer recordFromWeb,
            SearchOptionsConfig searchOptions = null)
        {
            var mergeInfo = new MergeFieldInfo<Lecturer>()
            {
                HeaderTemplate = Booking.MergePersonalDataHeader,
                BodyTemplate = Booking.MergePersonalDataBody,
                RoutingKey = "search.person.merge",
                MergeInto = recordInDb,
                MergeFrom = recordFromWeb
            };

            mergeInfo.FieldName = "Vita";
            MergeData(status, mergeInfo, l => l.Vita, (l, v) => l.Vita = v, false);

            Merge(status, recordInDb, recordFromWeb, searchOptions);
        }

        /// <summary>
        /// Merge 2 persons. Values from <paramref name="recordFromWeb"/> are merged into <paramref name="recordInDb"/>.<br/>
        /// A optional <see cref="SearchOptionsConfig" /> can deactivate these routines as a whole or for single fields.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="recordInDb">The record in db.</param>
        /// <param name="recordFromWeb">The record from web.</param>
        public static void Merge(this IHasStatus status, Person recordInDb, Person recordFromWeb,
            SearchOptionsConfig searchOptions = null)
        {

            // With this option set nothing is merged or logged. Neither the copy-back of
            // DefaultDiscountDetail and Number nor the update flag at the end takes place.
            if (searchOptions != null && searchOptions.DoNotOverwriteAnyContactData)
            {
                return;
            }

            // One instance serves every field and only FieldName changes between calls, so
            // FieldName must be set before each MergeData call or the protocol entry names the
            // previous field.
            var mergeInfo = new MergeFieldInfo<Person>()
            {
                HeaderTemplate = Booking.MergePersonalDataHeader,
                BodyTemplate = Booking.MergePersonalDataBody,
                RoutingKey = "search.person.merge",
                MergeInto = recordInDb,
                MergeFrom = recordFromWeb
            };

            // The opt-out list is lowercased and each field is tested with a substring match, so
            // names can be written in any case and with any separator. A null list or null options
            // means every field is merged.
            var fields = searchOptions != null && searchOptions.DoNotOverwriteTheseContactFields != null
                ? searchOptions.DoNotOverwriteTheseContactFields.ToLower()
                : "";

            if (!fields.Contains("barred"))
            {
                mergeInfo.FieldName = "Barred";
                MergeData<Person>(status, mergeInfo, p => p.Barred, (p,v) => p.Barred = v, true);
            }

            if (!fields.Contains("barreddueto"))
            {
                mergeInfo.FieldName = "BarredDueTo";
                MergeData<Person>(status, mergeInfo, p => p.BarredDueTo, (p, v) => p.BarredDueTo = v, true);
            }

            if (!fields.Contains("careof"))
            {
                mergeInfo.FieldName = "CareOf";
                MergeData<Person>(status, mergeInfo, p => p.CareOf, (p, v) => p.CareOf = v, false);
            }

            if (!fields.Contains("city"))
            {
                mergeInfo.FieldName = "City";
                MergeData<Person>(status, mergeInfo, p => p.City, (p, v) => p.City = v, false);
            }

            if (!fields.Contains("country"))
            {
                mergeInfo.FieldName = "Country";
                MergeData<Person>(status, mergeInfo, p => p.Country, (p, v) => p.Country = v, false);
            }

            if (!fields.Contains("culture"))
            {
                mergeInfo.FieldName = "Culture";
                MergeData<Person>(status, mergeInfo, p => p.Culture, (p, v) => p.Culture = v, false);
            }

            if (!fields.Contains("dateofbirth"))
            {
                mergeInfo.FieldName = "DateOfBirth";
                MergeData<Person>(status, mergeInfo, p => p.DateOfBirth, (p, v) => p.DateOfBirth = v, true);
            }

            if (!fields.Contains("defaultdiscountdetail"))
            {
                mergeInfo.FieldName = "DefaultDiscountDetail";
                // A non-null new detail replaces the stored one when its Id differs, or when the
                // stored one expires before the new one; a new one without ExpiresAt counts as
                // expiring today. With equal Ids and a stored ExpiresAt of null, the nullable
                // comparison is false and the stored detail is kept. A null new detail never
                // replaces anything.
                MergeData<Person, DiscountDetails>(status, mergeInfo, p => p.DefaultDiscountDetail, (p, v) => p.DefaultDiscountDetail = v, (o, n) => n != null && (o?.Id != n?.Id || o.ExpiresAt < (n.ExpiresAt ?? DateTime.Today)), true);
            }

            if (!fields.Contains("firstname"))
            {
                mergeInfo.FieldName = "FirstName";
                MergeData<Person>(status, mergeInfo, p => p.FirstName, (p, v) => p.FirstName = v, false);
            }

            if (!fields.Contains("gender"))
            {
                mergeInfo.FieldName = "Gender";
                MergeData<Person>(status, mergeInfo, p => p.Gender, (p, v) => p.Gender = v, true);
            }

            if (!fields.Contains("language"))
            {
                mergeInfo.FieldName = "Language";
                MergeData<Person>(status, mergeInfo, p => p.Language, (p, v) => p.Language = v, false);
            }

            if (!fields.Contains("lastname"))
            {
                mergeInfo.FieldName = "LastName";
                MergeData<Person>(status, mergeInfo, p => p.LastName, (p, v) => p.LastName = v, false);
            }

            if (!fields.Contains("levelofeducation"))
            {
                mergeInfo.FieldName = "LevelOfEducation";
                MergeData<Person>(status, mergeInfo, p => p.LevelOfEducation, (p, v) => p.LevelOfEducation = v, false);
            }

            if (!fields.Contains("nationality"))
            {
                mergeInfo.FieldName = "Nationality";
                MergeData<Person>(status, mergeInfo, p => p.Nationality, (p, v) => p.Nationality = v, false);
            }

            if (!fields.Contains("postalcode"))
            {
                mergeInfo.FieldName = "PostalCode";
                MergeData<Person>(status, mergeInfo, p => p.PostalCode, (p, v) => p.PostalCode = v, false);
            }

            if (!fields.Contains("salutation"))
            {
                mergeInfo.FieldName = "Salutation";
                MergeData<Person>(status, mergeInfo, p => p.Salutation, (p, v) => p.Salutation = v, true);
            }

            if (!fields.Contains("state"))
            {
                mergeInfo.FieldName = "State";
                MergeData<Person>(status, mergeInfo, p => p.State, (p, v) => p.State = v, false);
            }

            if (!fields.Contains("street"))
            {
                // ParseStreet runs on both records before Street is compared, and StreetNumber
                // below is then merged from the records as parsed here. When Street is opted out,
                // neither record is parsed.
                mergeInfo.MergeFrom.ParseStreet();
                mergeInfo.MergeInto.ParseStreet();
                mergeInfo.FieldName = "Street";
                MergeData<Person>(status, mergeInfo, p => p.Street, (p, v) => p.Street = v, false);
            }

            if (!fields.Contains("streetnumber"))
            {
                mergeInfo.FieldName = "StreetNumber";
                MergeData<Person>(status, mergeInfo, p => p.StreetNumber, (p, v) => p.StreetNumber = v, false);
            }

            if (!fields.Contains("timezone"))
            {
                mergeInfo.FieldName = "TimeZone";
                MergeData<Person>(status, mergeInfo, p => p.TimeZone, (p, v) => p.TimeZone = v, false);
            }

            if (!fields.Contains("title"))
            {
                mergeInfo.FieldName = "Title";
                MergeData<Person>(status, mergeInfo, p => p.Title, (p, v) => p.Title = v, false);
            }

            // Contact entries are merged on every call because the opt-out list is not checked for
            // them. The merged result replaces the stored collection.
            var merge =
                MergeContactEntries(
                    status,
                    mergeInfo,
                    recordInDb.ContactInformation, recordFromWeb.ContactInformation);
            recordInDb.ContactInformation = merge;

            if (!fields.Contains("dynamicdata"))
            {
                mergeInfo.FieldName = "DynamicData";
                // The merged dictionary is written back to both the stored and the online record.
                // Entries are still added to the stored dictionary in place while merging.
                recordInDb.DynamicData = recordFromWeb.DynamicData = status.MergeDynamicData(
                    recordInDb.DynamicData,
                    recordFromWeb.DynamicData, mergeInfo);
            }

            // After the merge, the stored discount detail and number are copied onto the incoming
            // record. The stored record is marked for update even when no field changed.
            recordFromWeb.DefaultDiscountDetail = recordInDb.DefaultDiscountDetail;
            recordFromWeb.Number = recordInDb.Number;
            recordInDb.DbChangeAction = DbChangeAction.update;

        }

        /// <summary>
        /// Returns null when both dictionaries are null or empty. When only the incoming one is
        /// empty, it returns a case-insensitive clone of the stored one. When only the stored one
        /// is empty, it returns the incoming dictionary itself, uncloned and with no protocol
        /// entries.
        /// </summary>
        private static IDictionary<string, object> MergeDynamicData(this IHasStatus status,
            IDictionary<string, object> recordInDb,
            IDictionary<string, object> recordFromWeb, MergeFieldInfo<Person> mergeInfo)
        {
            if (recordFromWeb.IsNullOrEmpty() && recordInDb.IsNullOrEmpty())
            {
                return null;
            }

            if (recordFromWeb.IsNullOrEmpty() && !recordInDb.IsNullOrEmpty())
            {
                return ListExtensions.Clone(recordInDb, StringComparer.CurrentCultureIgnoreCase, false);
            }

            if (recordInDb.IsNullOrEmpty() && !recordFromWeb.IsNullOrEmpty())
            {
                return recordFromWeb;
            }

            // Incoming keys are looked up with the stored dictionary's own comparer. Keys present
            // only in the stored dictionary are kept untouched.
            foreach (var nameValuePair in recordFromWeb)
            {
                mergeInfo.FieldName = "Dynamic field: " + nameValuePair.Key;
                if (recordInDb.TryGetValue(nameValuePair.Key, out var oldValue))
                {
                    // Values are compared by their string forms, ignoring case. An int 5 against a
                    // stored "5", or "YES" against "yes", counts as unchanged and is neither
                    // written nor logged. An incoming null or empty value never clears a stored
                    // one.
                    var old = oldValue != null
                        ? oldValue.ToString()
                        : string.Empty;
                    var n = nameValuePair.Value != null
                        ? nameValuePair.Value.ToString()
                        : string.Empty;
                    if (!n.IsNullOrEmpty() && !old.EqualsIgnoreCase(n))
                    {
                        recordInDb[nameValuePair.Key] = nameValuePair.Value;
                        status.AddProtocol(
                            mergeInfo.HeaderTemplate.Fmt(mergeInfo.MergeInto),
                            mergeInfo.BodyTemplate.Fmt(mergeInfo.FieldName, oldValue, nameValuePair.Value),
                            mergeInfo.RoutingKey,
                            ProtocolRecipient.User);
                    }
                }
                else
                {
                    // A key missing from the stored dictionary is always added and logged, even
                    // with a null value. oldValue here is the default null left by TryGetValue.
                    recordInDb[nameValuePair.Key] = nameValuePair.Value;
                    status.AddProtocol(
                        mergeInfo.HeaderTemplate.Fmt(mergeInfo.MergeInto),
                mergeInfo.BodyTemplate.Fmt(mergeInfo.FieldName, oldValue, nameValuePair.Value),
                        mergeInfo.RoutingKey,
                        ProtocolRecipient.User);
                }
            }
            // The result is a clone with a current-culture, case-insensitive comparer, whatever
            // comparer the stored dictionary had. The stored dictionary has also received every
            // change in place.
            return ListExtensions.Clone(recordInDb, StringComparer.CurrentCultureIgnoreCase, false);

        }

	}
}

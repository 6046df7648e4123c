/*
 * Lookups over a person's ContactInformation plus simple checks on a person record. All contact
 * lookups go through GetContactEntry or GetEmptyContactEntry. Both order entries new-first and
 * then by SortIndex, apply a filter and return a match. The overloads only build filters by type,
 * label, value or id. Value and promotional-use helpers skip deleted entries, while entry lookups
 * include them by default. IsCompany, HasAddress and IsEmpty judge a person from gender, id type,
 * name and address fields.
 */
using System;
using System.Linq;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    public static class PersonExtensions
    {
        public static string GetContactValue(this Person p, Func<ContactEntry, bool> filter, int nth = 1)
        {
            ContactEntry c = p.GetContactEntry(filter, nth, useDeleted: false);
            return c?.Value;
        }

        /// <summary>
        /// nth is 1-based and counts only entries passing the filter. For nth 2, the first match
        /// moves last from 1 to 2 and the second match is returned. An nth of 0 or less never
        /// matches and gives null. Entries flagged IsNew sort first (key 0), then by SortIndex.
        /// </summary>
        public static ContactEntry GetContactEntry(this Person p, Func<ContactEntry, bool> filter, int nth = 1, bool useDeleted = true)
        {
            if (p == null || p.ContactInformation.IsNullOrEmpty())
                return null;

            int last = 1;
            foreach(ContactEntry c in p.ContactInformation.Where(x => !x.IsDeleted() || useDeleted).OrderBy(x => !x.IsNew() ? 1 : 0).ThenBy(x => x.SortIndex))
                if (filter(c))
                    if(last++ == nth)
                        return c;
            return null;
        }

        /// <summary>
        /// Uses the same ordering as GetContactEntry but returns the first filtered entry whose
        /// Value is empty, so existing blank entries can be found for reuse.
        /// </summary>
        public static ContactEntry GetEmptyContactEntry(this Person p, Func<ContactEntry, bool> filter, bool useDeleted = true)
        {
            if (p.ContactInformation.IsNullOrEmpty())
                return null;
            foreach(ContactEntry c in p.ContactInformation.Where(x => !x.IsDeleted() || useDeleted).OrderBy(x => !x.IsNew() ? 1 : 0).ThenBy(x => x.SortIndex))
                if (filter(c) && c.Value.IsNullOrEmpty())
                    return c;
            return null;
        }

        public static ContactEntry GetContactEntry(this Person p, ContactEntryType type, int nth = 1)
        {
            return GetContactEntry(p, c => c.Type == type, nth);
        }

        public static ContactEntry GetContactEntry(this Person p, string label)
        {
            return GetContactEntry(p, x => x.Label == label);
        }

        public static ContactEntry GetEmptyContactByType(this Person p, ContactEntryType type)
        {
            return GetEmptyContactEntry(p, x => x.Type == type);
        }

        public static bool HasContactWithValue(this Person p, string value)
        {
            return GetContactEntry(p, x => x.Value == value) != null;
        }

        public static ContactEntry GetContactEntryById(this Person p, string id)
        {
            return GetContactEntry(p, x => x.Id == id);
        }

        public static string GetContactValue(this Person p, ContactEntryType type, int nth = 1)
        {
            return p.GetContactValue(c => c.Type == type, nth);
        }

        /// <summary>
        /// Requiring a value means blank entries do not count toward nth.
        /// </summary>
        public static string GetNonEmptyContactValue(this Person p, ContactEntryType type = ContactEntryType.email, int nth = 1)
        {
            return p.GetContactValue(c => c.Type == type && !c.Value.IsNullOrEmpty(), nth);
        }

        public static string GetContactValue(this Person p, string label)
        {
            return p.GetContactValue(c => c.Label == label);
        }

        public static string GetFirstEmail(this Person p)
        {
            return GetContactValue(p, ContactEntryType.email, 1);
        }

        /// <summary>
        /// PromotionalUse must be exactly true. Null or false, or no matching non-deleted entry,
        /// gives false.
        /// </summary>
        public static bool GetContactPromotialUse(this Person p, Func<ContactEntry, bool> filter, int nth = 1)
        {
            ContactEntry c = p.GetContactEntry(filter, nth, useDeleted: false);
            return c != null && c.PromotionalUse == true;
        }

        public static bool GetContactPromotialUse(this Person p, ContactEntryType type, int nth = 1)
        {
            return p.GetContactPromotialUse(c => c.Type == type, nth);
        }


        public static bool IsCompany(this Person person)
        {
            // A Gender of "F" in any case, or a PersonId whose TypeCode equals
            // GlobalId.OrganizationType, marks a company. A null person gives false.
            return person?.Gender?.ToUpper() == "F" || person?.PersonId.TypeCode == GlobalId.OrganizationType;
        }

        public static bool HasAddress(this Person p)
        {
            if(p == null)
                return false;
            // Any one of the four address fields being non-blank is enough.
            return !string.IsNullOrWhiteSpace(p.Street) || !string.IsNullOrWhiteSpace(p.StreetNumber)
                || !string.IsNullOrWhiteSpace(p.PostalCode) || !string.IsNullOrWhiteSpace(p.City);
        }

        /// <summary>
        /// Companies only need a LastName, while other persons need both first and last names to
        /// count as non-empty.
        /// </summary>
        public static bool IsEmpty(this Person person)
        {
            if (person == null)
                return true;

            if (IsCompany(person))
                return string.IsNullOrWhiteSpace(person.LastName);

            return string.IsNullOrWhiteSpace(person.FirstName) || string.IsNullOrWhiteSpace(person.LastName);
        }
    }
}

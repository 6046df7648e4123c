using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Holds one candidate person found by a search, together with the ids of related persons and
    /// the confidence score computed against a reference person.
    /// </summary>
    public class PersonSearchResult
    {
        public Person Person { get; set; }
        /// <summary>
        /// Holds local ids; the relationship factor in ComputeConfidence only checks it for the
        /// main person's LocalId and counts its entries.
        /// </summary>
        public HashSet<string> Relationships { get; set; }

        /// <summary>
        /// 0-100% confidence if this person is probably matched with person where <see cref="ComputeConfidence"/> was called.
        /// </summary>
        public int Confidence { get; set; }

        /// <summary>
        /// Computes a match confidence between this person and the supplied person.
        /// </summary>
        public void ComputeConfidence(Person otherPerson, GlobalId? mainPersonId, EmailMatchStrategyEnum emailMatchStrategy)
        {
            #region first / last name

            // The name part ranges from -10.1 to 1. A first-name mismatch gives at least -9.9,
            // which drives the total below zero, so the clamp at the end yields 0 however well the
            // other parts fit.
            double nameFactor = 0;
            // exact name match ...
            if (Person.LastName.RobustEquals(otherPerson.LastName) == true)
                nameFactor += 0.5;
            // last name match with other first name? (ignore possibl mixup, but give a ok score)
            else if (Person.LastName.RobustEquals(otherPerson.FirstName) == true)
                nameFactor += 0.3;
            // ... no match also means not a match! (while this might not be right for all cases ...)
            else
                nameFactor -= 0.1;

            if (Person.FirstName.RobustEquals(otherPerson.FirstName) == true)
                nameFactor += 0.5;
            // first name match with other last name? (ignore possibl mixup, but give a ok score)
            else if (Person.FirstName.RobustEquals(otherPerson.LastName) == true)
                nameFactor += 0.3;
            // no match isn't a match for first name (unlike last name it's very unlikely that firstname is wrong while age, address, etc fit)
            else
                nameFactor -= 10;

            // make sure people with double first names can still get high confidence match
                nameFactor = Math.Min(nameFactor, 1);

            #endregion

            #region Date of birth

            // Ranges from 0 to 1 and stays 0 when either side has no birth date, so a missing date
            // neither helps nor hurts.
            double birthDateFactor = 0;
            if (Person.DateOfBirth != null && Person.DateOfBirth != null
                && otherPerson.DateOfBirth != null && otherPerson.DateOfBirth != null)
            {
                // only whole days
                if (Person.DateOfBirth.Value.Date == otherPerson.DateOfBirth.Value.Date)
                    birthDateFactor = 1;
            }

            #endregion

            #region Address

            // The address part is capped at 1. An example: a combined street match (0.5) plus
            // postal code (0.3) plus city (0.2) gives exactly 1.
            double addressFactor = 0;
            // The combined form is compared first so that "Main St 5" matches Street "Main St"
            // with StreetNumber "5".
            if (getStreetAndNumber(Person).RobustEquals(getStreetAndNumber(otherPerson)) == true)
            {
                addressFactor += 0.5;
            }
            // first test if one contains the other (one has a number, the other doesn't, compare w/o number then)
            else if (Person.Street.RobustEquals(otherPerson.Street) == true)
            {
                // Street and number together give the same 0.5 as the combined match, and the
                // street alone gives 0.3.
                addressFactor += 0.3;
                if (Person.StreetNumber.RobustEquals(otherPerson.StreetNumber) == true)
                    addressFactor += 0.2;
            }
            if (Person.PostalCode.RobustEquals(otherPerson.PostalCode) == true)
                addressFactor += 0.3;
            if (Person.City.RobustEquals(otherPerson.City) == true)
                addressFactor += 0.2;
            addressFactor = Math.Min(addressFactor, 1);

            #endregion

            #region Email

            // Ranges from 0 to 1, or is exactly -10 for a strict mismatch. That value overrides
            // any name, date and address score, so the clamped result becomes 0.
            double emailFactor = 0;

            // if we have emails on both sides, this is likely identification (and double penalized, if these don't match)
            if (Person.ContactInformation.NotNullOrEmpty() && otherPerson.ContactInformation.NotNullOrEmpty())
            {
                // This compares every contact entry, not only e-mail entries, so a shared phone
                // entry also counts as a match here.
                var thisEmailCom = Person.ContactInformation.Where(x => !x.Value.IsNullOrEmpty()).Select(x => x.TidyUpValueForSearch());
                var otherEmailCom = otherPerson.ContactInformation.Where(x => !x.Value.IsNullOrEmpty()).Select(x => x.TidyUpValueForSearch());
                int matchingEmails = thisEmailCom.Intersect(otherEmailCom).Count();

                // One shared entry gives 0.75, and two or more give the maximum of 1.
                emailFactor = Math.Min(matchingEmails * 0.75, 1);

                // Emails are by no means unique to a person ('info@company.com'), but given these two persons already share the same
                // last/first name, they're more likely to belong together (i.e. wife and husband).
                // When registration says two persons share an email address they should be ok ...
                // But in the nation wide search this isn't necessarily required / true.
                if (emailMatchStrategy.IsIn(
                        EmailMatchStrategyEnum.Properties,
                        EmailMatchStrategyEnum.SameHouseAlwaysProperties))
                {
                    bool thisHasEmail = Person.ContactInformation.Any(c => c.Type == ContactEntryType.email && !c.Value.IsNullOrEmptyAfterTrim());
                    bool otherHasEmail = otherPerson.ContactInformation.Any(c => c.Type == ContactEntryType.email && !c.Value.IsNullOrEmptyAfterTrim());

                    // Under SameHouseAlwaysProperties the penalty needs e-mails on both sides.
                    // Under Properties it only needs the other person to have an e-mail.
                    if (otherHasEmail && (emailMatchStrategy != EmailMatchStrategyEnum.SameHouseAlwaysProperties || thisHasEmail))
                    {
                        var candidateEmailComList = Person.ContactInformation.Where(x => !x.Value.IsNullOrEmpty() && x.Type == ContactEntryType.email).Select(x => x.TidyUpValueForSearch());

                        // Any e-mail of the other person that is missing from this person's
                        // e-mails counts as a mismatch, including when this person has none.
                        if (otherPerson.ContactInformation.Where(x => !x.Value.IsNullOrEmpty() && x.Type == ContactEntryType.email).Select(x => x.TidyUpValueForSearch()).Any(x => !candidateEmailComList.Contains(x)))
                        { // mismatch -> minus points
                            emailFactor = -10;
                        }
                    }
                }
            }

            // if no email at all wasn't held that tight, we might look independently of what's in the db for other person ...
            else if (Person.ContactInformation.IsNullOrEmpty())
                // don't strain the no email situation too much (most might have no email i'd think)
                emailFactor = 0.5;

            #endregion

            #region reltionship

            double relationshipFactor = 0;

            // The relationship counts in full only for a person who has no contact info, no
            // address and at most 10 relations. Otherwise it counts at half, giving 0.45.
            bool thisHasContactInfo = Person.ContactInformation.NotNullOrEmpty() || Person.HasAddress();

            // don't rate if exactly the same person (could be, when looking inside the personimports that the person is in them)
            // also it's only relevant if we have an "original" person at all (caller can't send the original one if we search e.g. personimport list)
            if (!mainPersonId.IsEmpty() && Person.PersonId != mainPersonId && nameFactor >= 0.6)
            {
                // A null mainPersonId falls back to an empty string, which is not expected to be
                // in the set, so no relationship score is given.
                if (Relationships?.Contains(mainPersonId?.LocalId ?? string.Empty) == true)
                    // but don't rate too high, it's only secondary ...
                    relationshipFactor = 0.9 * ((Relationships?.Count <= 10 && thisHasContactInfo == false) ? 1 : 0.5);
            }

            #endregion

            // finally, combine them all
            this.Confidence = (int)(100 * (
                1 * nameFactor 
                + 1 * birthDateFactor
                + 1 * addressFactor
                + 1 * emailFactor
                + 1 * relationshipFactor) 
                    / 3.0);

            // min(max()) restricts the values to 0-100
            this.Confidence = Math.Max(0, Math.Min(this.Confidence, 100));
        }

        /// <summary>
        /// Output looks like "85% - " followed by the person's text.
        /// </summary>
        public override string ToString()
        {
            return $"{this.Confidence}% - {Person}";
        }

        /// <summary>
        /// Takes care if the address isn't entered splitted into street and number.
        /// Corrects differing entry formats as well.
        /// </summary>
        private static string getStreetAndNumber(Person p)
        {
            // The number alone decides the format. A null Street with an empty number returns
            // null, which the caller then compares against.
            if (string.IsNullOrWhiteSpace(p.StreetNumber))
                return p.Street;

            // some portals enter address in street ... no check too specific
            if (p.Street != null && p.Street.EndsWith(p.StreetNumber, StringComparison.OrdinalIgnoreCase))
                return p.Street;

            // Joins street and number with a single space to match the format of addresses entered
            // in one field.
            return p.Street +" "+p.StreetNumber;
        }
    }
}

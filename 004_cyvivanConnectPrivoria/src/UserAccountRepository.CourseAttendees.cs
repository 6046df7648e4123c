/*
 * Builds account and attendee data from the TEILNEHM, STAMMBV and BELEGUNG tables.
 * GetVirtualUserAccount assembles a UserAccount from an order: its owner, its bill-to person and
 * the holder of its debit bank account. GetCourseAttendees returns one attendee list per requested
 * course and loads each person's data only once. Both methods check a person with Exists on
 * TEILNEHM before loading it through GetPersonById, so a missing person is skipped instead of
 * failing the load.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;

namespace cyvivan.Connect.Privoria
{
    public partial class UserAccountRepository
    {
        /// <summary>
        /// An account built from the order instead of a login: the owner, the bill-to person and the holder of the
        /// debit account with that bank account (STAMMBV). A person missing in TEILNEHM is left out.
        /// </summary>
        public UserAccount GetVirtualUserAccount(IOrmLiteDbContext dbContext, InternalOrder order)
        {
            // The order and its owner's local id are required; every other part of the order is
            // optional and only adds entries.
            order.ThrowIfNull();
            order.UserAccountId.LocalId.ThrowIfNullOrEmpty();

            // The owner goes in first, so when later ids share its LocalId the grouping below
            // keeps the owner's GlobalId.
            var personIds = new List<GlobalId> { order.UserAccountId };
            var billingRecipients = new List<BillingRecipient>();
            var bankAccounts = new List<BankAccount>();

            if (!order.BillToAddressId.IsEmpty())
            {
                personIds.Add(order.BillToAddressId);
                // A bill-to address equal to the owner only adds a person; a BillingRecipient,
                // with an empty second argument, is added only for someone else.
                if (order.BillToAddressId != order.UserAccountId)
                    billingRecipients.Add(new BillingRecipient(order.BillToAddressId, ""));
            }

            // Only a debit payment with a bank account id looks up STAMMBV; any other payment
            // leaves BankAccounts empty.
            if (order.PaymentDetails?.PaymentMethod == PaymentMethod.debit && !order.PaymentDetails.BankAccountId.IsNullOrEmpty())
            {
                var bank = dbContext.Connection.SingleById<STAMMBV>(order.PaymentDetails.BankAccountId);
                if (bank != null)
                {
                    bankAccounts.Add(ToBankAccount(dbContext, bank));
                    // A bank record whose nr is 0 or less still adds the bank account, but no
                    // holder person.
                    if (bank.nr > 0)
                        personIds.Add(State.GlobalizePersonId(bank.nr));
                }
            }

            var persons = new List<Person>();
            // Ids are deduplicated by LocalId alone, e.g. owner 12, bill-to 12 and holder 12 load
            // person 12 once.
            foreach (var personId in personIds.GroupBy(p => p.LocalId).Select(g => g.First()))
            {
                // A person missing from TEILNEHM is only logged, so PersonList can hold fewer
                // entries than there are ids.
                if (dbContext.Connection.Exists<TEILNEHM>(t => t.NR == personId.ToInt()))
                    persons.Add(GetPersonById(dbContext, personId));
                else
                    log.WarnFormat("Could not find person {0}", personId);
            }

            // LinkedPersons is always empty in this account.
            return new UserAccount
            {
                Id = order.UserAccountId,
                BillingRecipients = billingRecipients,
                BankAccounts = bankAccounts,
                PersonList = persons,
                LinkedPersons = new List<LinkedPerson>()
            };
        }

        /// <summary>
        /// The attendees of the courses (registrations in BELEGUNG, cancelled ones left out), per course, and their
        /// persons once each.
        /// </summary>
        public GetCourseAttendeesResponse GetCourseAttendees(IOrmLiteDbContext dbContext, List<GlobalId> courseIds)
        {
            // Null courseIds become an empty list through Safe, which gives no registrations and
            // no containers.
            var courseNumbers = courseIds.Safe().Select(c => c.LocalId).ToList();
            // The level filter runs in memory after all BELEGUNG rows of the courses are loaded. A
            // null STATUS_1 counts as WaitingList. A null or non-positive TNR fails TNR > 0, so
            // the later TNR.Value calls never see null.
            var belegungen = dbContext.Connection.Select<BELEGUNG>(b => courseNumbers.Contains(b.KNR))
                .Where(b => b.TNR > 0 && (b.STATUS_1 == null ? RegistrationLevel.WaitingList : b.STATUS_1.ToRegistrationLevel()).IsIn(RegistrationLevel.Normal, RegistrationLevel.WaitingList, RegistrationLevel.Prebooked))
                .ToList();

            // A participant registered for several courses is checked and loaded only once; the
            // dictionary is keyed by the TEILNEHM number.
            var persons = belegungen.Select(b => b.TNR.Value).Distinct()
                .Where(nr => dbContext.Connection.Exists<TEILNEHM>(t => t.NR == nr))
                .ToDictionary(nr => nr, nr => GetPersonById(dbContext, State.GlobalizePersonId(nr)));

            // There is one container per requested course, in the given order, even for a course
            // with no attendees. Registrations whose person was not found are left out.
            return new GetCourseAttendeesResponse
            {
                AttendeeContainers = courseIds.Safe().Select(courseId => new CourseAttendeesContainer
                {
                    CourseId = courseId,
                    Attendees = belegungen.Where(b => b.KNR == courseId.LocalId && persons.ContainsKey(b.TNR.Value)).Select(b =>
                    {
                        // The level is derived the same way as in the filter above, so it is
                        // always Normal, WaitingList or Prebooked.
                        var attendee = new CourseAttendee
                        {
                            InternalRegistrationId = b.Id,
                            RegistrationLevel = b.STATUS_1 == null ? RegistrationLevel.WaitingList : b.STATUS_1.ToRegistrationLevel()
                        };
                        attendee.PopulateWith(persons[b.TNR.Value]);
                        return attendee;
                    }).ToList()
                }).ToList(),
                AttendeeData = persons.Values.ToList()
            };
        }
    }
}

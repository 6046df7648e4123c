/*
 * Extension methods for user accounts, persons, orders and bank accounts. They look up persons by
 * id and fall back to a default billing recipient, and they add persons, bank accounts and billing
 * recipients without duplicates. They also collect or rewrite person ids across account and order
 * references, remove empty or unused persons, renumber sort indexes, and split street and city
 * strings with the two regex patterns below. Every method works directly on the objects passed in,
 * and the only static data are the pattern and group-name constants. RemoveUnusedPersons and
 * UsedAsAttendee are built on the GetAllPersonIds overloads and GetBankAccountHolderIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Holds no state of its own; each member reads or mutates the account, person, order or string
    /// it extends.
    /// </summary>
    public static class UserAccountExtensions
    {
        /// <summary>
        /// The street group takes as few characters as possible, then any literal dots, and the
        /// number group starts at the first digit, e.g. "Main Street 12a" gives street "Main
        /// Street" and number "12a"; input without any digit does not match, leaving both groups
        /// empty.
        /// </summary>
        private const string REGEX_STREET_NUMBER = "(?<street>.*?\\.*)\\s*(?<number>\\d+\\s*.*)";
        /// <summary>
        /// Every part is optional, so the pattern always matches at position 0, and only digits at
        /// the very start count as a postal code: "12345 Berlin" gives "12345" and "Berlin", while
        /// "Berlin 12345" gives no postal code and city "Berlin 12345".
        /// </summary>
        private const string REGEX_POSTALCODE_CITY = "(?<postalcode>\\d+)?\\s*(?<city>.*)";
        /// <summary>
        /// These names must equal the (?&lt;name&gt;) group names in the patterns above; with any
        /// other name Groups[name].Value is empty and the parsers treat that part as missing.
        /// </summary>
        private const string REGEX_PAR_STREET = "street";
        private const string REGEX_PAR_NUMBER = "number";
        private const string REGEX_PAR_POSTALCODE = "postalcode";
        private const string REGEX_PAR_CITY = "city";

        /// <summary>
        /// Get person with the given id from the person list.
        /// </summary>        
        public static T GetPerson<T>(this IAccount<T> user, GlobalId id)
            where T : Person
        {
            // All three guards throw ArgumentNullException, including the empty-list case, where
            // the message text is passed as the parameter name.
            if (user == null)
                throw new ArgumentNullException("user");
            if (user.Id.IsEmpty())
                throw new ArgumentNullException("user.Id");
            if (user.PersonList == null || user.PersonList.Count == 0)
                throw new ArgumentNullException("Person list empty.");

            // Matches with GlobalId's == operator and returns null (default of T) when no person
            // carries the id.
            return user.PersonList.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// Get the person of the user-account from the person list.
        /// </summary>        
        public static T GetUserAccountPerson<T>(this IAccount<T> user)
            where T : Person
        {
            // Finds the person whose Id equals the account's own Id; it throws for an empty
            // account Id or an empty person list, and returns null when the account's own person
            // is not in the list.
            if (user.Id.IsEmpty())
                throw new ArgumentNullException("user.Id");
            if (user.PersonList == null || user.PersonList.Count == 0)
                throw new ArgumentNullException("Person list empty.");

            return user.PersonList.FirstOrDefault(x => x.Id == user.Id);
        }

        /// <summary>
        /// Get billing recipient of order.
        /// </summary>        
        public static Person GetBillingRecipient(this UserAccount user, Order order)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (user.Id.IsEmpty())
                throw new ArgumentNullException("user.Id");
            if (user.PersonList == null || user.PersonList.Count == 0)
                throw new ArgumentNullException("Person list empty.");
            if (order == null)
                throw new ArgumentNullException("order");

            // With no bill-to address, the order falls back to the billing recipient at index 0 as
            // stored, not the lowest SortIndex as in the parameterless overload, and then to the
            // account's own person.
            if (order.BillToAddressId.IsEmpty())
            {
                // get billing recipient from list or user-account
                if (user.BillingRecipients.NotNullOrEmpty())
                    return user.GetPerson(user.BillingRecipients[0].PersonId);
                // else take user-account
                else
                    return user.GetUserAccountPerson<Person>();
            }

            // A set bill-to id is looked up only in PersonList, with no fallback; an unknown id
            // yields null.
            return user.PersonList.FirstOrDefault(x => x.Id == order.BillToAddressId);
        }

        /// <summary>
        /// Get first billing recipient or the user-account person.
        /// </summary>        
        public static Person GetBillingRecipient(this UserAccount user)
        {
            if (user.Id.IsEmpty())
                throw new ArgumentNullException("UserAccount id is null.");
            if (user.PersonList == null || user.PersonList.Count == 0)
                throw new ArgumentNullException("Person list empty.");

            // Picks the recipient with the lowest SortIndex; OrderBy is stable, so on equal
            // indexes the earlier list entry wins, e.g. indexes 2, 1, 1 select the second entry.
            if (user.BillingRecipients.NotNullOrEmpty())
                return user.GetPerson(user.BillingRecipients.OrderBy(x => x.SortIndex).First().PersonId);
            else
                return user.GetUserAccountPerson<Person>();
        }

        /// <summary>
        /// Get billing recipient with the given person id.
        /// </summary>        
        public static Person GetBillingRecipient(this UserAccount user, GlobalId personId)
        {
            if (user.Id.IsEmpty())
                throw new ArgumentNullException("UserAccount id is null.");
            if (user.PersonList == null || user.PersonList.Count == 0)
                throw new ArgumentNullException("Person list empty.");

            // An empty id gives the same default recipient as the parameterless overload.
            if (personId.IsEmpty())
            {
                if (user.BillingRecipients.NotNullOrEmpty())
                    return user.GetPerson(user.BillingRecipients.OrderBy(x => x.SortIndex).First().PersonId);
                else
                    return user.GetUserAccountPerson<Person>();
            }

            // A given id is searched in PersonList only; it is not checked against the
            // BillingRecipients entries.
            return user.PersonList.FirstOrDefault(x => x.Id == personId);
        }

        /// <summary>
        /// Add person to person list if person not already in person list (tested by person-id, only).
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="user"></param>
        /// <param name="p"></param>
        public static void AddPerson<T>(this IAccount<T> user, T p)
            where T : Person
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (p == null)
                throw new ArgumentNullException("p");

            // An existing but empty list is replaced by a new one as well, so another reference
            // held to the old list will not see the added person.
            if (user.PersonList.IsNullOrEmpty())
            {
                user.PersonList = new List<T>();
            }

            // A person whose Id is already present is skipped silently; the existing entry is
            // kept, not replaced.
            if (user.PersonList.All(x => x.Id != p.Id))
            {
                user.PersonList.Add(p);
            }
        }

        public static void AddBankAccount(this UserAccount user, BankAccount bank)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (bank == null)
                throw new ArgumentNullException("bank");

            // As in AddPerson, an empty list is swapped for a new instance.
            if (user.BankAccounts.IsNullOrEmpty())
            {
                user.BankAccounts = new List<BankAccount>();
            }
            // There is no duplicate check, so the same account can be added twice;
            // RemoveDuplicateBankAccounts collapses entries by Id.
            user.BankAccounts.Add(bank);
        }

        public static void AddBillingRecipient(this UserAccount user, Person p, DbChangeAction changeStatus = DbChangeAction.insert)
        {
            if (user == null)
                throw new ArgumentNullException("user");
            if (p == null)
                throw new ArgumentNullException("p");

            if (user.BillingRecipients.IsNullOrEmpty())
            {
                user.BillingRecipients = new List<BillingRecipient>();
            }

            // Only the person id is stored, and the person is not added to PersonList, so
            // GetPerson finds it only after a separate AddPerson.
            if (user.BillingRecipients.All(x => x.PersonId != p.Id))
            {
                user.BillingRecipients.Add(new BillingRecipient(p.Id, "", changeStatus));
            }
        }

        /// <summary>
        /// Tests are modelled persons are identical (names, address, city).
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static bool IsEqual(this Person p1, Person p2)
        {
            // Id and contact information are not compared, so two persons with different ids but
            // the same names and address count as equal; both arguments must be non-null.
            return p1.FirstName == p2.FirstName &&
                p1.LastName == p2.LastName &&
                p1.Street == p2.Street &&
                p1.StreetNumber == p2.StreetNumber &&
                p1.PostalCode == p2.PostalCode &&
                p1.City == p2.City;
        }

        /// <summary>
        /// Tests if person and global id do identify the same person.
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool IsEqual(this Person p1, GlobalId id)
        {
            // A null person or an empty id on either side gives false, so two empty ids never
            // count as the same person.
            if (p1 != null && !p1.Id.IsEmpty() && !id.IsEmpty())
                return p1.Id.Equals(id);
            return false;
        }

        public static bool HasDiscount(this Person p)
        {
            // Needs a non-null discount with a nonzero Type (see NotEmpty) and an Id other than
            // "0".
            if (p != null && p.DefaultDiscountDetail.NotEmpty() && p.DefaultDiscountDetail.Id != "0")
            {
                return true;
            }
            return false;
        }

        public static bool NotEmpty(this DiscountDetails discount)
        {
            // A null discount and a zero Type both count as empty.
            return discount != null && discount.Type != 0;
        }

        public static bool HasChangedContactInformation(this Person p)
        {
            if (p == null || p.ContactInformation == null)
                return false;

            // Any entry whose action is something other than none counts as a change; a null list
            // gives false.
            return p.ContactInformation.Any(x => x.DbChangeAction != DbChangeAction.none);
        }

        public static IEnumerable<GlobalId> GetAllPersonIds<TPerson>(this IAccount<TPerson> userAccount,
            bool onlyIntegers = true, bool checkPersonList = false, bool checkLinkedPersons = true)
            where TPerson : Person
        {
            if (userAccount == null)
                throw new ArgumentNullException("userAccount");

            // The set removes duplicates across sources, so a person who is both a billing
            // recipient and a bank account holder appears once.
            var allIds = new HashSet<GlobalId>();

            // The account id is added even when it is empty; with onlyIntegers it is dropped below
            // unless its LocalId parses to a positive number.
            allIds.Add(userAccount.Id);

            // PersonList ids are read only on request (off by default) and linked persons by
            // default, while billing recipients and bank account holders are always included.
            if (checkPersonList && userAccount.PersonList != null)
            {
                foreach (var x in userAccount.PersonList)
                    allIds.Add(x.PersonId);
            }

            if (userAccount.BillingRecipients != null)
            {
                foreach (var x in userAccount.BillingRecipients)
                    allIds.Add(x.PersonId);
            }

            if (checkLinkedPersons && userAccount.LinkedPersons != null)
            {
                foreach (var x in userAccount.LinkedPersons)
                    allIds.Add(x.PersonId);
            }

            foreach (var x in userAccount.GetBankAccountHolderIds<TPerson>())
                allIds.Add(x);

            // ToInt yields 0 for text that isn't a number, so LocalId "42" is kept and "0", "-3",
            // "abc" or null are dropped; the result is a deferred Where over the set.
            if (onlyIntegers)
                return allIds.Where(x => x.LocalId.ToInt() > 0);

            return allIds;
        }

        /// <summary>
        /// Get account holder ids of all bank accounts.
        /// </summary>
        /// <typeparam name="TPerson"></typeparam>
        /// <param name="userAccount"></param>
        public static IEnumerable<GlobalId> GetBankAccountHolderIds<TPerson>(this IAccount<TPerson> userAccount)
            where TPerson : Person
        {
            // This is an iterator that runs only when enumerated and yields every holder id,
            // including empty and repeated ones.
            if (userAccount.BankAccounts != null)
            {
                foreach (var x in userAccount.BankAccounts)
                {
                    yield return x.AccountHolderId;
                }
            }
        }

        public static int ToInt(this string input)
        {
            int value;
            // The result of TryParse is ignored: null, non-numeric or out-of-range input leaves 0,
            // which cannot be told apart from a real "0".
            int.TryParse(input, out value);
            return value;
        }

        /// <summary>
        /// Change person id in PersonList, LinkedPersons, BankAccount/ AccountHolderId and BillingRecipient/PersonId properties.
        /// </summary>
        /// <typeparam name="TPerson"></typeparam>
        /// <param name="user"></param>
        public static void ChangePersonId<TPerson>(this IAccount<TPerson> user, GlobalId oldId, GlobalId newId,
            IEqualityComparer<GlobalId> comparer = null)
            where TPerson : Person
        {
            // An empty new id throws before anything changes.
            if (newId.IsEmpty())
                throw new ArgumentNullException("newId");

            if (comparer == null)
                comparer = EqualityComparer<GlobalId>.Default;

            // The comparer is used only for this early exit; all matching below compares LocalId
            // strings.
            if (comparer.Equals(oldId, newId))
                return;

            // Matching by LocalId alone means any id with the same LocalId is replaced, whatever
            // its other parts hold.
            if (user.Id.LocalId == oldId.LocalId)
                user.Id = newId;

            // References in bank accounts, billing recipients and linked persons are rewritten
            // only inside this block, i.e. when PersonList has entries.
            if (user.PersonList.NotNullOrEmpty())
            {
                foreach (var x in user.PersonList)
                {
                    if (x.Id.LocalId == oldId.LocalId)
                    {
                        x.Id = newId;
                        // Only the person keeps the previous id, in ExternalId. For example, oldId
                        // with LocalId "-1" and newId with LocalId "57" point the account, the
                        // person and every reference with LocalId "-1" to the new id.
                        x.ExternalId = oldId;
                    }
                }

                if (user.BankAccounts != null)
                {
                    //change id
                    foreach (var x in user.BankAccounts)
                    {
                        if (x.AccountHolderId.LocalId == oldId.LocalId)
                        {
                            x.AccountHolderId = newId;
                        }
                    }
                }

                if (user.BillingRecipients != null)
                {
                    //change id
                    foreach (var x in user.BillingRecipients)
                    {
                        if (x.PersonId.LocalId == oldId.LocalId)
                        {
                            x.PersonId = newId;
                        }
                    }
                }

                if (user.LinkedPersons != null)
                {
                    //change id
                    foreach (var x in user.LinkedPersons)
                    {
                        if (x.PersonId.LocalId == oldId.LocalId)
                        {
                            x.PersonId = newId;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get all person ids from persons used in order, order details and attachments of order.
        /// </summary>
        /// <typeparam name="TOrderDetail"></typeparam>
        /// <param name="order"></param>
        /// <param name="onlyIntegers"></param>
        /// <returns></returns>
        public static IEnumerable<GlobalId> GetAllPersonIds<TOrderDetail, TAttendant>(this OrderBase<TOrderDetail, TAttendant> order,
            bool onlyIntegers = true, bool onlyAttendees = false)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            if (order == null)
                throw new ArgumentNullException("order");

            var allIds = new HashSet<GlobalId>();

            // With onlyAttendees, the order-level ids and attachments are skipped and only
            // attendants are gathered.
            if (!onlyAttendees)
            {
                // UserAccountId is added even when empty, unlike the bill-to and confirmation ids
                // below.
                allIds.Add(order.UserAccountId);

                if (!order.BillToAddressId.IsEmpty())
                    allIds.Add(order.BillToAddressId);

                if (!order.ConfirmationBy.IsEmpty())
                    allIds.Add(order.ConfirmationBy);

                if (order.Attachments.NotNullOrEmpty())
                {
                    foreach (var x in order.Attachments)
                    {
                        if (!x.PersonId.IsEmpty())
                            allIds.Add(x.PersonId);
                    }
                }
            }

            if (order.OrderDetails.NotNullOrEmpty())
            {
                foreach (var od in order.OrderDetails)
                {
                    // event / package
                    foreach (var x in od.GetAllPersonIds())
                        allIds.Add(x);

                    // module
                    if (!od.SubModules2.IsNullOrEmpty())
                    {
                        // Goes down only one level: details inside SubModules2 entries are read,
                        // but their own sub-modules are not.
                        foreach (var x in od.SubModules2)
                        {
                            // schedule-event / schedule-package.
                            foreach (var y in x.OrderDetails)
                            {
                                foreach (var z in y.GetAllPersonIds())
                                    allIds.Add(z);
                            }
                        }
                    }
                }
            }

            // Same filter as for accounts: only LocalIds that parse to a positive integer remain.
            if (onlyIntegers)
                return allIds.Where(x => x.LocalId.ToInt() > 0);

            return allIds;
        }

        /// <summary>
        /// Get all person ids from attendants of order detail / booking.
        /// </summary>
        /// <typeparam name="TOrderDetail"></typeparam>
        /// <param name="od"></param>
        /// <param name="onlyIntegers"></param>
        /// <returns></returns>
        public static IEnumerable<GlobalId> GetAllPersonIds<TOrderDetail, TAttendant>(this OrderDetailBase<TOrderDetail, TAttendant> od,
            bool onlyIntegers = true)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            // A null detail or an empty attendant list yields nothing, and attendants with an
            // empty PersonId are skipped.
            if (od != null && od.Attendants.NotNullOrEmpty())
            {
                foreach (var x in od.Attendants.Where(x => !x.PersonId.IsEmpty()))
                    yield return x.PersonId;
            }
        }

        /// <summary>
        /// Change person id in order, attachments and attendants of order details.
        /// </summary>
        /// <typeparam name="TOrderDetail"></typeparam>
        /// <param name="order"></param>
        public static void ChangePersonId<TOrderDetail, TAttendant>(this OrderBase<TOrderDetail, TAttendant> order, GlobalId oldId, GlobalId newId)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            // Unlike the account overload, this compares the whole GlobalId with ==, not just
            // LocalId, and an empty newId is not rejected.
            if (order.UserAccountId == oldId)
                order.UserAccountId = newId;

            if (order.BillToAddressId == oldId)
                order.BillToAddressId = newId;

            if (order.ConfirmationBy == oldId)
                order.ConfirmationBy = newId;

            if (order.Attachments.NotNullOrEmpty())
            {
                foreach (var x in order.Attachments)
                {
                    if (x.PersonId == oldId)
                        x.PersonId = newId;
                }
            }

            if (order.OrderDetails.NotNullOrEmpty())
            {
                foreach (var od in order.OrderDetails)
                {
                    // Attendants of each detail and of the details one level down in SubModules2
                    // are rewritten; each rewritten attendant records its old id in ExternalId.
                    od.ChangePersonId(oldId, newId);

                    if (!od.SubModules2.IsNullOrEmpty())
                    {
                        foreach (var x in od.SubModules2)
                        {
                            if (!x.OrderDetails.IsNullOrEmpty())
                            {
                                foreach (var y in x.OrderDetails)
                                {
                                    y.ChangePersonId(oldId, newId);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void ChangeBankAccountId(this UserAccount user, string oldId, string newId)
        {
            if (user != null && user.BankAccounts.NotNullOrEmpty())
            {
                user.BankAccounts.ForEach(x =>
                {
                    // Exact string match; the account keeps the old id in ExternalId and takes the
                    // new one.
                    if (x.Id == oldId)
                    {
                        x.ExternalId = oldId;
                        x.Id = newId;
                    }
                });
            }
        }

        /// <summary>
        /// Change person id of attendants of order detail.
        /// </summary>
        /// <typeparam name="TOrderDetail"></typeparam>
        /// <param name="orderDetails"></param>
        public static void ChangePersonId<TOrderDetail, TAttendant>(this OrderDetailBase<TOrderDetail, TAttendant> orderDetails, GlobalId oldId, GlobalId newId)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            if (orderDetails.Attendants.NotNullOrEmpty())
            {
                // Only attendants whose PersonId equals oldId are selected, and they are collected
                // into a list before any of them is rewritten.
                foreach (var x in orderDetails.Attendants.Where(x => x.PersonId == oldId).ToList())
                {
                    // ExternalId receives the previous PersonId, which here is always oldId.
                    x.ExternalId = x.PersonId;
                    x.PersonId = newId;
                }
            }
        }

        /// <summary>
        /// Rewrites the payment's bank account reference only when it equals oldId exactly; a null
        /// PaymentDetails leaves the order unchanged.
        /// </summary>
        public static void ChangeBankAccountId<TOrderDetail, TAttendant>(this OrderBase<TOrderDetail, TAttendant> order, string oldId, string newId)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            //change id
            if (order.PaymentDetails != null && order.PaymentDetails.BankAccountId == oldId)
            {
                order.PaymentDetails.BankAccountId = newId;
            }
        }

        public static bool HasBankAccount(this UserAccount c)
        {
            if (c != null && !c.BankAccounts.IsNullOrEmpty())
            {
                // An account whose bank entries are all empty (see IsEmpty) counts as having no
                // bank account.
                return c.BankAccounts.Any(x => !x.IsEmpty());
            }
            return false;
        }

        public static bool HasChangedBankAccounts(this UserAccount c)
        {
            if (c != null && !c.BankAccounts.IsNullOrEmpty())
            {
                // A null or empty list gives false; any entry whose action is not none gives true.
                return c.BankAccounts.Any(x => x.DbChangeAction != DbChangeAction.none);
            }
            return false;
        }

        public static bool HasChangedBillingRecipients(this UserAccount c)
        {
            if (c != null && !c.BillingRecipients.IsNullOrEmpty())
            {
                // Same rule as HasChangedBankAccounts, applied to billing recipients.
                return c.BillingRecipients.Any(x => x.DbChangeAction != DbChangeAction.none);
            }
            return false;
        }

        public static BankAccount GetMainBankAccount(this UserAccount c)
        {
            if (c != null && !c.BankAccounts.IsNullOrEmpty())
            {
                // Picks the non-empty account with the lowest SortIndex; empty entries are skipped
                // even when they sort first, e.g. SortIndex 1 empty and 2 filled returns the
                // second.
                return c.BankAccounts.OrderBy(x => x.SortIndex).FirstOrDefault(x => !x.IsEmpty());
            }
            return null;
        }

        public static string GetMainBankAccountId(this UserAccount c)
        {
            if (c != null && !c.BankAccounts.IsNullOrEmpty())
            {
                var account = c.BankAccounts.OrderBy(x => x.SortIndex).FirstOrDefault(x => !x.IsEmpty());
                // Null when every account is empty, as well as for a null account or an empty
                // list.
                if (account != null)
                    return account.Id;
            }
            return null;
        }

        public static T GetBankAccountHolder<T>(this IAccount<T> c, BankAccount bc)
            where T : Person
        {
            if (c == null)
                throw new ArgumentNullException("c");
            if (bc == null)
                throw new ArgumentNullException("bc");
            if (c.PersonList.IsNullOrEmpty())
                throw new ArgumentNullException("Person list is null or empty.");

            // Throws for an empty person list; otherwise returns null when no person matches the
            // holder id.
            return c.PersonList.FirstOrDefault(x => x.Id == bc.AccountHolderId);
        }

        public static string ToAccountHolderString(this Person p)
        {
            if (p == null)
                return null;

            // string.Format prints null parts as empty text, e.g. FirstName null and LastName
            // "Smith" give " Smith".
            return string.Format("{0} {1}", p.FirstName, p.LastName);
        }

        public static bool IsAccountHolder<TPerson>(this TPerson p, BankAccount account)
            where TPerson : Person
        {
            // An empty id on either side gives false, so two empty ids never count as the same
            // holder.
            if (account == null || p == null || account.AccountHolderId.IsEmpty() || p.Id.IsEmpty())
                return false;

            return p.Id == account.AccountHolderId;
        }

        public static bool IsAccountHolder<TPerson>(this IAccount<TPerson> user, BankAccount account)
            where TPerson : Person
        {
            if (account == null || user == null || account.AccountHolderId.IsEmpty() || user.Id.IsEmpty())
                return false;

            // Compares the account's own id, not any listed person's, with the holder id.
            return user.Id == account.AccountHolderId;
        }

        public static bool IsOnlyAccountHolder(this Person p, UserAccount user)
        {
            if (p == null)
                throw new ArgumentNullException("p");
            if (user == null)
                throw new ArgumentNullException("user");

            // dont delete persons use as user-account
            if (user.Id == p.Id)
                return false;


            // Entries marked deleted do not count, so a person referenced only by deleted links or
            // recipients still returns true.
            if (user.LinkedPersons.NotNullOrEmpty())
            {
                if (user.LinkedPersons.Where(x => !x.IsDeleted()).Select(x => x.PersonId).Contains(p.Id))
                    return false;
            }

            if (user.BillingRecipients.NotNullOrEmpty())
            {
                if (user.BillingRecipients.Where(x => !x.IsDeleted()).Select(x => x.PersonId).Contains(p.Id))
                    return false;
            }

            // True means the person is neither the account person nor in an active link or billing
            // recipient entry; bank accounts are not consulted.
            return true;
        }

        public static string ToBillingRecipientString(this Person p)
        {
            if (p == null)
                return null;

            // Same "first last" format as ToAccountHolderString, with null parts printed as empty
            // text.
            return string.Format("{0} {1}", p.FirstName, p.LastName);
        }

        public static bool IsEmpty(this BankAccount ac)
        {
            if (ac == null)
                return true;

            // Empty only when all four of Iban, Bic, AccountNumber and BankCode are null or ""; a
            // whitespace-only value counts as filled.
            return string.IsNullOrEmpty(ac.Iban) &&
                string.IsNullOrEmpty(ac.Bic) &&
                string.IsNullOrEmpty(ac.AccountNumber) &&
                string.IsNullOrEmpty(ac.BankCode);
        }

        public static bool IsEmpty(this CreditCardData ac)
        {
            if (ac == null)
                return true;

            // Empty only when both the card number and the issuing network are null or "".
            return string.IsNullOrEmpty(ac.CardNumber) && string.IsNullOrEmpty(ac.IssuingNetwork);
        }

        public static void ParseStreet(this IHasAdress p)
        {
            string street, streetNo;

            // An existing street number is never overwritten, and Street stays as it is when
            // parsing returns false, e.g. "Main Street" with no digit.
            if (string.IsNullOrEmpty(p.StreetNumber))
            {
                if (p.Street.ParseStreet(out street, out streetNo))
                {
                    p.Street = street;
                    p.StreetNumber = streetNo;
                }
            }
        }

        public static void ParseCity(this IHasAdress p)
        {
            // Runs only without a postal code, and then always overwrites both fields: City "12345
            // Berlin" becomes PostalCode "12345" and City "Berlin", while City "Berlin" leaves
            // PostalCode null.
            if (string.IsNullOrEmpty(p.PostalCode))
            {
                string city = null, postalCode = null;
                // Both start as null, so a part not found in City ends up null.
                p.City.ParseCity(ref postalCode, ref city);

                p.City = city;
                p.PostalCode = postalCode;
            }
        }

        public static bool ParseStreet(this string input, out string street, out string streetNumber)
        {
            // Null or whitespace input returns false with both outputs null.
            if (string.IsNullOrWhiteSpace(input))
            {
                street = null;
                streetNumber = null;
                return false;
            }

            // A failed match is not null; it has empty groups, which the validMatch flag below
            // handles.
            var match = Regex.Match(input, REGEX_STREET_NUMBER);

            if (match != null)
            {
                bool validMatch = false;

                if (!string.IsNullOrEmpty(match.Groups[REGEX_PAR_STREET].Value))
                {
                    // Nullify trims the captured text and turns whitespace-only text into null.
                    street = match.Groups[REGEX_PAR_STREET].Value.Nullify();
                    validMatch = true;
                }
                else
                {
                    street = null;
                }

                if (!string.IsNullOrEmpty(match.Groups[REGEX_PAR_NUMBER].Value))
                {
                    streetNumber = match.Groups[REGEX_PAR_NUMBER].Value.Nullify();
                    validMatch = true;
                }
                else
                {
                    streetNumber = null;
                }

                // When neither group captured anything, the trimmed input is kept as the street
                // and false is returned, so the IHasAdress overload leaves the address alone.
                if (!validMatch)
                {
                    street = input.Nullify();
                    streetNumber = null;
                    return false;
                }

                // True as soon as either group captured text.
                return true;
            }
            else
            {
                street = null;
                streetNumber = null;
                return false;
            }
        }

        public static void ParseCity(this string input, ref string postalCode, ref string city)
        {
            // Only null or "" resets here; whitespace such as "   " goes through the regex,
            // captures nothing and ends with both values null.
            if (string.IsNullOrEmpty(input))
            {
                postalCode = null;
                city = null;
                return;
            }

            var match = Regex.Match(input, REGEX_POSTALCODE_CITY);
            if (match != null)
            {
                bool validMatch = false;

                // A group that is empty leaves its ref argument at the value the caller passed,
                // e.g. "12345" sets postalCode and keeps city unchanged.
                if (!string.IsNullOrEmpty(match.Groups[REGEX_PAR_CITY].Value))
                {
                    city = match.Groups[REGEX_PAR_CITY].Value.Nullify();
                    validMatch = true;
                }

                if (!string.IsNullOrEmpty(match.Groups[REGEX_PAR_POSTALCODE].Value))
                {
                    postalCode = match.Groups[REGEX_PAR_POSTALCODE].Value.Nullify();
                    validMatch = true;
                }

                if (!validMatch)
                {
                    // Reached only when both groups are empty, i.e. for whitespace-only input, so
                    // city becomes null.
                    city = input.Nullify();
                    postalCode = null;
                    return;
                }
            }
            else
            {
                city = null;
                postalCode = null;
            }
        }

        public static string ParsePostalCode(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            var match = Regex.Match(input, REGEX_POSTALCODE_CITY);
            if (match != null)
            {
                // Returns the leading digits, or "" when the input does not start with a digit.
                return match.Groups[REGEX_PAR_POSTALCODE].Value.Trim();
            }

            return string.Empty;
        }

        public static string ParseCity(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            var match = Regex.Match(input, REGEX_POSTALCODE_CITY);
            if (match != null)
            {
                // Returns the trimmed city part; "12345" alone gives "".
                return match.Groups[REGEX_PAR_CITY].Value.Trim();
            }

            return string.Empty;
        }

        public static string Nullify(this string input)
        {
            // Whitespace-only text becomes null; other text is trimmed.
            if (string.IsNullOrWhiteSpace(input))
            {
                return null;
            }
            return input.Trim();
        }

        public static void FixSortOrder<T>(this IEnumerable<T> list)
            where T : IHasSortIndex, ITrackChanges
        {
            if (list.IsNullOrEmpty())
                return;

            // Numbering starts at 1 and grows by one per non-deleted item.
            int sortOrder = 1;

            // invalidate sort order
            foreach (var x in list.Where(x => x.IsDeleted()))
            {
                // Deleted items get -1 and are excluded from numbering; SetDbChangeAction is not
                // called for them here.
                x.SortIndex = -1;
            }

            // fix sort order
            foreach (var x in list.Where(x => x.SortIndex > 0 && !x.IsDeleted()).OrderBy(x => x.SortIndex))
            {
                // Non-deleted items with a positive index are renumbered 1..n in their old order.
                // For example, indexes A 3, B 0, C 7 and a deleted D give A 1, C 2, then B 3 in
                // the loop below, and D -1.
                if (x.SortIndex != sortOrder)
                {
                    x.SortIndex = sortOrder;
                    // Only items whose index actually changes go through SetDbChangeAction; the
                    // selector yields update because deleted items were filtered out.
                    x.SetDbChangeAction(false,
                        (y) => x.IsDeleted() ? DbChangeAction.delete : DbChangeAction.update,
                        (y) => !x.IsChanged());
                }
                sortOrder++;
            }

            // This runs after renumbering, so the renumbered items (now at least 1) no longer
            // match, and unnumbered items are appended after them in list order.
            foreach (var x in list.Where(x => x.SortIndex < 1 && !x.IsDeleted()))
            {
                if (x.SortIndex != sortOrder)
                {
                    x.SortIndex = sortOrder;
                    x.SetDbChangeAction(false,
                        (y) => x.IsDeleted() ? DbChangeAction.delete : DbChangeAction.update,
                        (y) => !x.IsChanged());
                }
                sortOrder++;
            }
        }

        public static void FixSortOrder<T>(this IAccount<T> user)
            where T : Person
        {
            // A null account does nothing; each person's contact entries are renumbered, then
            // billing recipients and linked persons.
            if (user != null)
            {
                if (user.PersonList.NotNullOrEmpty())
                {
                    foreach (var x in user.PersonList)
                    {
                        x.ContactInformation.FixSortOrder();
                    }
                }

                user.BillingRecipients.FixSortOrder();
                user.LinkedPersons.FixSortOrder();
            }
        }

        /// <summary>
        /// Find unused persons and remove all references in BillingRecipients, LinkedPersons & BankAccounts.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="user"></param>
        public static IAccount<T> RemoveEmptyPersons<T>(this IAccount<T> user) where T : Person
        {
            if (user == null || user.PersonList.IsNullOrEmpty())
                return user;

            // The account's own person is never treated as empty; Person.IsEmpty decides for the
            // rest. ToDictionary throws ArgumentException if two empty persons share a PersonId.
            var emptyPersonsIds = user.PersonList.Where(p => user.Id != p.PersonId && p.IsEmpty())
                .ToDictionary(x => x.PersonId);

            if (emptyPersonsIds.IsNullOrEmpty())
                return user;

            // References are removed before the persons, so no bank account, link or recipient is
            // left pointing at a removed person.
            if (user.BankAccounts != null)
                user.BankAccounts.RemoveAll(b => emptyPersonsIds.ContainsKey(b.AccountHolderId));

            if (user.LinkedPersons != null)
                user.LinkedPersons.RemoveAll(p => emptyPersonsIds.ContainsKey(p.PersonId));

            if (user.BillingRecipients != null)
                user.BillingRecipients.RemoveAll(p => emptyPersonsIds.ContainsKey(p.PersonId));

            // The same account instance is returned so calls can be chained.
            user.PersonList.RemoveAll(p => emptyPersonsIds.ContainsKey(p.PersonId));
            return user;
        }

        public static IAccount<T> RemoveDuplicateBankAccounts<T>(this IAccount<T> user) where T : Person
        {
            if (user == null || user.BankAccounts.IsNullOrEmpty())
                return user;

            // Groups by Id. A non-blank Id keeps one entry, the one with the highest numeric
            // DbChangeAction, and the earlier entry on a tie; all entries with a blank or null Id
            // are kept. Groups keep the order of their first appearance.
            user.BankAccounts = user.BankAccounts
                .GroupBy(x => x.Id)
                .SelectMany(x => !string.IsNullOrWhiteSpace(x.Key)
                    ? x.OrderByDescending(y => (int)y.DbChangeAction).Take(1)
                    : x).ToList();

            return user;
        }

        public static void RemoveUnusedPersons<TOrderDetail, TAttendant, TPerson>(this OrderBase<TOrderDetail, TAttendant> order, IAccount<TPerson> userAccount)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
            where TPerson : Person
        {
            if (order != null && userAccount != null && !userAccount.PersonList.IsNullOrEmpty())
            {
                // Candidates are the account id, PersonList ids, billing recipients and bank
                // account holders; linked persons are not candidates, and ids that aren't numbers
                // are included.
                var personIds = userAccount.GetAllPersonIds(false, true, false);
                // Used ids are every person id in the order, including attachments and attendants,
                // plus bank account holders, so holders are never removed.
                var usedIds = order.GetAllPersonIds(false, false)
                    .Union(userAccount.GetBankAccountHolderIds<TPerson>());
                // Except relies on GlobalId's default equality, and ToArray fixes the result
                // before the lists are changed below.
                var unusedPersonIds = personIds.Except(usedIds).ToArray();
                if (!unusedPersonIds.IsNullOrEmpty())
                {
                    // Persons, billing recipients and linked entries with unused ids are removed;
                    // bank accounts are not touched.
                    userAccount.PersonList.RemoveAll(p =>
                        unusedPersonIds.Contains(p.PersonId));
                    userAccount.BillingRecipients?.RemoveAll(p =>
                        unusedPersonIds.Contains(p.PersonId));
                    userAccount.LinkedPersons?.RemoveAll(p =>
                        unusedPersonIds.Contains(p.PersonId));
                }
            }
        }

        public static bool UsedAsAttendee<TOrderDetail, TAttendant>(this OrderBase<TOrderDetail, TAttendant> order, GlobalId personId)
            where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
            where TAttendant : Attendant
        {
            // Only attendants of the details and of details one level down in modules count;
            // bill-to, confirmation and attachment ids do not.
            return order.GetAllPersonIds(false, true).Contains(personId);
        }

        /// <summary>
        /// The mail address of the account: the user name (the login is an e-mail address) unless
        /// the account is a guest's or the name is no address, else the first e-mail of the
        /// account's person.
        /// </summary>
        public static string GetUserMail(this UserAccount user, bool guest = false)
        {
            // A null account gives null rather than throwing.
            if (user == null)
                return null;

            // A non-guest user name containing "@" is returned trimmed; anything else falls
            // through to the account person.
            if (!guest && !string.IsNullOrWhiteSpace(user.UserName) && user.UserName.Contains("@"))
                return user.UserName.Trim();

            // GetUserAccountPerson throws for an empty account id or an empty person list; a
            // missing person yields null through the null-conditional call.
            return user.GetUserAccountPerson()?.GetNonEmptyContactValue(ContactEntryType.email);
        }
    }
}

/*
 * Merges incoming data into stored booking records and writes each visible change to the order
 * through AddProtocol. Contact entries are matched in three steps: first by Id, then by normalized
 * value, then by type against empty stored slots. Matched stored entries are updated in place and
 * tagged with a DbChangeAction, and incoming entries that are still unmatched are appended. Bank
 * accounts are merged field by field through the MergeData overloads, which share one
 * MergeFieldInfo whose FieldName the caller sets before each call. The file also finds the order's
 * bank account on a user account and decides whether a registration level takes a seat.
 */
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;

namespace cyvivan.Connect.ServiceInterface
{
    public static partial class BookingExtensions
    {
        /// <summary>
        /// Merge Contactentries and write the results into the Protocol
        /// </summary>
        /// <param name="order"></param>
        /// <param name="mergeInfo"></param>
        /// <param name="oldList"></param>
        /// <param name="newList"></param>
        /// <returns></returns>
        public static List<ContactEntry> MergeContactEntries(this IHasStatus order, MergeFieldInfo<Person> mergeInfo,
List<ContactEntry> oldList, List<ContactEntry> newList)
        {
            // When nothing comes in, the stored list is returned as is, so an empty incoming list
            // never deletes stored entries.
            if (newList.IsNullOrEmpty() && oldList.NotNullOrEmpty())
            {
                // nothing to do
                return oldList;
            }
            // With no stored entries, the incoming list is returned unchanged: no SortIndex
            // renumbering, no DbChangeAction and no protocol entry happen on this path.
            if (oldList.IsNullOrEmpty() && newList.NotNullOrEmpty())
            {
                // all is new
                return newList;
            }

            if (oldList.NotNullOrEmpty() && newList.NotNullOrEmpty())
            {
                // merge data
                List<ContactEntry> result = new List<ContactEntry>();
                // prepare new data for Compare
                Dictionary<string, ContactEntry> dicNew = newList.Where(x => !string.IsNullOrEmpty(x.Id)).ToSafeDictionary(
                    x => x.Id.TidyUpForSearch());
                // There are two lookups of incoming entries: dicNew by normalized Id and
                // dicNewValue by normalized value. Entries are removed from both as they get
                // matched, so whatever is left in dicNewValue after the two loops over stored
                // entries is appended as new. Incoming entries without a value never enter
                // dicNewValue and so are never appended.
                Dictionary<string, ContactEntry> dicNewValue = newList.Where(x => !string.IsNullOrEmpty(x.Value)).ToSafeDictionary(
                    x => TidyUpValueForSearch(x));
                // loop through old entries to Compare und remove from lookup list
                foreach (ContactEntry oldEntry in oldList.Where(x => !x.Value.IsNullOrEmpty()))
                {
                    // First match is on the same Id. Only stored entries that have a value take
                    // part here; empty stored slots are handled in the second loop.
                    if (!string.IsNullOrEmpty(oldEntry.Id) && dicNew.ContainsKey(oldEntry.Id))
                    {
                        ContactEntry newEntry = dicNew[oldEntry.Id];
                        // IsEqualValue returns false when either value is empty, so an empty value
                        // on either side counts as a change.
                        bool valueChanged = !oldEntry.IsEqualValue(newEntry);
                        bool promotionalUseChanged = oldEntry.PromotionalUse != newEntry.PromotionalUse;
                        // Value and PromotionalUse are copied separately, but a single protocol
                        // entry is written with the old and new value, even when only
                        // PromotionalUse differs. mergeInfo.FieldName is overwritten with the
                        // entry label before the texts are formatted.
                        if (valueChanged | promotionalUseChanged)
                        {
                            // Contactentry changed
                            mergeInfo.FieldName = oldEntry.Label;
                            order.AddProtocol(mergeInfo.HeaderTemplate.Fmt(mergeInfo.MergeInto),
                                mergeInfo.BodyTemplate.Fmt(mergeInfo.FieldName, oldEntry.Value, newEntry.Value),
                                mergeInfo.RoutingKey);
                            if (valueChanged)
                            {
                                oldEntry.Value = newEntry.Value;
                            }
                            if (promotionalUseChanged)
                            {
                                oldEntry.PromotionalUse = newEntry.PromotionalUse;
                            }
                            oldEntry.DbChangeAction = DbChangeAction.update;
                        }
                        else
                        {
                            // compare position
                            ContactEntry oldPos = oldList.OrderBy(x => x.SortIndex).
                                                        FirstOrDefault(x => x.Type == oldEntry.Type);
                            // For an unchanged entry, the first stored entry of the same type
                            // (lowest SortIndex) takes this entry's SortIndex. It is flagged for
                            // update unless it is already marked deleted. When this entry is
                            // itself the first of its type, nothing happens.
                            if (oldPos.SortIndex != oldEntry.SortIndex)
                            {
                                oldPos.SortIndex = oldEntry.SortIndex;
                                if (!oldPos.IsDeleted())
                                {
                                    oldPos.DbChangeAction = DbChangeAction.update;
                                }
                            }
                        }
                        // A deleted incoming entry turns the stored one into a delete, after any
                        // value update above. The stored entry still goes into the result so that
                        // the delete can be persisted.
                        if (newEntry.IsDeleted())
                        {
                            oldEntry.DbChangeAction = DbChangeAction.delete;
                        }
                        // Removing the matched incoming entry from both lookups keeps it from
                        // being matched again or appended as new.
                        dicNew.Remove(oldEntry.Id);
                        dicNewValue.Remove(newEntry.TidyUpValueForSearch());
                    }
                    else if (!string.IsNullOrEmpty(oldEntry.Value) && dicNewValue.ContainsKey(oldEntry.TidyUpValueForSearch()))
                    {
                        // compare position
                        ContactEntry oldPos = oldList.OrderBy(x => x.SortIndex).
                                                    FirstOrDefault(x => x.Type == oldEntry.Type);
                        // Second match is on the same normalized value when the Id did not match.
                        // If this stored entry is not the first of its type, it swaps SortIndex
                        // with that first entry. For example, a first email at 2 and this one at 5
                        // end up at 5 and 2, so the matched entry moves to the top of its type and
                        // both are flagged for update.
                        int oldSortIdx = oldPos.SortIndex;
                        ContactEntry newEntry = dicNewValue[oldEntry.TidyUpValueForSearch()];
                        // Only PromotionalUse can differ here, since the value already matched; no
                        // protocol entry is written for this change.
                        if (newEntry.PromotionalUse != oldEntry.PromotionalUse)
                        {
                            oldEntry.PromotionalUse = newEntry.PromotionalUse;
                            oldEntry.DbChangeAction = DbChangeAction.update;
                        }
                        if (oldPos.SortIndex != oldEntry.SortIndex)
                        {
                            oldPos.SortIndex = oldEntry.SortIndex;
                            oldPos.DbChangeAction = DbChangeAction.update;
                            oldEntry.SortIndex = oldSortIdx;
                            oldEntry.DbChangeAction = DbChangeAction.update;
                        }
                        dicNewValue.Remove(oldEntry.TidyUpValueForSearch());
                    }
                    // Every stored entry with a value is kept in the result, matched or not;
                    // stored entries missing from the incoming list are neither removed nor
                    // flagged.
                    result.Add(oldEntry);
                }

                // Empty stored slots are filled from the first still-unmatched incoming entry of
                // the same type, taken in dictionary order.
                foreach (ContactEntry oldEntry in oldList.Where(x => x.Value.IsNullOrEmpty()))
                {
                    ContactEntry newEntry = dicNewValue.Values.FirstOrDefault(x => x.Type == oldEntry.Type);
                    if (newEntry != null)
                    {
                        ContactEntry oldPos = oldList.OrderBy(x => x.SortIndex).
                                                        FirstOrDefault(x => x.Type == oldEntry.Type);
                        int oldSortIdx = oldPos.SortIndex;
                        // This is the same swap as above, so the filled slot moves to the top
                        // position of its type. The slot itself is flagged for update a few lines
                        // below in any case.
                        if (oldPos.SortIndex != oldEntry.SortIndex)
                        {
                            oldPos.SortIndex = oldEntry.SortIndex;
                            oldPos.DbChangeAction = DbChangeAction.update;
                            oldEntry.SortIndex = oldSortIdx;
                        }
                        oldEntry.Value = newEntry.Value;
                        oldEntry.PromotionalUse = newEntry.PromotionalUse;
                        oldEntry.DbChangeAction = DbChangeAction.update;
                        // After the copy, the slot's value equals the incoming one and the type is
                        // the same, so this key is the one the incoming entry was stored under.
                        dicNewValue.Remove(oldEntry.TidyUpValueForSearch());
                    }
                    // Empty slots stay in the result even when nothing fills them.
                    result.Add(oldEntry);
                }

                // add new entries
                foreach (ContactEntry newEntry in dicNewValue.Values)
                {
                    // A new email or mobile number takes the SortIndex of the first stored entry
                    // of its type and pushes that entry to the end, so the newest one comes first.
                    // For example, with 4 entries in result and the first email at 1, the new
                    // email gets 1 and the old email gets 5. The new entry also inherits the old
                    // label when it has none.
                    if (newEntry.Type == ContactEntryType.email ||
                        newEntry.Type == ContactEntryType.mobil)
                    {
                        // find positon of old entry
                        ContactEntry oldPos = oldList.OrderBy(x => x.SortIndex).
                                                        FirstOrDefault(x => x.Type == newEntry.Type);
                        if (oldPos != null)
                        {
                            int oldSortIdx = oldPos.SortIndex;
                            if (string.IsNullOrEmpty(newEntry.Label))
                            {
                                newEntry.Label = oldPos.Label;
                            }
                            oldPos.SortIndex = result.Count + 1;
                            newEntry.SortIndex = oldSortIdx;
                            oldPos.DbChangeAction = DbChangeAction.update;
                        }
                        else
                        {
                            // An email or mobile number with no stored entry of its type goes
                            // after everything added so far.
                            newEntry.SortIndex = result.Count + 1;
                        }
                    }
                    else
                    {
                        // Other types are placed after everything added so far; result.Count grows
                        // with each append, so appended entries get increasing indexes.
                        newEntry.SortIndex = result.Count + 1;
                    }
                    // Only entries that IsNew reports as new get an add protocol entry; other
                    // unmatched entries are appended without one.
                    if (newEntry.IsNew())
                    {
                        mergeInfo.FieldName = newEntry.Label;
                        order.AddProtocol(Booking.AddContactEntryHeader.Fmt(mergeInfo.MergeInto),
                            Booking.AddContactEntryBody.Fmt(mergeInfo.FieldName, newEntry.Value),
                            mergeInfo.RoutingKey);
                    }
                    result.Add(newEntry);
                }
                // done
                result = result.OrderBy(x => x.SortIndex).ToList();
                // The result is ordered by SortIndex, and entries with equal indexes keep their
                // insertion order because OrderBy is stable.
                return result;
            }
            else // return empty list
            {
                // This is reached only when both lists are null or empty.
                return new List<ContactEntry>();
            }
        }

        /// <summary>
        /// Compares two contactentries
        /// </summary>
        /// <param name="oldEntry"></param>
        /// <param name="newEntry"></param>
        /// <returns></returns>
        static bool IsEqualValue(this ContactEntry oldEntry, ContactEntry newEntry)
        {
            // Missing entries or empty values never compare equal, so callers treat them as
            // changed. Otherwise the values are compared after TidyUpValueForSearch normalization.
            if (oldEntry == null || newEntry == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(oldEntry.Value) || string.IsNullOrEmpty(newEntry.Value))
            {
                return false;
            }
            return oldEntry.TidyUpValueForSearch() == newEntry.TidyUpValueForSearch();
        }

        public static string TidyUpValueForSearch(this ContactEntry entry)
        {
            if (entry == null)
            {
                return string.Empty;
            }
            // This builds the normalization key used for value matching in MergeContactEntries.
            // Both switch branches apply the same TidyUpForSearch call to the value, with the
            // phone-like types listed separately.
            switch (entry.Type)
            {
                case ContactEntryType.fax:
                case ContactEntryType.phone:
                case ContactEntryType.mobil:
                    // no splitting in values for this types
                    return entry.Value.TidyUpForSearch();
                default:
                    return entry.Value.TidyUpForSearch();
            }
        }

        /// <summary>
        /// Merge new Bank-Account to existing Bank-Account
        /// </summary>
        /// <param name="order"></param>
        /// <param name="recordInDb"></param>
        /// <param name="recordFromWeb"></param>
        public static void Merge(this InternalOrder order, BankAccount recordInDb, BankAccount recordFromWeb)
        {
            // The stored record's position is kept, not the one from the web record.
            recordFromWeb.SortIndex = recordInDb.SortIndex; // we want to keep the order as it is
            // One MergeFieldInfo is reused for every field. FieldName must be set before each
            // MergeData call because it goes into the protocol text.
            MergeFieldInfo<BankAccount> fieldInfo = new MergeFieldInfo<BankAccount>
            {
                HeaderTemplate = Booking.MergePersonalDataHeader,
                BodyTemplate = Booking.MergeBankDataBody,
                RoutingKey = "search.bank.merge",
                MergeInto = recordInDb,
                MergeFrom = recordFromWeb,
                FieldName = nameof(BankAccount.AccountHolderId)
            };
            // AccountHolderId uses the generic overload with a plain inequality test, so any
            // difference overwrites the stored value, including an empty incoming value.
            order.MergeData(fieldInfo,
                p => p.AccountHolderId,
                (p, v) => p.AccountHolderId = v,
                (o, n) => o != n);                          // GlobalId
            fieldInfo.FieldName = nameof(BankAccount.AccountNumber);
            // A string field changes only when the incoming text is non-empty and differs ignoring
            // case; the stored value then becomes the trimmed incoming text.
            order.MergeData(fieldInfo,
                p => p.AccountNumber,
                (p, v) => p.AccountNumber = v);             // string
            fieldInfo.FieldName = nameof(BankAccount.BankCode);
            order.MergeData(fieldInfo,
                p => p.BankCode,
                (p, v) => p.BankCode = v);                  // string
            fieldInfo.FieldName = nameof(BankAccount.Iban);
            order.MergeData(fieldInfo,
                p => p.Iban,
                (p, v) => p.Iban = v);                      // string
            fieldInfo.FieldName = nameof(BankAccount.Bic);
            order.MergeData(fieldInfo,
                p => p.Bic,
                (p, v) => p.Bic = v);                      // string
            fieldInfo.FieldName = nameof(BankAccount.MandateDtOfSgntr);
            // Mandate fields are merged two-way: when nothing changes, the stored value is written
            // back to recordFromWeb so that both records agree.
            order.MergeData(fieldInfo,
                p => p.MandateDtOfSgntr,
                (p, v) => p.MandateDtOfSgntr = v,
                true);                                      // nullable Date
            fieldInfo.FieldName = nameof(BankAccount.MandateExpirationAt);
            order.MergeData(fieldInfo,
                p => p.MandateExpirationAt,
                (p, v) => p.MandateExpirationAt = v,
                true);                                      // nullable Date
            fieldInfo.FieldName = nameof(BankAccount.MandateId);
            order.MergeData(fieldInfo,
                p => p.MandateId,
                (p, v) => p.MandateId = v,
                true);                                      // string
            fieldInfo.FieldName = nameof(BankAccount.MandateInternalId);
            order.MergeData(fieldInfo,
                p => p.MandateInternalId,
                (p, v) => p.MandateInternalId = v,
                true);                                     // string
            fieldInfo.FieldName = nameof(BankAccount.MandateType);
            // A MandateType of None from the web never replaces a stored type; because of twoWay,
            // it is instead overwritten with the stored type.
            order.MergeData(fieldInfo,
                p => p.MandateType,
                (p, v) => p.MandateType = v,
                (oldValue, newValue) => newValue != MandateType.None && oldValue != newValue,
                true);                                     // MandateType
        }

        /// <summary>
        /// Merge single value independent of type
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="order"></param>
        /// <param name="mergeInfo"></param>
        /// <param name="getValue"></param>
        /// <param name="setValue"></param>
        /// <param name="isChanged"></param>
        /// <param name="twoWay"></param>
        static void MergeData<TEntity, TValue>(this IHasStatus order, MergeFieldInfo<TEntity> mergeInfo,
            Func<TEntity, TValue> getValue, Action<TEntity, TValue> setValue, Func<TValue, TValue, bool> isChanged, bool twoWay = false)
        {
            // Every merge goes through here. isChanged compares the values; on a change, the new
            // value is written into MergeInto and the field, old value and new value are logged.
            // Otherwise, with twoWay set, the stored value is copied back into MergeFrom. When
            // nothing changed and twoWay is false, neither record is written.
            TValue oldValue = getValue(mergeInfo.MergeInto);
            TValue newValue = getValue(mergeInfo.MergeFrom);
            if (isChanged(oldValue, newValue))
            {
                setValue(mergeInfo.MergeInto, newValue);
                order.AddProtocol(mergeInfo.HeaderTemplate.Fmt(mergeInfo.MergeInto),
                    mergeInfo.BodyTemplate.Fmt(mergeInfo.FieldName, oldValue, newValue),
                    mergeInfo.RoutingKey);
            }
            else if (twoWay)
            {
                setValue(mergeInfo.MergeFrom, oldValue);
            }
        }

        /// <summary>
        /// Merge a single string value
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="order"></param>
        /// <param name="fieldInfo"></param>
        /// <param name="getValue"></param>
        /// <param name="setValue"></param>
        /// <param name="twoWay"></param>
        static void MergeData<TEntity>(this IHasStatus order, MergeFieldInfo<TEntity> fieldInfo,
            Func<TEntity, string> getValue, Action<TEntity, string> setValue, bool twoWay = false)
        {
            // Values are set through SafeTrim, including the two-way copy back. An empty or null
            // incoming string never counts as a change.
            MergeData(order, fieldInfo,
                getValue,
                (entity, value) => setValue(entity, value.SafeTrim()),
                (oldValue, newValue) => !string.IsNullOrEmpty(newValue) && !oldValue.EqualsIgnoreCase(newValue),          // change if text is not empty
                twoWay);
        }

        /// <summary>
        /// Merge nullable Date-Values
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="order"></param>
        /// <param name="fieldInfo"></param>
        /// <param name="getValue"></param>
        /// <param name="setValue"></param>
        /// <param name="twoWay"></param>
        static void MergeData<TEntity>(this IHasStatus order, MergeFieldInfo<TEntity> fieldInfo,
            Func<TEntity, DateTime?> getValue, Action<TEntity, DateTime?> setValue, bool twoWay = false)
        {
            MergeData(order, fieldInfo,
                getValue, setValue,
                (oldValue, newValue) =>
                {
                    // A missing incoming date never counts as a change. Both values are compared
                    // after RoundToLocalDate, so differences that rounding removes are ignored. If
                    // rounding leaves exactly one side null, that counts as a change.
                    if (newValue.HasValue)
                    {                                              // only update if newValue has a date
                        DateTime? dtOld = oldValue.RoundToLocalDate();
                        DateTime? dtNew = newValue.RoundToLocalDate();
                        if (dtOld.HasValue != dtNew.HasValue)
                        {
                            return true;
                        }
                        if (dtOld == null)
                        {
                            return false;
                        }
                        return dtOld.GetValueOrDefault() != dtNew.GetValueOrDefault();
                    }
                    return false;
                },
                twoWay);
        }

        /// <summary>
        /// Merge nullable bool values
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="order"></param>
        /// <param name="fieldInfo"></param>
        /// <param name="getValue"></param>
        /// <param name="setValue"></param>
        /// <param name="twoWay"></param>
        static void MergeData<TEntity>(this IHasStatus order, MergeFieldInfo<TEntity> fieldInfo,
            Func<TEntity, bool?> getValue, Action<TEntity, bool?> setValue, bool twoWay = false)
        {
            // A null incoming value never clears a stored one; any other difference counts as a
            // change.
            MergeData(order, fieldInfo, getValue, setValue,
                (oldValue, newValue) => newValue.HasValue && oldValue != newValue,
                twoWay);
        }

        /// <summary>
        /// Merge nullable Integer-Values
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="order"></param>
        /// <param name="fieldInfo"></param>
        /// <param name="getValue"></param>
        /// <param name="setValue"></param>
        /// <param name="twoWay"></param>
        static void MergeData<TEntity>(this IHasStatus order, MergeFieldInfo<TEntity> fieldInfo,
            Func<TEntity, int?> getValue, Action<TEntity, int?> setValue, bool twoWay = false)
        {
            // As with bool?, a null incoming value is ignored. For example, stored 3 and incoming
            // 5 is a change, but stored 3 and incoming null is not.
            MergeData(order, fieldInfo, getValue, setValue,
                (oldValue, newValue) => newValue.HasValue && oldValue != newValue,
                twoWay);
        }

        public static BankAccount GetBankAccount(this UserAccount c, InternalOrder order)
        {
            // Without a bank account id on the order's payment details, there is nothing to look
            // up.
            if (order == null || order.PaymentDetails == null || string.IsNullOrEmpty(order.PaymentDetails.BankAccountId))
            {
                return null;
            }
            // Among the accounts with the wanted Id, the one with the lowest SortIndex is
            // returned. The result is null if none matches or the user has no accounts.
            if (c != null && !c.BankAccounts.IsNullOrEmpty())
            {
                // find bank-account in order
                return c.BankAccounts.OrderBy(x => x.SortIndex).
                    FirstOrDefault(x => x.Id == order.PaymentDetails.BankAccountId);
            }
            return null;
        }

        /// <summary>
        /// Level is filled with seats if there is no notification
        /// </summary>
        /// <typeparam name="TOd"></typeparam>
        /// <typeparam name="TAtt"></typeparam>
        /// <param name="level"></param>
        /// <param name="od"></param>
        /// <param name="skipWaitingList">should we check the seat in the waitinglist</param>
        /// <returns></returns>
        public static bool RequiresSeat<TOd, TAtt>(this RegistrationLevel level, OrderDetailBase<TOd, TAtt> od,
            bool skipWaitingList = true)
            where TOd : OrderDetailBase<TOd, TAtt>
            where TAtt : Attendant
        {
            // A reservation confirmation never needs a seat. Otherwise, Normal and ManuallySet
            // levels need one, and WaitingList needs one only when skipWaitingList is false; every
            // other level returns false.
            return !IsReservationConfirmation(od) &&
                (level.IsIn(RegistrationLevel.Normal, RegistrationLevel.ManuallySet) ||
                !skipWaitingList && level.IsIn(RegistrationLevel.WaitingList, RegistrationLevel.WaitingList));
        }
    }
}

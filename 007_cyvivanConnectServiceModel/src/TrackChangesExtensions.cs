/*
 * Extension methods that drive a pending-to-completed change-tracking lifecycle for ITrackChanges
 * entries and for the collections on an IAccount. The pending states (insert, update, delete) turn
 * into completed ones (inserted, updated, deleted) through CompleteAction and the
 * SetDbChangeAction overloads. Those overloads can first drop completed-deleted entries and then
 * prune persons no other collection references. ConcatChangedRoutingKeys reads only the completed
 * states of three collections to build a dotted key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.ServiceModel.Extensions;

namespace cyvivan.Connect.ServiceModel
{
    public static class TrackChangesExtensions
    {
        /// <summary>
        /// Returns false for a null item; otherwise true only for the pending states, and
        /// checkDeleted decides whether a pending delete counts.
        /// </summary>
        public static bool IsChanged(this ITrackChanges item, bool checkDeleted = true)
        {
            if (item == null)
                return false;

            if (checkDeleted) // all actions that are linked to a change
                return item.DbChangeAction == DbChangeAction.insert || item.DbChangeAction == DbChangeAction.update || item.DbChangeAction == DbChangeAction.delete;
            
            // all actions that are linked to a change, except deleted
            return item.DbChangeAction == DbChangeAction.insert || item.DbChangeAction == DbChangeAction.update;
        }

        public static void CompleteAction(this ITrackChanges item)
        {
            // Maps each pending state to its completed counterpart; any other state has no case
            // and stays as it is.
            switch (item.DbChangeAction)
            {
                case DbChangeAction.delete:
                    item.SetDbChangeAction(false, x => DbChangeAction.deleted);
                    break;

                case DbChangeAction.insert:
                    item.SetDbChangeAction(false, x => DbChangeAction.inserted);
                    break;

                case DbChangeAction.update:
                    item.SetDbChangeAction(false, x => DbChangeAction.updated);
                    break;
            }
        }

        public static bool IsCompletedAction(this ITrackChanges item)
        {
            // True for the completed states only, the complement of IsPendingAction among the six
            // tracked values.
            return item.DbChangeAction == DbChangeAction.inserted 
                || item.DbChangeAction == DbChangeAction.updated 
                || item.DbChangeAction == DbChangeAction.deleted;
        }

        public static bool IsNew(this ITrackChanges item)
        {
            if (item == null)
                return false;

            // Counts both a pending insert and a completed inserted as new.
            return item.DbChangeAction == DbChangeAction.insert || item.DbChangeAction == DbChangeAction.inserted;
        }

        public static bool IsPendingAction(this ITrackChanges item)
        {
            return item.DbChangeAction == DbChangeAction.insert || item.DbChangeAction == DbChangeAction.update || item.DbChangeAction == DbChangeAction.delete;
        }

        public static bool IsDeleted(this ITrackChanges item)
        {
            // Treats a pending delete and a completed deleted alike.
            return item.DbChangeAction == DbChangeAction.delete || item.DbChangeAction == DbChangeAction.deleted;
        }

        /// <summary>
        /// An iterator, so the null check and the IsChanged filter run lazily when the result is
        /// enumerated, not when this is called; a null list yields an empty sequence.
        /// </summary>
        public static IEnumerable<T> GetChangedEntries<T>(this IEnumerable<T> list, bool checkDeleted = true) where T : ITrackChanges
        {
            if (list == null)
                yield break;

            foreach (var element in list.Where(x => x.IsChanged(checkDeleted)))
            {
                yield return element;
            }
        }

        public static void SetDbChangeAction<T>(this List<T> list, bool removeDeletedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null) where T : ITrackChanges
        {
            // Nothing happens for a list that fails the IsNullOrEmpty check, including the removal
            // step.
            if (list.IsNullOrEmpty())
                return;

            // Removal runs before the loop so completed-deleted entries are not passed to the
            // per-item update; only the deleted state is removed, a pending delete stays.
            if (removeDeletedEntries)
                RemoveDeletedEntries(list);

            foreach (var item in list)
            {
                // The same flag is passed down so nested items can apply the same removal rule.
                item.SetDbChangeAction(removeDeletedEntries, getNewChangeValue, filter);
            }
        }

        public static void RemoveDeletedEntries<T>(this List<T> list) where T : ITrackChanges
        {
            if (list.NotNullOrEmpty())
                list.RemoveAll(x => x.DbChangeAction == DbChangeAction.deleted);
        }

        /// <summary>
        /// Throws for a null account; a PersonList that fails NotNullOrEmpty is left untouched.
        /// </summary>
        public static void RemoveUnusedPersons<T>(this IAccount<T> user) where T : Person
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            if (user.PersonList.NotNullOrEmpty())
            {
                // Collects every LocalId still referenced by the account; any person whose id is
                // absent from this set is removed.
                var usedIds = new HashSet<String>();
                usedIds.Add(user.Id.LocalId); // main id

                // linked persons
                if (user.LinkedPersons.NotNullOrEmpty())
                    foreach (var item in user.LinkedPersons.Where(x => x.DbChangeAction != DbChangeAction.deleted))
                    {
                        usedIds.Add(item.PersonId.LocalId);
                    }

                // BillingRecipient
                if (user.BillingRecipients.NotNullOrEmpty())
                    foreach (var item in user.BillingRecipients)
                    {
                        usedIds.Add(item.PersonId.LocalId);
                    }

                // BankAccount
                if (user.BankAccounts.NotNullOrEmpty())
                    foreach (var item in user.BankAccounts)
                    {
                        // Bank accounts without an account holder id add nothing.
                        if (!item.AccountHolderId.IsEmpty())
                            usedIds.Add(item.AccountHolderId.LocalId);
                    }

                // Example: persons A, B and C, main id A, linked person B marked deleted, billing
                // recipient C; B is removed and A and C stay.
                user.PersonList.RemoveAll(p => !usedIds.Contains(p.Id.LocalId));
            }
        }

        public static void SetDbChangeAction<T>(this IAccount<T> user, bool removeDeletedAndUnusedEntries, Func<ITrackChanges, DbChangeAction> getNewChangeValue, Func<ITrackChanges, bool> filter = null) where T : Person
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            // The four lists honour the removal flag, so completed-deleted entries are dropped
            // before their state is changed.
            user.BillingRecipients.SetDbChangeAction(removeDeletedAndUnusedEntries, getNewChangeValue, filter);
            user.LinkedPersons.SetDbChangeAction(removeDeletedAndUnusedEntries, getNewChangeValue, filter);
            user.BankAccounts.SetDbChangeAction(removeDeletedAndUnusedEntries, getNewChangeValue, filter);
            user.PersonList.SetDbChangeAction(removeDeletedAndUnusedEntries, getNewChangeValue, filter);
            // PasswordContainer and Agreements may be null and never have entries removed.
            user.PasswordContainer?.SetDbChangeAction(false, getNewChangeValue, filter);

            user.Agreements?.SetDbChangeAction(false, getNewChangeValue, filter);

            // Pruning runs last, after the lists have lost their deleted entries, so references
            // from removed billing recipients or bank accounts no longer keep a person.
            if (removeDeletedAndUnusedEntries)
                RemoveUnusedPersons(user);
        }

        /// <summary>
        /// Only completed states count, so pending insert, update and delete entries add nothing,
        /// and LinkedPersons and Agreements are not inspected.
        /// </summary>
        public static bool ConcatChangedRoutingKeys<T>(this IAccount<T> user, out String routingKey) where T : Person
        {
            // The out value is set before the null check, so a null account yields an empty key
            // and false.
            routingKey = "";
            if (user == null)
                return false;

            // Segments are appended in a fixed order: collection first, then inserted, updated,
            // deleted.
            if (user.BillingRecipients.NotNullOrEmpty())
            {
                if (user.BillingRecipients.Any(b => b.DbChangeAction == DbChangeAction.inserted))
                    routingKey += ".BillingRecipients.inserted";

                if (user.BillingRecipients.Any(b => b.DbChangeAction == DbChangeAction.updated))
                    routingKey += ".BillingRecipients.updated";

                if (user.BillingRecipients.Any(b => b.DbChangeAction == DbChangeAction.deleted))
                    routingKey += ".BillingRecipients.deleted";
            }

            if (user.BankAccounts.NotNullOrEmpty())
            {
                if (user.BankAccounts.Any(b => b.DbChangeAction == DbChangeAction.inserted))
                    routingKey += ".BankAccounts.inserted";

                if (user.BankAccounts.Any(b => b.DbChangeAction == DbChangeAction.updated))
                    routingKey += ".BankAccounts.updated";

                if (user.BankAccounts.Any(b => b.DbChangeAction == DbChangeAction.deleted))
                    routingKey += ".BankAccounts.deleted";
            }

            if (user.PersonList.NotNullOrEmpty())
            {
                if (user.PersonList.Any(b => b.DbChangeAction == DbChangeAction.inserted))
                    routingKey += ".PersonList.inserted";

                if (user.PersonList.Any(b => b.DbChangeAction == DbChangeAction.updated))
                    routingKey += ".PersonList.updated";

                if (user.PersonList.Any(b => b.DbChangeAction == DbChangeAction.deleted))
                    routingKey += ".PersonList.deleted";
            }

            // Example: one inserted bank account and one updated person give
            // ".BankAccounts.inserted.PersonList.updated" and true; the key always starts with a
            // dot when it is not empty.
            return !routingKey.IsNullOrEmpty();
        }
    }
}

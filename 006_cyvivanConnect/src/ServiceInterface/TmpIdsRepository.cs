using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Remembers which local ids the temporary ids of new persons and bank accounts (ids the web
	/// gives before they are saved, e.g. NEW1) received on save, per user account, for the cache
	/// expiry. A later request that still carries the temporary ids then addresses the saved
	/// records instead of inserting them again.
	/// </summary>
	public class TmpIdsRepository : CachedRepositoryBase
	{
		private static string Key(UserAccount user, string tmpId) => user.Id.LocalId + "|" + tmpId;

		/// <summary>
		/// Stores the mappings of a saved user account: the repositories keep the temporary id of
		/// an inserted person or bank account in its ExternalId.
		/// </summary>
		public void SaveTmpIds(UserAccount user)
		{
			if (user == null)
				return;

			foreach (var person in user.PersonList.Safe().Where(p => p.ExternalId.IsTmpId() && !p.Id.IsEmpty() && !p.Id.IsTmpId()))
			{
				SetCachedValue(Key(user, person.ExternalId.LocalId),
					new TmpGlobalIdContainer { TmpId = person.ExternalId, LocalId = person.Id, HoldingType = typeof(Person) });
			}

			foreach (var bank in user.BankAccounts.Safe().Where(b => b.ExternalId.IsTmpId() && !b.Id.IsNullOrEmpty() && !b.Id.IsTmpId()))
			{
				SetCachedValue(Key(user, bank.ExternalId),
					new TmpIdContainer { TmpId = bank.ExternalId, LocalId = bank.Id, HoldingType = typeof(BankAccount) });
			}
		}

		/// <summary>
		/// Replaces the temporary ids of persons and bank accounts that were saved before by their
		/// local ids; such records become updates instead of inserts.
		/// </summary>
		public void ReplaceTmpIds(UserAccount user)
		{
			if (user == null)
				return;

			foreach (var person in user.PersonList.Safe().Where(p => p.Id.IsTmpId()).ToList())
			{
				var mapping = GetCachedValue<TmpGlobalIdContainer>(Key(user, person.Id.LocalId));
				if (mapping == null)
					continue;

				user.ChangePersonId(person.Id, mapping.LocalId);
				if (person.DbChangeAction == DbChangeAction.insert)
					person.DbChangeAction = DbChangeAction.update;
			}

			foreach (var bank in user.BankAccounts.Safe().Where(b => b.Id.IsTmpId()).ToList())
			{
				var mapping = GetCachedValue<TmpIdContainer>(Key(user, bank.Id));
				if (mapping == null)
					continue;

				user.ChangeBankAccountId(bank.Id, mapping.LocalId);
				if (bank.DbChangeAction == DbChangeAction.insert)
					bank.DbChangeAction = DbChangeAction.update;
			}
		}

		/// <summary>
		/// Same as <see cref="ReplaceTmpIds(UserAccount)" />, and points the persons and the bank
		/// account the order refers to at the local ids as well.
		/// </summary>
		public void ReplaceTmpIds<TOrderDetail, TAttendant>(OrderBase<TOrderDetail, TAttendant> order, UserAccount user)
			where TOrderDetail : OrderDetailBase<TOrderDetail, TAttendant>
			where TAttendant : Attendant
		{
			if (order == null || user == null)
				return;

			var tmpPersonIds = user.PersonList.Safe().Where(p => p.Id.IsTmpId()).Select(p => p.Id).ToList();
			var tmpBankIds = user.BankAccounts.Safe().Where(b => b.Id.IsTmpId()).Select(b => b.Id).ToList();

			ReplaceTmpIds(user);

			foreach (var tmpId in tmpPersonIds)
			{
				var mapping = GetCachedValue<TmpGlobalIdContainer>(Key(user, tmpId.LocalId));
				if (mapping != null)
					order.ChangePersonId(tmpId, mapping.LocalId);
			}

			foreach (var tmpId in tmpBankIds)
			{
				var mapping = GetCachedValue<TmpIdContainer>(Key(user, tmpId));
				if (mapping != null)
					order.ChangeBankAccountId(tmpId, mapping.LocalId);
			}
		}
	}
}

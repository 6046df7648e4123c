using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// Finds the existing records of persons that come in from the web (guest bookings, course
	/// requests, external logins), so that a known person is not created twice: a candidate of the
	/// person search counts as the same person from SearchOptions.FindPersonThreshold on; the web
	/// data are then merged into it as SearchOptions allow.
	/// </summary>
	public class SearchHelper
	{
		public IUserAccountRepository UserAccountRepository { get; set; }
		public IConfigurationManager ConfigurationManager { get; set; }

		private SearchOptionsConfig SearchOptions => ConfigurationManager.Settings.SearchOptions;

		/// <summary>
		/// The best candidate for the person (null when there is none), its Confidence computed
		/// against the person.
		/// </summary>
		public PersonSearchResult SearchPerson(IOrmLiteDbContext dbContext, Person person, GlobalId? mainPersonId)
		{
			if (person == null || person.LastName.IsNullOrEmptyAfterTrim())
				return null;

			var candidates = UserAccountRepository.GetPersonCandidates(dbContext, new SearchPersons
			{
				FirstName = person.FirstName,
				LastName = person.LastName,
				PostalCode = person.PostalCode
			});

			var results = candidates.Safe().Where(c => c.Person != null).ToList();
			foreach (var result in results)
			{
				result.ComputeConfidence(person, mainPersonId, SearchOptions.EmailMatchStrategy);
			}

			return results.OrderByDescending(c => c.Confidence).FirstOrDefault();
		}

		/// <summary>
		/// The existing record that counts as the same person, or null (also when the search is
		/// switched off).
		/// </summary>
		private PersonSearchResult FindExistingPerson(IOrmLiteDbContext dbContext, Person person, GlobalId? mainPersonId)
		{
			if (SearchOptions.NoSearch)
				return null;

			var result = SearchPerson(dbContext, person, mainPersonId);
			return result != null && result.Confidence >= SearchOptions.FindPersonThreshold ? result : null;
		}

		/// <summary>
		/// Returns the existing person merged with the given one (saved when changed), else the
		/// given person created; the account's references follow the person's id.
		/// </summary>
		public Person SearchOrCreatePerson(IOrmLiteDbContext dbContext, UserAccount account, IHasStatus status, Person person)
		{
			if (person == null)
				return null;

			var oldId = person.Id;
			var found = FindExistingPerson(dbContext, person, account?.Id);
			if (found == null)
			{
				var created = UserAccountRepository.CreatePerson(dbContext, person, null);
				if (account != null && !created.Id.IsEmpty())
					account.ChangePersonId(oldId, created.Id);
				return created;
			}

			var existing = found.Person;
			existing.DbChangeAction = DbChangeAction.none;
			status.Merge(existing, person, SearchOptions);

			if (account != null)
			{
				account.ChangePersonId(oldId, existing.Id);
				var idx = account.PersonList?.IndexOf(person) ?? -1;
				if (idx >= 0)
					account.PersonList[idx] = existing;
			}

			if (existing.DbChangeAction == DbChangeAction.update)
				UserAccountRepository.SetPerson(dbContext, account, existing);

			return existing;
		}

		/// <summary>
		/// Books a guest order on the records that exist: when the account holder is found, the
		/// account becomes the found person's and each person of the order is merged into its
		/// found record or added to the account; otherwise a new user account is created from the
		/// order. The order's person and bank account ids follow the saved records. With forWrite
		/// the writes run in a transaction of their own (callers that hold none).
		/// </summary>
		public UserAccount SearchOrCreateUser(IOrmLiteDbContext dbContext, InternalOrder internalOrder, bool forWrite = false)
		{
			if (!forWrite)
				return searchOrCreateUser(dbContext, internalOrder);

			using (var transaction = dbContext.BeginTransaction(DbTransactionScope.Person))
			{
				var user = searchOrCreateUser(dbContext, internalOrder);
				transaction.Commit();
				return user;
			}
		}

		private UserAccount searchOrCreateUser(IOrmLiteDbContext dbContext, InternalOrder internalOrder)
		{
			var user = internalOrder.UserAccount;
			var holder = user.GetUserAccountPerson();
			var holderMatch = FindExistingPerson(dbContext, holder, user.Id);
			if (holderMatch == null)
				return UserAccountRepository.CreateUser(dbContext, internalOrder);

			var mainPersonId = holderMatch.Person.Id;
			foreach (var person in user.PersonList.OrderBy(p => p == holder ? 0 : 1).ToList())
			{
				var found = person == holder ? holderMatch : FindExistingPerson(dbContext, person, mainPersonId);
				if (found == null)
				{
					person.SetDbChangeAction(false, x => DbChangeAction.insert);
					continue;
				}

				var oldId = person.Id;
				var existing = found.Person;
				existing.DbChangeAction = DbChangeAction.none;
				internalOrder.Merge(existing, person, SearchOptions);

				user.ChangePersonId(oldId, existing.Id);
				internalOrder.ChangePersonId(oldId, existing.Id);
				existing.ExternalId = oldId;
				user.PersonList[user.PersonList.IndexOf(person)] = existing;
			}

			foreach (var bank in user.BankAccounts.Safe().Where(b => !b.IsEmpty() && b.Id.IsTmpId()))
			{
				bank.DbChangeAction = DbChangeAction.insert;
			}

			UserAccountRepository.SetUserAccount(dbContext, user);

			// Persons and bank accounts inserted on save keep the id the order knows them by in
			// ExternalId.
			foreach (var person in user.PersonList.Where(p => !p.ExternalId.IsEmpty() && p.ExternalId != p.Id))
			{
				internalOrder.ChangePersonId(person.ExternalId, person.Id);
			}

			foreach (var bank in user.BankAccounts.Safe().Where(b => !b.ExternalId.IsNullOrEmpty() && b.ExternalId != b.Id))
			{
				internalOrder.ChangeBankAccountId(bank.ExternalId, bank.Id);
			}

			return user;
		}
	}
}

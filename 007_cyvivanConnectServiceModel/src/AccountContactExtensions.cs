using System.Linq;

namespace cyvivan.Connect.ServiceModel
{
    public static class AccountContactExtensions
    {
        public static UserAccount MergeContactValues(this UserAccount account, UserAccount existing) => MergeContactValues<UserAccount, Person>(account, existing);

        public static LecturerAccount MergeContactValues(this LecturerAccount account, LecturerAccount existing) => MergeContactValues<LecturerAccount, Lecturer>(account, existing);

        public static OrganizationAccount MergeContactValues(this OrganizationAccount account, OrganizationAccount existing) => MergeContactValues<OrganizationAccount, Person>(account, existing);

        /// <summary>
        /// A contact entry that comes without its value (only its id) takes the stored value of
        /// the entry with that id of the same person, so the account carries every value again.
        /// Returns the account it was called on.
        /// </summary>
        private static TAccount MergeContactValues<TAccount, TPerson>(TAccount account, TAccount existing)
            where TAccount : class, IAccount<TPerson>
            where TPerson : Person
        {
            if (account?.PersonList == null || existing?.PersonList == null)
                return account;

            foreach (var person in account.PersonList.Where(p => p?.ContactInformation != null))
            {
                var stored = existing.PersonList.FirstOrDefault(p => p != null && p.Id == person.Id)?.ContactInformation;
                if (stored == null)
                    continue;

                foreach (var entry in person.ContactInformation.Where(e => !string.IsNullOrEmpty(e.Id) && string.IsNullOrEmpty(e.Value)))
                    entry.Value = stored.FirstOrDefault(s => s.Id == entry.Id)?.Value;
            }

            return account;
        }
    }
}

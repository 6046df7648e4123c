/*
 * Validates a user account: its id must be set, changed bank accounts and changed persons go
 * through their own validators, and each non-empty holder id of a changed bank account must match
 * some person's id. The named rule set adds a further person check that runs only when that rule
 * set is requested.
 */
using System.Linq;
using ServiceStack;
using ServiceStack.FluentValidation;
using ServiceStack.FluentValidation.Results;
using cyvivan.Connect.ServiceInterface.Localization;
using cyvivan.Connect.ServiceModel;
using UserAccount = cyvivan.Connect.ServiceModel.UserAccount;

namespace cyvivan.Connect.ServiceInterface;

public class UserAccountValidator : AbstractValidator<UserAccount>
{
    public const string RULESET_WITH_ADRESS = "__USER_ACCOUNT_WITH_ADRESS__";

    public UserAccountValidator()
    {
        RuleFor(x => x.Id).NotEmpty();
        // Only entries whose IsChanged is true are validated; a null or empty list skips the rule.
        RuleFor(x => x.BankAccounts).SetCollectionValidator(new BankAccountValidator()).Where(x => x.IsChanged()).When(x => x.BankAccounts.NotNullOrEmpty());
        RuleFor(x => x.PersonList).SetCollectionValidator(new PersonValidator()).Where(x => x.IsChanged()).When(x => x.PersonList.NotNullOrEmpty());
        RuleSet(RULESET_WITH_ADRESS, () =>
        {
            RuleFor(x => x.PersonList).SetCollectionValidator(new UserPersonValidator()).Where(x => x.IsChanged()).When(x => x.PersonList.NotNullOrEmpty());
        });
        Custom(user =>
        {
            /////holderid in an bank account has to be a existing pers-id
            if (user.BankAccounts.NotNullOrEmpty() && user.PersonList.NotNullOrEmpty())
            {
                // Example: changed holders {3, 7} and persons {3} leave {7}, which is reported.
                var ids = user.BankAccounts.GetChangedEntries().Select(x => x.AccountHolderId).Where(s => !s.IsEmpty()).ToList().Except(user.PersonList.Select(x => x.Id));
                if (ids.Count() > 0)
                {
                    var msg = StringHelper.ConcatStrings(ids.Select(x => x.ToString()));
                    return new ValidationFailure(nameof(UserAccount.PersonList), Booking.AccountHolderNotInPersonListHeader.Fmt(msg), Booking.AccountHolderNotInPersonListHeader);
                }
            }
            return null;
        });
    }
}

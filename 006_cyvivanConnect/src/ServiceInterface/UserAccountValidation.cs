/*
 * FluentValidation rules: a bank account needs a non-empty AccountHolderId, and a GetUserAccount
 * request needs a non-null Session and a UserAccountId for which IsEmpty is false.
 */
#region Using Directives

using System.Web;
using cyvivan.Connect.ServiceInterface;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.FluentValidation;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

#endregion Using Directives


namespace cyvivan.Connect.ServiceInterface
{
    public class BankAccountValidator : AbstractValidator<BankAccount>
    {
        public BankAccountValidator()
        {
            RuleFor(x => x.AccountHolderId).NotEmpty();
        }
    }

    public class GetUserAccountValidator : AbstractValidator<GetUserAccount>
    {
        public GetUserAccountValidator()
        {
            RuleFor(x => x.Session).NotNull();
            RuleFor(x => x.UserAccountId).Must(x => !x.IsEmpty()).WithMessage("UserAccount id must be greater than 0.");
        }
    }
}

/*
 * Rejects a request whose user account is missing, fails the account rules, or has an empty id.
 */
using ServiceStack.FluentValidation;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

public class SetUserAccountValidator : AbstractValidator<SetUserAccount>
{
    public SetUserAccountValidator()
    {
        RuleFor(x => x.UserAccount).NotNull();
        RuleFor(x => x.UserAccount).SetValidator(new UserAccountValidator()).When(x => x.UserAccount != null);
        // A null account fails here as well, so a missing account gives two errors.
        RuleFor(x => x.UserAccount).Must(x => x is not null && !x.Id.IsEmpty()).WithMessage("UserAccount id must be greater than 0.");
    }
}

using ServiceStack.FluentValidation;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

/// <summary>A person of a user account that must carry a postal address (rule set UserAccountValidator.RULESET_WITH_ADRESS).</summary>
public class UserPersonValidator : PersonValidator
{
    public UserPersonValidator()
    {
        RuleFor(x => x.Street).NotEmpty();
        RuleFor(x => x.PostalCode).NotEmpty();
        RuleFor(x => x.City).NotEmpty();
    }
}

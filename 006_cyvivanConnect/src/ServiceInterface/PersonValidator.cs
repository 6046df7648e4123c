/*
 * Checks that a person's names are between 1 and 50 characters long.
 */
using System;
using ServiceStack.FluentValidation;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

public class PersonValidator : AbstractValidator<Person>
{
    internal const int MAX_STRING_LENGTH = 50;

    public PersonValidator()
    {
        // First name is skipped when gender equals "F" in any letter case, so it may then be
        // empty.
        RuleFor(x => x.FirstName).Length(1, MAX_STRING_LENGTH).When(x => !"F".Equals(x.Gender, StringComparison.InvariantCultureIgnoreCase));
        RuleFor(x => x.LastName).Length(1, MAX_STRING_LENGTH);
    }
}

// Stand-in for ServiceStack.Validation: the rule-set selector, the exception that a failed
// validation becomes (answered with 400), and the validation of request DTOs before their service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Funq;
using ServiceStack.FluentValidation;
using ServiceStack.FluentValidation.Internal;
using ServiceStack.FluentValidation.Results;
using ServiceStack.Model;
using ServiceStack.Validation;
using ServiceStack.Web;

namespace ServiceStack.Validation
{
    /// <summary>Runs the named rule sets; "default" names the rules outside any rule set, "*" all.</summary>
    public class MultiRuleSetValidatorSelector : IValidatorSelector
    {
        private readonly string[] _ruleSets;

        public MultiRuleSetValidatorSelector(params string[] rulesetsToExecute)
        {
            _ruleSets = rulesetsToExecute;
        }

        public bool CanExecute(string ruleSet) => _ruleSets.Contains("*") || _ruleSets.Contains(ruleSet ?? "default");
    }

    public class ValidationError : ArgumentException, IResponseStatusConvertible
    {
        public ValidationError(IEnumerable<ValidationFailure> failures)
            : this(failures.ToList()) { }

        private ValidationError(List<ValidationFailure> failures)
            : base(failures.FirstOrDefault()?.ErrorMessage)
        {
            Violations = failures;
            ErrorCode = failures.FirstOrDefault()?.ErrorCode;
        }

        public string ErrorCode { get; }
        public IList<ValidationFailure> Violations { get; }

        public ResponseStatus ToResponseStatus() => new ResponseStatus(ErrorCode, Message)
        {
            Errors = Violations.Select(v => new ResponseError { ErrorCode = v.ErrorCode, FieldName = v.PropertyName, Message = v.ErrorMessage }).ToList()
        };
    }

    /// <summary>Validates each request DTO with the IValidator&lt;Dto&gt; registered in the container.</summary>
    public class ValidationFeature : IPlugin
    {
        public void Register(IAppHost appHost) => appHost.GlobalRequestFilters.Add(ValidateRequest);

        private static void ValidateRequest(IRequest req, IResponse res, object requestDto)
        {
            var validatorType = typeof(IValidator<>).MakeGenericType(requestDto.GetType());
            if (!(HostContext.Container.TryResolve(validatorType) is IValidator validator))
                return;
            // Passes no rule-set selector, so only the rules outside any rule set run;
            // ServiceStack instead runs the rule set named by the request's HTTP verb.
            var result = validator.Validate(new ValidationContext(requestDto, null, null));
            if (!result.IsValid)
                throw result.ToException();
        }
    }

    public static class ValidationExtensions
    {
        /// <summary>Registers every AbstractValidator&lt;T&gt; of the assemblies as IValidator&lt;T&gt;.</summary>
        public static void RegisterValidators(this Container container, params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && !t.ContainsGenericParameters))
            {
                for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                {
                    if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(AbstractValidator<>))
                    {
                        // In this stub each validator is a singleton, built once on its first
                        // resolve; ServiceStack registers validators with ReuseScope.None by
                        // default, which gives a new instance on every resolve.
                        container.RegisterAutoWiredAs(type, typeof(IValidator<>).MakeGenericType(baseType.GetGenericArguments()));
                        break;
                    }
                }
            }
        }
    }
}

namespace ServiceStack
{
    public static class ValidationResultExtensions
    {
        /// <summary>The failures as a ValidationError to throw; null for a valid result.</summary>
        public static ValidationError ToException(this ValidationResult result)
            => result.IsValid ? null : new ValidationError(result.Errors);
    }
}

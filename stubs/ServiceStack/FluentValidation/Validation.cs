// Stand-in for the FluentValidation 5 subset that ServiceStack embedded (ServiceStack.FluentValidation):
// property rules, rule sets, child and collection validators. The FluentValidation package's API
// (9.x and later) lacks Custom, WithLocalizedMessage(Expression), SetCollectionValidator and this
// ValidationContext, so this doesn't hand on to it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using ServiceStack.FluentValidation.Internal;
using ServiceStack.FluentValidation.Results;

namespace ServiceStack.FluentValidation.Results
{
    public class ValidationFailure
    {
        public ValidationFailure(string propertyName, string error, string errorCode = null)
        {
            PropertyName = propertyName;
            ErrorMessage = error;
            ErrorCode = errorCode;
        }

        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorCode { get; set; }
        public object AttemptedValue { get; set; }

        public override string ToString() => ErrorMessage;
    }

    public class ValidationResult
    {
        public ValidationResult() : this(Enumerable.Empty<ValidationFailure>()) { }

        public ValidationResult(IEnumerable<ValidationFailure> failures)
        {
            Errors = failures.Where(f => f != null).ToList();
        }

        public IList<ValidationFailure> Errors { get; }
        public bool IsValid => Errors.Count == 0;
    }
}

namespace ServiceStack.FluentValidation.Internal
{
    /// <summary>The path of the object being validated inside the outer one, e.g. PersonList[0].</summary>
    public class PropertyChain
    {
        private readonly string _prefix;

        public PropertyChain(string prefix = null)
        {
            _prefix = prefix;
        }

        public string BuildPropertyName(string propertyName)
            => string.IsNullOrEmpty(_prefix) ? propertyName : _prefix + "." + propertyName;
    }

    public interface IValidatorSelector
    {
        /// <summary>ruleSet is null for the rules outside any RuleSet.</summary>
        bool CanExecute(string ruleSet);
    }
}

namespace ServiceStack.FluentValidation
{
    public class ValidationContext
    {
        public ValidationContext(object instanceToValidate, PropertyChain propertyChain, IValidatorSelector selector)
        {
            InstanceToValidate = instanceToValidate;
            PropertyChain = propertyChain ?? new PropertyChain();
            Selector = selector;
        }

        public object InstanceToValidate { get; }
        public PropertyChain PropertyChain { get; }
        /// <summary>Which rule sets run; null: only the rules outside any RuleSet.</summary>
        public IValidatorSelector Selector { get; }
    }

    public class ValidationContext<T> : ValidationContext
    {
        /// <summary>
        /// A null selector makes Validate run only the rules outside any RuleSet.
        /// FluentValidation's constructor fills in a DefaultValidatorSelector that has the same
        /// effect, so Selector is never null there.
        /// </summary>
        public ValidationContext(T instanceToValidate) : this(instanceToValidate, null, null) { }

        public ValidationContext(T instanceToValidate, PropertyChain propertyChain, IValidatorSelector selector)
            : base(instanceToValidate, propertyChain, selector) { }

        public new T InstanceToValidate => (T)base.InstanceToValidate;
    }

    public interface IValidator
    {
        ValidationResult Validate(ValidationContext context);
    }

    public interface IValidator<T> : IValidator
    {
        ValidationResult Validate(T instance);
    }

    public interface IRuleBuilder<T, TProperty> { }

    public interface IRuleBuilderInitial<T, TProperty> : IRuleBuilder<T, TProperty> { }

    public interface IRuleBuilderOptions<T, TProperty> : IRuleBuilder<T, TProperty> { }

    internal interface IValidationRule<T>
    {
        string RuleSet { get; }
        IEnumerable<ValidationFailure> Validate(T instance, PropertyChain chain);
    }

    public abstract class AbstractValidator<T> : IValidator<T>
    {
        private readonly List<IValidationRule<T>> _rules = new List<IValidationRule<T>>();
        private string _ruleSet;

        public IRuleBuilderInitial<T, TProperty> RuleFor<TProperty>(Expression<Func<T, TProperty>> expression)
        {
            var rule = new PropertyRule<T, TProperty>(expression, _ruleSet);
            _rules.Add(rule);
            return new RuleBuilder<T, TProperty>(rule);
        }

        /// <summary>The rules defined in action run only when a selector names the rule set.</summary>
        public void RuleSet(string ruleSetName, Action action)
        {
            var outer = _ruleSet;
            _ruleSet = ruleSetName;
            try { action(); }
            finally { _ruleSet = outer; }
        }

        /// <summary>A rule over the whole object; it returns null when the object is valid.</summary>
        public void Custom(Func<T, ValidationFailure> customValidator) => _rules.Add(new CustomRule(customValidator, _ruleSet));

        public ValidationResult Validate(T instance) => Validate(new ValidationContext<T>(instance));

        public ValidationResult Validate(ValidationContext context)
        {
            var instance = (T)context.InstanceToValidate;
            return new ValidationResult(_rules
                .Where(r => context.Selector?.CanExecute(r.RuleSet) ?? r.RuleSet == null)
                .SelectMany(r => r.Validate(instance, context.PropertyChain))
                .ToList());
        }

        private class CustomRule : IValidationRule<T>
        {
            private readonly Func<T, ValidationFailure> _validator;

            public CustomRule(Func<T, ValidationFailure> validator, string ruleSet)
            {
                _validator = validator;
                RuleSet = ruleSet;
            }

            public string RuleSet { get; }

            public IEnumerable<ValidationFailure> Validate(T instance, PropertyChain chain)
            {
                var failure = _validator(instance);
                if (failure == null)
                    yield break;
                failure.PropertyName = chain.BuildPropertyName(failure.PropertyName);
                yield return failure;
            }
        }
    }

    /// <summary>One check of a property rule: a predicate with its message, or a child validator.</summary>
    internal class RuleComponent<T, TProperty>
    {
        public Func<TProperty, bool> IsValid;
        public Func<T, TProperty, string, IEnumerable<ValidationFailure>> Child;
        public string ErrorCode;
        public Func<string> Message;
        public readonly Dictionary<string, object> Args = new Dictionary<string, object>();
        public readonly List<Func<T, bool>> Conditions = new List<Func<T, bool>>();
    }

    internal class PropertyRule<T, TProperty> : IValidationRule<T>
    {
        private readonly Func<T, TProperty> _getter;

        public PropertyRule(Expression<Func<T, TProperty>> expression, string ruleSet)
        {
            _getter = expression.Compile();
            RuleSet = ruleSet;
            var names = new List<string>();
            for (var member = expression.Body as MemberExpression; member != null; member = member.Expression as MemberExpression)
                names.Insert(0, member.Member.Name);
            PropertyName = string.Join(".", names);
        }

        public string RuleSet { get; }
        public string PropertyName { get; }
        public List<RuleComponent<T, TProperty>> Components { get; } = new List<RuleComponent<T, TProperty>>();

        public IEnumerable<ValidationFailure> Validate(T instance, PropertyChain chain)
        {
            var path = chain.BuildPropertyName(PropertyName);
            foreach (var component in Components.Where(c => c.Conditions.All(condition => condition(instance))))
            {
                var value = _getter(instance);
                if (component.Child != null)
                {
                    foreach (var failure in component.Child(instance, value, path))
                        yield return failure;
                }
                else if (!component.IsValid(value))
                {
                    yield return new ValidationFailure(path, FormatMessage(component, path, value), component.ErrorCode) { AttemptedValue = value };
                }
            }
        }

        private static string FormatMessage(RuleComponent<T, TProperty> component, string path, TProperty value)
        {
            var args = new Dictionary<string, object>(component.Args)
            {
                ["PropertyName"] = Regex.Replace(path.Split('.').Last(), "(?<=[a-z])([A-Z])", " $1"),
                ["PropertyValue"] = value,
                ["TotalLength"] = (value as string)?.Length ?? 0
            };
            return Regex.Replace(component.Message(), @"\{(\w+)\}", m => args.TryGetValue(m.Groups[1].Value, out var arg) ? Convert.ToString(arg) : m.Value);
        }
    }

    internal interface IRuleOptions<T>
    {
        void AddCondition(Func<T, bool> predicate);
        void SetMessage(Func<string> message);
    }

    internal class RuleBuilder<T, TProperty> : IRuleBuilderInitial<T, TProperty>, IRuleBuilderOptions<T, TProperty>, IRuleOptions<T>
    {
        public RuleBuilder(PropertyRule<T, TProperty> rule)
        {
            Rule = rule;
        }

        public PropertyRule<T, TProperty> Rule { get; }

        public RuleBuilder<T, TProperty> Add(RuleComponent<T, TProperty> component)
        {
            Rule.Components.Add(component);
            return this;
        }

        public RuleBuilder<T, TProperty> Add(string errorCode, string message, Func<TProperty, bool> isValid, object args = null)
        {
            var component = new RuleComponent<T, TProperty> { IsValid = isValid, ErrorCode = errorCode, Message = () => message };
            foreach (var prop in args?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
                component.Args[prop.Name] = prop.GetValue(args);
            return Add(component);
        }

        /// <summary>The condition applies to every check defined so far in the rule.</summary>
        public void AddCondition(Func<T, bool> predicate) => Rule.Components.ForEach(c => c.Conditions.Add(predicate));

        public void SetMessage(Func<string> message)
        {
            if (Rule.Components.Count > 0)
                Rule.Components.Last().Message = message;
        }
    }

    public static class DefaultValidatorExtensions
    {
        private static RuleBuilder<T, TProperty> Builder<T, TProperty>(IRuleBuilder<T, TProperty> ruleBuilder) => (RuleBuilder<T, TProperty>)ruleBuilder;

        public static IRuleBuilderOptions<T, TProperty> NotNull<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder)
            => Builder(ruleBuilder).Add("NotNull", "'{PropertyName}' must not be empty.", v => v != null);

        /// <summary>Not null, not blank, not an empty collection, not the type's default value.</summary>
        public static IRuleBuilderOptions<T, TProperty> NotEmpty<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder)
            => Builder(ruleBuilder).Add("NotEmpty", "'{PropertyName}' should not be empty.", v =>
                v != null
                && !(v is string s && string.IsNullOrWhiteSpace(s))
                && !(v is IEnumerable e && !(v is string) && !e.Cast<object>().Any())
                && !Equals(v, default(TProperty)));

        /// <summary>A null string passes (NotNull checks that).</summary>
        public static IRuleBuilderOptions<T, string> Length<T>(this IRuleBuilder<T, string> ruleBuilder, int min, int max)
            => Builder(ruleBuilder).Add("Length", "'{PropertyName}' must be between {MinLength} and {MaxLength} characters. You entered {TotalLength} characters.",
                v => v == null || (v.Length >= min && v.Length <= max), new { MinLength = min, MaxLength = max });

        /// <summary>A null value passes.</summary>
        public static IRuleBuilderOptions<T, TProperty> InclusiveBetween<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder, TProperty from, TProperty to)
            where TProperty : IComparable
            => Builder(ruleBuilder).Add("InclusiveBetween", "'{PropertyName}' must be between {From} and {To}. You entered {PropertyValue}.",
                v => v == null || (v.CompareTo(from) >= 0 && v.CompareTo(to) <= 0), new { From = from, To = to });

        public static IRuleBuilderOptions<T, TProperty> Must<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder, Func<TProperty, bool> predicate)
            => Builder(ruleBuilder).Add("Predicate", "The specified condition was not met for '{PropertyName}'.", predicate);

        /// <summary>
        /// Validates a non-null value with the given validator (its rules outside any rule set);
        /// its failures are named below the property.
        /// </summary>
        public static IRuleBuilderOptions<T, TProperty> SetValidator<T, TProperty>(this IRuleBuilder<T, TProperty> ruleBuilder, IValidator<TProperty> validator)
            => Builder(ruleBuilder).Add(new RuleComponent<T, TProperty>
            {
                Child = (instance, value, path) => value == null
                    ? Enumerable.Empty<ValidationFailure>()
                    : validator.Validate(new ValidationContext<TProperty>(value, new PropertyChain(path), null)).Errors
            });
    }

    public static class DefaultValidatorOptions
    {
        /// <summary>The checks defined so far in the rule run only when the predicate holds.</summary>
        public static IRuleBuilderOptions<T, TProperty> When<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Func<T, bool> predicate)
        {
            ((IRuleOptions<T>)rule).AddCondition(predicate);
            return rule;
        }

        public static IRuleBuilderOptions<T, TProperty> WithMessage<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, string errorMessage)
        {
            ((IRuleOptions<T>)rule).SetMessage(() => errorMessage);
            return rule;
        }

        /// <summary>The message is read (e.g. from a resource) each time the check fails.</summary>
        public static IRuleBuilderOptions<T, TProperty> WithLocalizedMessage<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Expression<Func<string>> resourceSelector)
        {
            ((IRuleOptions<T>)rule).SetMessage(resourceSelector.Compile());
            return rule;
        }
    }

    public static class CollectionValidatorExtensions
    {
        public interface ICollectionValidatorRuleBuilder<T, TCollectionElement> : IRuleBuilderOptions<T, IEnumerable<TCollectionElement>>
        {
            /// <summary>Only the elements that match are validated.</summary>
            ICollectionValidatorRuleBuilder<T, TCollectionElement> Where(Func<TCollectionElement, bool> predicate);
        }

        /// <summary>Validates each element of the collection, named Property[index].</summary>
        public static ICollectionValidatorRuleBuilder<T, TCollectionElement> SetCollectionValidator<T, TProperty, TCollectionElement>(
            this IRuleBuilder<T, TProperty> ruleBuilder, IValidator<TCollectionElement> validator)
            where TProperty : IEnumerable<TCollectionElement>
        {
            var builder = (RuleBuilder<T, TProperty>)ruleBuilder;
            var collectionBuilder = new CollectionRuleBuilder<T, TCollectionElement>(builder);
            // Each element is validated in a new context with a null selector, so only its rules
            // outside any RuleSet run; SetValidator does the same. FluentValidation clones the
            // parent context for child validators and keeps its selector, so a rule set chosen for
            // the parent also reaches the children.
            builder.Add(new RuleComponent<T, TProperty>
            {
                Child = (instance, value, path) => value == null
                    ? Enumerable.Empty<ValidationFailure>()
                    : value.Select((element, index) => new { element, index })
                        .Where(x => x.element != null && (collectionBuilder.Filter == null || collectionBuilder.Filter(x.element)))
                        .SelectMany(x => validator.Validate(new ValidationContext<TCollectionElement>(x.element, new PropertyChain($"{path}[{x.index}]"), null)).Errors)
                        .ToList()
            });
            return collectionBuilder;
        }

        private class CollectionRuleBuilder<T, TCollectionElement> : ICollectionValidatorRuleBuilder<T, TCollectionElement>, IRuleOptions<T>
        {
            private readonly IRuleOptions<T> _rule;

            public CollectionRuleBuilder(IRuleOptions<T> rule)
            {
                _rule = rule;
            }

            public Func<TCollectionElement, bool> Filter { get; private set; }

            public ICollectionValidatorRuleBuilder<T, TCollectionElement> Where(Func<TCollectionElement, bool> predicate)
            {
                Filter = predicate;
                return this;
            }

            public void AddCondition(Func<T, bool> predicate) => _rule.AddCondition(predicate);
            public void SetMessage(Func<string> message) => _rule.SetMessage(message);
        }
    }
}

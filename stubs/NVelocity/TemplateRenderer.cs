// Stand-in for NVelocity's renderer: writes a parsed template with the values of a context.
// Members are found without regard to case, as NVelocity does: $a.b reads a dictionary key, a
// property, a field or a string indexer of $a; $a.m(x) calls a public method.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using NVelocity.Context;

namespace NVelocity.Runtime
{
    internal sealed class TemplateRenderer
    {
        private readonly IContext _context;

        public TemplateRenderer(IContext context)
        {
            _context = context ?? new VelocityContext();
        }

        public void Render(List<Node> nodes, TextWriter writer)
        {
            foreach (var node in nodes)
            {
                switch (node)
                {
                    case TextNode text:
                        writer.Write(text.Text);
                        break;
                    case ReferenceNode reference:
                        var value = Resolve(reference.Reference);
                        // An unknown reference is written as it stands, $!name writes nothing.
                        writer.Write(value != null ? value.ToString() : reference.Reference.Quiet ? "" : reference.Reference.Source);
                        break;
                    case IfNode ifNode:
                        var branch = ifNode.Branches.FirstOrDefault(b => IsTrue(Evaluate(b.Key)));
                        var body = branch.Value ?? ifNode.Else;
                        if (body != null) Render(body, writer);
                        break;
                    case ForeachNode loop:
                        RenderForeach(loop, writer);
                        break;
                    case SetNode set:
                        // As in Velocity, a null value leaves the variable as it was.
                        var newValue = Evaluate(set.Value);
                        if (newValue != null) _context.Put(set.Variable, newValue);
                        break;
                }
            }
        }

        /// <summary>
        /// The loop variable and $velocityCount (from 1) and $velocityHasNext are set for each item
        /// and restored afterwards. A dictionary gives its key/value pairs; null or a single value
        /// that is no list gives no pass.
        /// </summary>
        private void RenderForeach(ForeachNode loop, TextWriter writer)
        {
            var items = Evaluate(loop.Items);
            if (!(items is IEnumerable enumerable) || items is string) return;
            var saved = new[] { loop.Variable, "velocityCount", "velocityHasNext" }
                .ToDictionary(k => k, k => _context.ContainsKey(k) ? Tuple.Create(_context.Get(k)) : null);
            try
            {
                var enumerator = enumerable.GetEnumerator();
                var hasNext = enumerator.MoveNext();
                var count = 0;
                while (hasNext)
                {
                    var item = enumerator.Current;
                    hasNext = enumerator.MoveNext();
                    _context.Put(loop.Variable, item);
                    _context.Put("velocityCount", ++count);
                    _context.Put("velocityHasNext", hasNext);
                    Render(loop.Body, writer);
                }
            }
            finally
            {
                foreach (var entry in saved)
                {
                    if (entry.Value != null) _context.Put(entry.Key, entry.Value.Item1);
                    else _context.Remove(entry.Key);
                }
            }
        }

        private object Resolve(Reference reference)
        {
            var value = _context.Get(reference.Root);
            foreach (var member in reference.Members)
            {
                if (value == null) return null;
                if (member.Index != null) value = GetIndexed(value, Evaluate(member.Index));
                else if (member.Arguments != null) value = Invoke(value, member.Name, member.Arguments.Select(Evaluate).ToArray());
                else value = GetProperty(value, member.Name);
            }
            return value;
        }

        #region Members

        private const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;

        private static object GetProperty(object target, string name)
        {
            if (TryGetKey(target, name, out var found)) return found;
            var type = target.GetType();
            var property = PreferExact(type.GetProperties(Instance).Where(p => p.GetIndexParameters().Length == 0), p => p.Name, name);
            if (property != null) return property.GetValue(target, null);
            var field = PreferExact(type.GetFields(Instance), f => f.Name, name);
            if (field != null) return field.GetValue(target);
            var indexer = type.GetProperty("Item", new[] { typeof(string) });
            if (indexer != null)
            {
                try
                {
                    return indexer.GetValue(target, new object[] { name });
                }
                catch (TargetInvocationException)
                {
                    // An indexer that knows no such name (e.g. a DataRow) counts as no value.
                    return null;
                }
            }
            return null;
        }

        private static bool TryGetKey(object target, string name, out object value)
        {
            value = null;
            if (target is IDictionary dictionary)
            {
                if (dictionary.Contains(name))
                {
                    value = dictionary[name];
                    return true;
                }
                var key = dictionary.Keys.OfType<string>().FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                if (key == null) return false;
                value = dictionary[key];
                return true;
            }
            if (target is IDictionary<string, object> generic)
            {
                if (generic.TryGetValue(name, out value)) return true;
                var key = generic.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
                if (key == null) return false;
                value = generic[key];
                return true;
            }
            return false;
        }

        private static T PreferExact<T>(IEnumerable<T> candidates, Func<T, string> nameOf, string name) where T : class
        {
            var matching = candidates.Where(c => string.Equals(nameOf(c), name, StringComparison.OrdinalIgnoreCase)).ToList();
            return matching.FirstOrDefault(c => nameOf(c) == name) ?? matching.FirstOrDefault();
        }

        private static object GetIndexed(object target, object index)
        {
            if (index == null) return null;
            if (target is IList list && IsNumber(index))
            {
                var i = Convert.ToInt32(index, CultureInfo.InvariantCulture);
                return i >= 0 && i < list.Count ? list[i] : null;
            }
            if (index is string name) return GetProperty(target, name);
            if (target is IDictionary dictionary) return dictionary.Contains(index) ? dictionary[index] : null;
            return null;
        }

        /// <summary>
        /// Calls the public method of that name whose parameters take the arguments; parameter
        /// arrays and optional parameters are filled in. An exception of the method is passed on.
        /// </summary>
        private static object Invoke(object target, string name, object[] args)
        {
            var candidates = target.GetType().GetMethods(Instance)
                .Where(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && !m.IsGenericMethodDefinition)
                .OrderBy(m => m.Name == name ? 0 : 1)
                .ToList();
            MethodInfo best = null;
            object[] bestArgs = null;
            var bestScore = int.MaxValue;
            foreach (var method in candidates)
            {
                if (TryBind(method.GetParameters(), args, out var bound, out var score) && score < bestScore)
                {
                    best = method;
                    bestArgs = bound;
                    bestScore = score;
                }
            }
            // When no public method of that name takes the arguments, this stub throws a
            // MissingMethodException out of the render. NVelocity instead leaves such a reference
            // unresolved and writes its source text as it stands.
            if (best == null)
                throw new MissingMethodException(target.GetType().FullName, name + "(" + args.Length + " arguments)");
            try
            {
                return best.Invoke(target, bestArgs);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                // The method's own exception is rethrown unwrapped here, with its original stack
                // trace. NVelocity instead wraps an exception thrown by a template method call in
                // a MethodInvocationException.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Score: 0 for a perfect fit, higher for each conversion, packed array or default.</summary>
        private static bool TryBind(ParameterInfo[] parameters, object[] args, out object[] bound, out int score)
        {
            bound = new object[parameters.Length];
            score = 0;
            var isParams = parameters.Length > 0 && parameters[parameters.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
            var fixedCount = isParams ? parameters.Length - 1 : parameters.Length;
            if (args.Length > fixedCount && !isParams) return false;
            for (var i = 0; i < fixedCount; i++)
            {
                if (i < args.Length)
                {
                    if (!TryConvert(args[i], parameters[i].ParameterType, out bound[i], ref score)) return false;
                }
                else if (parameters[i].IsOptional)
                {
                    bound[i] = parameters[i].DefaultValue;
                    score += 1;
                }
                else
                {
                    return false;
                }
            }
            if (!isParams) return true;
            var arrayType = parameters[fixedCount].ParameterType;
            if (args.Length == parameters.Length && (args[fixedCount] == null || arrayType.IsInstanceOfType(args[fixedCount])))
            {
                bound[fixedCount] = args[fixedCount];
                return true;
            }
            var elementType = arrayType.GetElementType();
            var rest = Array.CreateInstance(elementType, Math.Max(0, args.Length - fixedCount));
            for (var i = fixedCount; i < args.Length; i++)
            {
                if (!TryConvert(args[i], elementType, out var item, ref score)) return false;
                rest.SetValue(item, i - fixedCount);
            }
            bound[fixedCount] = rest;
            score += 2;
            return true;
        }

        private static bool TryConvert(object value, Type type, out object converted, ref int score)
        {
            converted = value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null) return !type.IsValueType || target != type;
            if (type.IsInstanceOfType(value)) return true;
            score += 1;
            try
            {
                if (target.IsEnum)
                {
                    converted = value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                    return true;
                }
                if (target == typeof(string))
                {
                    converted = value.ToString();
                    score += 2;
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    converted = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
            }
            return false;
        }

        #endregion

        #region Expressions

        private object Evaluate(Expr expr)
        {
            switch (expr)
            {
                case LiteralExpr literal:
                    return literal.Value;
                case ReferenceExpr reference:
                    return Resolve(reference.Reference);
                case InterpolatedExpr interpolated:
                    using (var writer = new StringWriter(CultureInfo.CurrentCulture))
                    {
                        Render(interpolated.Nodes, writer);
                        return writer.ToString();
                    }
                case ListExpr list:
                    return list.Items.Select(Evaluate).ToList();
                case RangeExpr range:
                    var from = Convert.ToInt32(Evaluate(range.From), CultureInfo.InvariantCulture);
                    var to = Convert.ToInt32(Evaluate(range.To), CultureInfo.InvariantCulture);
                    var step = from <= to ? 1 : -1;
                    return Enumerable.Range(0, Math.Abs(to - from) + 1).Select(i => (object)(from + i * step)).ToList();
                case UnaryExpr unary:
                    var operand = Evaluate(unary.Operand);
                    if (unary.Op == "!") return !IsTrue(operand);
                    return Arithmetic("-", 0, operand);
                case BinaryExpr binary:
                    return EvaluateBinary(binary);
                default:
                    throw new NotSupportedException(expr.GetType().Name);
            }
        }

        private object EvaluateBinary(BinaryExpr binary)
        {
            if (binary.Op == "&&") return IsTrue(Evaluate(binary.Left)) && IsTrue(Evaluate(binary.Right));
            if (binary.Op == "||") return IsTrue(Evaluate(binary.Left)) || IsTrue(Evaluate(binary.Right));
            var left = Evaluate(binary.Left);
            var right = Evaluate(binary.Right);
            switch (binary.Op)
            {
                case "==": return AreEqual(left, right);
                case "!=": return !AreEqual(left, right);
                case "<": return Compare(left, right, c => c < 0);
                case ">": return Compare(left, right, c => c > 0);
                case "<=": return Compare(left, right, c => c <= 0);
                case ">=": return Compare(left, right, c => c >= 0);
                default: return Arithmetic(binary.Op, left, right);
            }
        }

        /// <summary>Null is false, a bool is itself, any other value is true.</summary>
        private static bool IsTrue(object value)
        {
            return value is bool b ? b : value != null;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is decimal || value is float
                || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;
        }

        private static bool IsIntegral(object value)
        {
            return IsNumber(value) && !(value is double || value is decimal || value is float);
        }

        /// <summary>
        /// Numbers compare by value, values of one type by Equals; otherwise the texts are compared,
        /// ignoring case where one side is a bool (True/true).
        /// </summary>
        private static bool AreEqual(object left, object right)
        {
            if (left == null || right == null) return left == null && right == null;
            if (IsNumber(left) && IsNumber(right)) return CompareNumbers(left, right) == 0;
            if (left.GetType() == right.GetType()) return left.Equals(right);
            var comparison = left is bool || right is bool ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return string.Equals(left.ToString(), right.ToString(), comparison);
        }

        /// <summary>Numbers (also numbers in text) by value, else values of one comparable type; null compares false.</summary>
        private static bool Compare(object left, object right, Func<int, bool> test)
        {
            if (left == null || right == null) return false;
            if (TryNumber(left, out var l) && TryNumber(right, out var r)) return test(l.CompareTo(r));
            if (left.GetType() == right.GetType() && left is IComparable comparable) return test(comparable.CompareTo(right));
            return test(string.CompareOrdinal(left.ToString(), right.ToString()));
        }

        private static int CompareNumbers(object left, object right)
        {
            TryNumber(left, out var l);
            TryNumber(right, out var r);
            return l.CompareTo(r);
        }

        private static bool TryNumber(object value, out double number)
        {
            if (IsNumber(value))
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            return double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Whole numbers give a whole result (int where it fits, as in Velocity), others a double or
        /// decimal. + with a non-number joins the texts. Division by zero gives null.
        /// </summary>
        private static object Arithmetic(string op, object left, object right)
        {
            if (op == "+" && !(IsNumber(left) && IsNumber(right))) return string.Concat(left, right);
            if (!IsNumber(left) || !IsNumber(right)) return null;
            if (IsIntegral(left) && IsIntegral(right))
            {
                var l = Convert.ToInt64(left, CultureInfo.InvariantCulture);
                var r = Convert.ToInt64(right, CultureInfo.InvariantCulture);
                if ((op == "/" || op == "%") && r == 0) return null;
                long result;
                switch (op)
                {
                    case "+": result = l + r; break;
                    case "-": result = l - r; break;
                    case "*": result = l * r; break;
                    case "/": result = l / r; break;
                    default: result = l % r; break;
                }
                if (result >= int.MinValue && result <= int.MaxValue) return (int)result;
                return result;
            }
            if (left is decimal || right is decimal)
            {
                var l = Convert.ToDecimal(left, CultureInfo.InvariantCulture);
                var r = Convert.ToDecimal(right, CultureInfo.InvariantCulture);
                if ((op == "/" || op == "%") && r == 0) return null;
                switch (op)
                {
                    case "+": return l + r;
                    case "-": return l - r;
                    case "*": return l * r;
                    case "/": return l / r;
                    default: return l % r;
                }
            }
            var a = Convert.ToDouble(left, CultureInfo.InvariantCulture);
            var b = Convert.ToDouble(right, CultureInfo.InvariantCulture);
            if ((op == "/" || op == "%") && b == 0) return null;
            switch (op)
            {
                case "+": return a + b;
                case "-": return a - b;
                case "*": return a * b;
                case "/": return a / b;
                default: return a % b;
            }
        }

        #endregion
    }
}

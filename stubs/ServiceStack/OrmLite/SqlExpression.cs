// Stand-in for ServiceStack.OrmLite: typed SELECT builder. Lambdas become SQL (operators, null and bool
// comparisons, Contains/StartsWith/EndsWith/ToLower/ToUpper, Enumerable.Contains and list.Contains as IN); sub-expressions
// that do not touch a column are evaluated in process and written as values by the dialect's GetQuotedValue.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace ServiceStack.OrmLite
{
    public interface ISqlExpression
    {
        string ToSelectStatement();
        /// <summary>The SELECT statement that reads rows of TModel (columns matched by name over the joined tables).</summary>
        string SelectInto<TModel>();
    }

    public class SqlExpression<T> : ISqlExpression
    {
        private readonly List<ModelDefinition> _tables = new List<ModelDefinition>();
        private readonly StringBuilder _joins = new StringBuilder();
        private readonly List<string> _orderBy = new List<string>();
        private string _select;
        private bool _distinct;
        private string _where;
        private int? _rows;

        public SqlExpression(IOrmLiteDialectProvider dialectProvider)
        {
            DialectProvider = dialectProvider;
            _tables.Add(ModelDefinition<T>.Definition);
        }

        public IOrmLiteDialectProvider DialectProvider { get; }
        internal ModelDefinition ModelDef => _tables[0];
        internal string WhereExpression => _where;

        // ---- WHERE ----

        /// <summary>Clears the filter.</summary>
        public SqlExpression<T> Where() { _where = null; return this; }
        public SqlExpression<T> Where(Expression<Func<T, bool>> predicate) => AppendToWhere(predicate);
        public SqlExpression<T> Where<Target>(Expression<Func<Target, bool>> predicate) => AppendToWhere(predicate);
        public SqlExpression<T> And(Expression<Func<T, bool>> predicate) => AppendToWhere(predicate);
        public SqlExpression<T> And<Target>(Expression<Func<Target, bool>> predicate) => AppendToWhere(predicate);
        public SqlExpression<T> And<Source, Target>(Expression<Func<Source, Target, bool>> predicate) => AppendToWhere(predicate);

        /// <summary>Raw SQL filter; {0}.. are filled with the quoted filterParams.</summary>
        public SqlExpression<T> UnsafeWhere(string rawSql, params object[] filterParams) => AppendToWhere(rawSql.SqlFmt(DialectProvider, filterParams));
        public SqlExpression<T> UnsafeAnd(string rawSql, params object[] filterParams) => AppendToWhere(rawSql.SqlFmt(DialectProvider, filterParams));

        private SqlExpression<T> AppendToWhere(LambdaExpression predicate) => AppendToWhere(Visitor(predicate).Predicate(predicate.Body));

        private SqlExpression<T> AppendToWhere(string sql)
        {
            _where = string.IsNullOrEmpty(_where) ? sql : $"({_where}) AND ({sql})";
            return this;
        }

        // ---- JOIN ----

        public SqlExpression<T> Join<Target>(Expression<Func<T, Target, bool>> joinExpr = null) => AddJoin("INNER JOIN", typeof(T), typeof(Target), joinExpr);
        public SqlExpression<T> Join<Source, Target>(Expression<Func<Source, Target, bool>> joinExpr = null) => AddJoin("INNER JOIN", typeof(Source), typeof(Target), joinExpr);
        public SqlExpression<T> LeftJoin<Source, Target>(Expression<Func<Source, Target, bool>> joinExpr = null) => AddJoin("LEFT JOIN", typeof(Source), typeof(Target), joinExpr);

        private SqlExpression<T> AddJoin(string joinType, Type source, Type target, LambdaExpression joinExpr)
        {
            var sourceDef = ModelDefinition.For(source);
            var targetDef = ModelDefinition.For(target);
            _tables.Add(targetDef);
            string on;
            if (joinExpr != null)
                on = Visitor(joinExpr).Predicate(joinExpr.Body);
            else
            {
                // Without a condition the tables are joined over their [References]/{Table}Id key.
                var fk = targetDef.GetForeignKeyTo(sourceDef);
                on = fk != null
                    ? $"{Column(sourceDef, sourceDef.PrimaryKey)} = {Column(targetDef, fk)}"
                    : $"{Column(sourceDef, sourceDef.GetForeignKeyTo(targetDef))} = {Column(targetDef, targetDef.PrimaryKey)}";
            }
            _joins.Append($" {joinType} {DialectProvider.GetQuotedTableName(targetDef)} ON {on}");
            return this;
        }

        // ---- SELECT list ----

        public SqlExpression<T> Select() { _select = null; _distinct = false; return this; }
        public SqlExpression<T> Select(string selectExpression) { _select = selectExpression; return this; }
        public SqlExpression<T> Select<TKey>(Expression<Func<T, TKey>> fields) { _select = string.Join(", ", Visitor(fields).Columns(fields.Body)); return this; }
        public SqlExpression<T> SelectDistinct<TKey>(Expression<Func<T, TKey>> fields) { Select(fields); _distinct = true; return this; }

        // ---- ORDER BY / LIMIT ----

        public SqlExpression<T> OrderBy(string orderBy)
        {
            _orderBy.Clear();
            var text = (orderBy ?? "").Trim();
            if (text.StartsWith("ORDER BY ", StringComparison.OrdinalIgnoreCase)) text = text.Substring(9);
            if (text.Length > 0) _orderBy.Add(text);
            return this;
        }

        public SqlExpression<T> OrderBy(Expression<Func<T, object>> keySelector) { _orderBy.Clear(); return ThenBy(keySelector); }
        public SqlExpression<T> OrderByDescending(Expression<Func<T, object>> keySelector) { _orderBy.Clear(); _orderBy.AddRange(Visitor(keySelector).Columns(keySelector.Body).Select(c => c + " DESC")); return this; }
        public SqlExpression<T> ThenBy(Expression<Func<T, object>> keySelector) { _orderBy.AddRange(Visitor(keySelector).Columns(keySelector.Body)); return this; }

        public SqlExpression<T> Limit(int rows) { _rows = rows; return this; }
        public SqlExpression<T> Limit() { _rows = null; return this; }

        // ---- statements ----

        public string ToSelectStatement() => SelectStatement(SelectList(typeof(T)), _rows);

        public string SelectInto<TModel>() => SelectStatement(SelectList(typeof(TModel)), _rows);

        internal string ToSelectStatement(int? rows) => SelectStatement(SelectList(typeof(T)), rows);

        internal string ToCountStatement() => $"SELECT COUNT(*) FROM {From()}{WhereClause()}";

        internal string WhereClause() => string.IsNullOrEmpty(_where) ? "" : " WHERE " + _where;

        private string From() => DialectProvider.GetQuotedTableName(ModelDef) + _joins;

        private string SelectStatement(string selectList, int? rows)
        {
            var sb = new StringBuilder("SELECT ");
            if (_distinct) sb.Append("DISTINCT ");
            sb.Append(selectList).Append(" FROM ").Append(From()).Append(WhereClause());
            if (_orderBy.Count > 0) sb.Append(" ORDER BY ").Append(string.Join(", ", _orderBy));
            // This stub always appends a trailing LIMIT for a row limit, whatever the dialect.
            // ServiceStack.OrmLite leaves the paging syntax to the dialect provider, so SQL
            // Server, for instance, gets no LIMIT.
            if (rows != null) sb.Append(" LIMIT ").Append(rows.Value);
            return sb.ToString();
        }

        /// <summary>The given select list, else the columns of the model, each taken from the first joined table that has it.</summary>
        private string SelectList(Type into)
        {
            if (!string.IsNullOrEmpty(_select)) return _select;
            var intoDef = ModelDefinition.For(into);
            if (into == typeof(T) || _joins.Length == 0)
                return string.Join(", ", ModelDef.FieldDefinitions.Select(f => Column(ModelDef, f)));
            var columns = new List<string>();
            foreach (var field in intoDef.FieldDefinitions)
            {
                var match = _tables.Select(t => (Table: t, Field: t.GetFieldDefinition(field.Name) ?? t.GetFieldDefinition(field.FieldName)))
                                .FirstOrDefault(m => m.Field != null);
                if (match.Field == null)
                {
                    // {Table}{Field} names a column of a joined table, e.g. AdressenId = ADRESSEN.Id.
                    match = _tables.Where(t => field.Name.StartsWith(t.ModelName, StringComparison.OrdinalIgnoreCase) || field.Name.StartsWith(t.Name, StringComparison.OrdinalIgnoreCase))
                        .Select(t => (Table: t, Field: t.GetFieldDefinition(field.Name.Substring(field.Name.StartsWith(t.ModelName, StringComparison.OrdinalIgnoreCase) ? t.ModelName.Length : t.Name.Length).TrimStart('_'))))
                        .FirstOrDefault(m => m.Field != null);
                }
                if (match.Field != null)
                    columns.Add($"{Column(match.Table, match.Field)} AS {DialectProvider.GetQuotedColumnName(field.FieldName)}");
            }
            return string.Join(", ", columns);
        }

        internal string Column(ModelDefinition table, FieldDefinition field) =>
            DialectProvider.GetQuotedTableName(table) + "." + DialectProvider.GetQuotedColumnName(field.FieldName);

        internal SqlVisitor Visitor(LambdaExpression lambda) =>
            new SqlVisitor(DialectProvider, lambda.Parameters.ToDictionary(p => p, p => Column(p)));

        private Func<FieldDefinition, string> Column(ParameterExpression p)
        {
            var table = ModelDefinition.For(p.Type);
            return f => Column(table, f);
        }
    }

    /// <summary>Turns the body of a lambda into SQL; parameters stand for rows of their model's table.</summary>
    internal sealed class SqlVisitor
    {
        private readonly IOrmLiteDialectProvider _dialect;
        private readonly Dictionary<ParameterExpression, Func<FieldDefinition, string>> _params;

        public SqlVisitor(IOrmLiteDialectProvider dialect, Dictionary<ParameterExpression, Func<FieldDefinition, string>> parameters)
        {
            _dialect = dialect;
            _params = parameters;
        }

        private sealed class Part
        {
            public string Sql;
            public bool IsValue;
            public object Value;
            public FieldDefinition Field;
        }

        /// <summary>The SQL of a bool-valued expression (a bare bool column becomes col = 1).</summary>
        public string Predicate(Expression e) => AsPredicate(Visit(e));

        /// <summary>The columns of x => x.A or x => new { x.A, x.B }.</summary>
        public IEnumerable<string> Columns(Expression body)
        {
            body = StripConvert(body);
            if (body is NewExpression ne) return ne.Arguments.Select(a => Visit(StripConvert(a)).Sql);
            if (body is MemberInitExpression mi) return mi.Bindings.OfType<MemberAssignment>().Select(b => Visit(StripConvert(b.Expression)).Sql);
            return new[] { Visit(body).Sql };
        }

        /// <summary>The property names of x => x.A or x => new { x.A, x.B }.</summary>
        public static IEnumerable<string> MemberNames(Expression body)
        {
            body = StripConvert(body);
            if (body is NewExpression ne) return ne.Arguments.Select(a => ((MemberExpression)StripConvert(a)).Member.Name);
            if (body is MemberInitExpression mi) return mi.Bindings.Select(b => b.Member.Name);
            return new[] { ((MemberExpression)body).Member.Name };
        }

        private static Expression StripConvert(Expression e)
        {
            while (e.NodeType == ExpressionType.Convert || e.NodeType == ExpressionType.ConvertChecked) e = ((UnaryExpression)e).Operand;
            return e;
        }

        private string AsPredicate(Part p)
        {
            if (p.IsValue) return p.Value is bool b && b ? "1=1" : "1=0";
            // This stub compares a bare bool column with the literal 1 for every dialect.
            // ServiceStack.OrmLite compares it with the dialect's quoted true value.
            if (p.Field != null && (Nullable.GetUnderlyingType(p.Field.FieldType) ?? p.Field.FieldType) == typeof(bool)) return p.Sql + " = 1";
            return p.Sql;
        }

        private string Quote(Part p, FieldDefinition asField) =>
            _dialect.GetQuotedValue(p.Value, asField?.FieldType ?? p.Value?.GetType() ?? typeof(object));

        private string Sql(Part p, FieldDefinition asField = null) => p.IsValue ? Quote(p, asField) : p.Sql;

        private Part Visit(Expression e)
        {
            if (!UsesParameter(e)) return new Part { IsValue = true, Value = Evaluate(e) };
            switch (e)
            {
                case MemberExpression m when StripConvert(m.Expression) is ParameterExpression p:
                {
                    var field = ModelDefinition.For(p.Type).GetFieldDefinition(m.Member.Name)
                                ?? throw new NotSupportedException($"{p.Type.Name}.{m.Member.Name} is no column");
                    return new Part { Sql = _params[p](field), Field = field };
                }
                // x.Column.Value of a nullable column is the column.
                case MemberExpression m when m.Member.Name == "Value" && m.Expression != null && Nullable.GetUnderlyingType(m.Expression.Type) != null:
                    return Visit(m.Expression);
                case UnaryExpression u when u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked:
                    return Visit(u.Operand);
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                {
                    var operand = Visit(u.Operand);
                    return new Part { Sql = operand.Field != null && AsPredicate(operand) != operand.Sql ? operand.Sql + " = 0" : $"NOT ({AsPredicate(operand)})" };
                }
                case BinaryExpression b:
                    return new Part { Sql = Binary(b) };
                case MethodCallExpression call:
                    return new Part { Sql = Call(call) };
            }
            throw new NotSupportedException("Not translated to SQL: " + e);
        }

        private string Binary(BinaryExpression b)
        {
            if (b.NodeType == ExpressionType.AndAlso || b.NodeType == ExpressionType.OrElse)
                return $"({Predicate(b.Left)} {(b.NodeType == ExpressionType.AndAlso ? "AND" : "OR")} {Predicate(b.Right)})";

            var left = Visit(b.Left);
            var right = Visit(b.Right);
            string op;
            switch (b.NodeType)
            {
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                    var isEqual = b.NodeType == ExpressionType.Equal;
                    if (right.IsValue && right.Value == null) return $"{Sql(left)} IS {(isEqual ? "" : "NOT ")}NULL";
                    if (left.IsValue && left.Value == null) return $"{Sql(right)} IS {(isEqual ? "" : "NOT ")}NULL";
                    op = isEqual ? "=" : "<>";
                    break;
                case ExpressionType.LessThan: op = "<"; break;
                case ExpressionType.LessThanOrEqual: op = "<="; break;
                case ExpressionType.GreaterThan: op = ">"; break;
                case ExpressionType.GreaterThanOrEqual: op = ">="; break;
                case ExpressionType.Add: op = "+"; break;
                case ExpressionType.Subtract: op = "-"; break;
                case ExpressionType.Multiply: op = "*"; break;
                case ExpressionType.Divide: op = "/"; break;
                case ExpressionType.Modulo: op = "%"; break;
                default: throw new NotSupportedException("Not translated to SQL: " + b);
            }
            // A value is written as the type of the column it is compared with (enums by name, GlobalIds by local id).
            return $"{Sql(left, right.Field)} {op} {Sql(right, left.Field)}";
        }

        private string Call(MethodCallExpression call)
        {
            var m = call.Method;
            if (m.Name == "Contains" && m.IsStatic && m.DeclaringType == typeof(Enumerable) && call.Arguments.Count == 2)
            {
                var column = Visit(call.Arguments[1]);
                var values = ((IEnumerable)Evaluate(call.Arguments[0]) ?? new object[0]).Cast<object>().Select(v => _dialect.GetQuotedValue(v, column.Field?.FieldType ?? v?.GetType() ?? typeof(object))).ToList();
                return $"{column.Sql} IN ({(values.Count == 0 ? "NULL" : string.Join(", ", values))})";
            }
            if (m.Name == "Contains" && !m.IsStatic && call.Arguments.Count == 1 && call.Object != null
                && call.Object.Type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(call.Object.Type))
            {
                // list.Contains(x.Field), as Enumerable.Contains
                var column = Visit(call.Arguments[0]);
                var values = ((IEnumerable)Evaluate(call.Object) ?? new object[0]).Cast<object>().Select(v => _dialect.GetQuotedValue(v, column.Field?.FieldType ?? v?.GetType() ?? typeof(object))).ToList();
                return $"{column.Sql} IN ({(values.Count == 0 ? "NULL" : string.Join(", ", values))})";
            }
            if (call.Object != null && call.Object.Type == typeof(string))
            {
                var target = Visit(call.Object);
                switch (m.Name)
                {
                    case "ToLower": case "ToLowerInvariant": return $"LOWER({target.Sql})";
                    case "ToUpper": case "ToUpperInvariant": return $"UPPER({target.Sql})";
                    case "Contains": return $"{target.Sql} LIKE {_dialect.GetQuotedValue("%" + Evaluate(call.Arguments[0]) + "%")}";
                    case "StartsWith": return $"{target.Sql} LIKE {_dialect.GetQuotedValue(Evaluate(call.Arguments[0]) + "%")}";
                    case "EndsWith": return $"{target.Sql} LIKE {_dialect.GetQuotedValue("%" + Evaluate(call.Arguments[0]))}";
                }
            }
            throw new NotSupportedException("Not translated to SQL: " + call);
        }

        private bool UsesParameter(Expression e)
        {
            var finder = new ParameterFinder(_params.Keys);
            finder.Visit(e);
            return finder.Found;
        }

        private sealed class ParameterFinder : ExpressionVisitor
        {
            private readonly ICollection<ParameterExpression> _params;
            public bool Found;
            public ParameterFinder(ICollection<ParameterExpression> parameters) { _params = parameters; }
            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (_params.Contains(node)) Found = true;
                return node;
            }
        }

        /// <summary>The value of an expression that reads no column (captured variables, calls, constants).</summary>
        internal static object Evaluate(Expression e)
        {
            switch (e)
            {
                case ConstantExpression c: return c.Value;
                case MemberExpression m when m.Expression == null || m.Expression is ConstantExpression || m.Expression is MemberExpression:
                    var target = m.Expression == null ? null : Evaluate(m.Expression);
                    if (m.Member is FieldInfo fi) return fi.GetValue(target);
                    if (m.Member is PropertyInfo pi) return pi.GetValue(target, null);
                    break;
            }
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }
    }
}

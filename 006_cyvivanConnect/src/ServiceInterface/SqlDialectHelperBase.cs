using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceModel;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Shared filter logic; subclasses supply parameter prefix, concatenation operator, quoting and
    /// variable substitution.
    /// </summary>
    public abstract class SqlDialectHelperBase : ISqlDialectHelper
    {
        public abstract string ParamPrefix { get; }
        public abstract string StringConcatOp { get; }

        public abstract string Escape(string name, bool useTranslator);
        public abstract string EvalVars(Dictionary<string, string> vars, string sqlInput, bool useTranslator);

        protected static readonly Regex s_varRegex = new Regex(@"(?<=\B)@([a-z_A-Z]+)(?=u)*", RegexOptions.Compiled);

        /// <summary>
        /// For In and NotIn a parsable string becomes a list of values; otherwise the value passes
        /// through unconverted.
        /// </summary>
        public object ConvertValue<T>(T value, ReportFilterDataType dataType, ReportFilterOperator op)
        {
            switch (op)
            {
                case ReportFilterOperator.In:
                case ReportFilterOperator.NotIn:
                    if (StringHelper.TryParseArray(value?.ToString(), out IList<string> values))
                        return values;
                    else
                        return value;


                case ReportFilterOperator.NoOp:
                case ReportFilterOperator.Eq:
                case ReportFilterOperator.NotEq:
                case ReportFilterOperator.GreaterThan:
                case ReportFilterOperator.GreaterOrEqual:
                case ReportFilterOperator.LessThan:
                case ReportFilterOperator.LessOrEqual:
                case ReportFilterOperator.StartsWith:
                case ReportFilterOperator.NotStartsWith:
                case ReportFilterOperator.EndWith:
                case ReportFilterOperator.NotEndWith:
                case ReportFilterOperator.Contains:
                case ReportFilterOperator.NotContains:
                default:
                    return ConvertValue(value, dataType);
            }
        }

        private object ConvertValue(object value, ReportFilterDataType dataType)
        {
            switch (dataType)
            {
                case ReportFilterDataType.Date:

                    if (DateTime.TryParse(value?.ToString(), out DateTime parsedDate))
                    {
                        // A date without a zone is taken as local time and UTC is converted to
                        // local, so every parsed date comes back as Local.
                        return parsedDate.Kind switch
                        {
                            DateTimeKind.Unspecified => DateTime.SpecifyKind(parsedDate, DateTimeKind.Local),
                            DateTimeKind.Utc => parsedDate.ToLocalTime(),
                            DateTimeKind.Local => parsedDate,
                            _ => parsedDate
                        };
                    }
                    else
                    {
                        // Unparsable input is returned as is and not rejected.
                        return value;
                    }
                case ReportFilterDataType.Text:
                case ReportFilterDataType.Boolean:
                case ReportFilterDataType.Number:
                case ReportFilterDataType.Money:
                case ReportFilterDataType.IntegerList:
                case ReportFilterDataType.TextList:
                case ReportFilterDataType.DateList:
                default:
                    return value;
            }
        }

        /// <summary>
        /// Returns the operator plus the first positional parameter; LIKE variants build the
        /// pattern by concatenating '%' in SQL with the dialect's operator.
        /// </summary>
        public string GetOperatorAndParamSql(ReportFilterOperator op)
        {
            switch (op)
            {
                case ReportFilterOperator.Eq:
                    return $" = {ParamPrefix}0 ";
                case ReportFilterOperator.NotEq:
                    return $" != {ParamPrefix}0 ";
                case ReportFilterOperator.GreaterThan:
                    return $" > {ParamPrefix}0 ";
                case ReportFilterOperator.GreaterOrEqual:
                    return $" >= {ParamPrefix}0 ";
                case ReportFilterOperator.LessThan:
                    return $" < {ParamPrefix}0 ";
                case ReportFilterOperator.LessOrEqual:
                    return $" <= {ParamPrefix}0 ";
                case ReportFilterOperator.StartsWith:
                    return $" LIKE {ParamPrefix}0 {StringConcatOp} '%' ";
                case ReportFilterOperator.NotStartsWith:
                    return $" NOT LIKE {ParamPrefix}0 {StringConcatOp} '%' ";
                case ReportFilterOperator.EndWith:
                    return $" LIKE '%' {StringConcatOp} {ParamPrefix}0 +'%' ";
                case ReportFilterOperator.NotEndWith:
                    return $" NOT LIKE '%' {StringConcatOp} {ParamPrefix}0 +'%' ";
                case ReportFilterOperator.Contains:
                    return $" LIKE '%' {StringConcatOp} {ParamPrefix}0 ";
                case ReportFilterOperator.NotContains:
                    return $" NOT LIKE '%' {StringConcatOp} {ParamPrefix}0 ";
                case ReportFilterOperator.In:
                    // In and NotIn always use "@0", whatever the dialect's prefix.
                    return $" IN (@0)";
                case ReportFilterOperator.NotIn:
                    return $" NOT IN (@0)";
                default:
                    // NoOp and any other operator throw here.
                    throw new NotSupportedException($"Selektion vom Typ {op} wird noch nicht unterstützt.");
            }
        }
    }
}

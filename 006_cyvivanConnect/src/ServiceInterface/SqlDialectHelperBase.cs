/*
 * Shared base for the SQL dialect helpers. Derived classes supply the parameter prefix, the string
 * concatenation operator, name quoting and variable evaluation. This class turns filter values
 * into parameter values and filter operators into SQL comparison fragments. The fragments use the
 * derived ParamPrefix and StringConcatOp, so one switch serves every dialect.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using cyvivan.Connect.ServiceModel;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract class SqlDialectHelperBase : ISqlDialectHelper
    {
        public abstract string ParamPrefix { get; }
        public abstract string StringConcatOp { get; }

        public abstract string Escape(string name, bool useTranslator);
        public abstract string EvalVars(Dictionary<string, string> vars, string sqlInput, bool useTranslator);

        /// <summary>
        /// Matches an @ followed by letters and underscores and captures the name, only where the @
        /// is not directly preceded by a word character; both dialects' EvalVars use it.
        /// </summary>
        protected static readonly Regex s_varRegex = new Regex(@"(?<=\B)@([a-z_A-Z]+)(?=u)*", RegexOptions.Compiled);

        /// <summary>
        /// isIn and notIn try to read the value's string form as an array, returning the list on
        /// success and the raw value otherwise; every other operator converts by data type.
        /// </summary>
        public object ConvertValue<T>(T value, ReportFilterDataType dataType, ReportFilterOperator op)
        {
            switch (op)
            {
                case ReportFilterOperator.isIn:
                case ReportFilterOperator.notIn:
                    if (StringHelper.TryParseArray(value?.ToString(), out IList<string> values))
                        return values;
                    else
                        return value;


                case ReportFilterOperator.unspecified:
                case ReportFilterOperator.equals:
                case ReportFilterOperator.notEqual:
                case ReportFilterOperator.greater:
                case ReportFilterOperator.greaterOrEqual:
                case ReportFilterOperator.less:
                case ReportFilterOperator.lessOrEqual:
                case ReportFilterOperator.startsWith:
                case ReportFilterOperator.doesNotStartWith:
                case ReportFilterOperator.endsWith:
                case ReportFilterOperator.doesNotEndWith:
                case ReportFilterOperator.contains:
                case ReportFilterOperator.doesNotCotain:
                default:
                    return ConvertValue(value, dataType);
            }
        }

        /// <summary>
        /// Only dates are converted; all other types, and strings that DateTime.TryParse rejects,
        /// are returned unchanged.
        /// </summary>
        private object ConvertValue(object value, ReportFilterDataType dataType)
        {
            switch (dataType)
            {
                case ReportFilterDataType.date:

                    if (DateTime.TryParse(value?.ToString(), out DateTime parsedDate))
                    {
                        // Normalises to local time: an unspecified kind is only relabelled Local,
                        // without shifting the clock value, while a UTC value is converted to
                        // local time.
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
                        return value;
                    }
                case ReportFilterDataType.varchar:
                case ReportFilterDataType.boolean:
                case ReportFilterDataType.numeric:
                case ReportFilterDataType.Money:
                case ReportFilterDataType.IntegerList:
                case ReportFilterDataType.TextList:
                case ReportFilterDataType.DateList:
                default:
                    return value;
            }
        }

        public string GetOperatorAndParamSql(ReportFilterOperator op)
        {
            switch (op)
            {
                case ReportFilterOperator.equals:
                    return $" = {ParamPrefix}0 ";
                case ReportFilterOperator.notEqual:
                    return $" != {ParamPrefix}0 ";
                case ReportFilterOperator.greater:
                    return $" > {ParamPrefix}0 ";
                case ReportFilterOperator.greaterOrEqual:
                    return $" >= {ParamPrefix}0 ";
                case ReportFilterOperator.less:
                    return $" < {ParamPrefix}0 ";
                case ReportFilterOperator.lessOrEqual:
                    return $" <= {ParamPrefix}0 ";
                case ReportFilterOperator.startsWith:
                    return $" LIKE {ParamPrefix}0 {StringConcatOp} '%' ";
                case ReportFilterOperator.doesNotStartWith:
                    return $" NOT LIKE {ParamPrefix}0 {StringConcatOp} '%' ";
                case ReportFilterOperator.endsWith:
                    return $" LIKE '%' {StringConcatOp} {ParamPrefix}0 ";
                case ReportFilterOperator.doesNotEndWith:
                    return $" NOT LIKE '%' {StringConcatOp} {ParamPrefix}0 ";
                case ReportFilterOperator.contains:
                    return $" LIKE '%' {StringConcatOp} {ParamPrefix}0 ";
                case ReportFilterOperator.doesNotCotain:
                    return $" NOT LIKE '%' {StringConcatOp} {ParamPrefix}0 ";
                case ReportFilterOperator.isIn:
                    return $" IN (@0)";
                case ReportFilterOperator.notIn:
                    return $" NOT IN (@0)";
                // Covers unspecified and any other operator not listed; all of them are rejected
                // with NotSupportedException.
                default:
                    throw new NotSupportedException($"Selektion vom Typ {op} wird noch nicht unterstützt.");
            }
        }
    }
}

using System;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    /// <summary>
    /// The filter types and operators of LISSY's report definitions (REP_SELVAR,
    /// SEL_COLUMN_FILTER): the enum names themselves, or LISSY's short codes.
    /// </summary>
    public static class ReportFilterExtensions
    {
        /// <summary>
        /// A type name or code: C/S/T text, D date, N/I/Z number, B/L yes-no, K category, M money,
        /// each optionally led by V (a variable); e.g. "VD" is a date variable.
        /// </summary>
        public static ReportFilterDataType ToReportFilterDataType(this string type)
        {
            var code = type?.Trim() ?? string.Empty;
            if (code.Length == 0)
                return ReportFilterDataType.varchar;
            if (Enum.TryParse(code, true, out ReportFilterDataType parsed) && !int.TryParse(code, out _))
                return parsed;
            if (code.Length > 1 && char.ToUpperInvariant(code[0]) == 'V')
                code = code.Substring(1);
            switch (char.ToUpperInvariant(code[0]))
            {
                case 'C': case 'S': case 'T': return ReportFilterDataType.varchar;
                case 'D': return ReportFilterDataType.date;
                case 'N': case 'I': case 'Z': return ReportFilterDataType.numeric;
                case 'B': case 'L': return ReportFilterDataType.boolean;
                case 'K': return ReportFilterDataType.category;
                case 'M': return ReportFilterDataType.Money;
                default: throw new NotSupportedException($"Unknown filter type '{type}'.");
            }
        }

        /// <summary>An operator name or sign (=, &lt;&gt;, &gt;, &gt;=, &lt;, &lt;=, like, in, not in); empty is unspecified.</summary>
        public static ReportFilterOperator ToReportFilterOperator(this string op)
        {
            var code = op?.Trim() ?? string.Empty;
            if (code.Length == 0)
                return ReportFilterOperator.unspecified;
            if (Enum.TryParse(code, true, out ReportFilterOperator parsed) && !int.TryParse(code, out _))
                return parsed;
            switch (code.ToLowerInvariant())
            {
                case "=": return ReportFilterOperator.equals;
                case "<>": case "!=": return ReportFilterOperator.notEqual;
                case ">": return ReportFilterOperator.greater;
                case ">=": return ReportFilterOperator.greaterOrEqual;
                case "<": return ReportFilterOperator.less;
                case "<=": return ReportFilterOperator.lessOrEqual;
                case "like": return ReportFilterOperator.contains;
                case "not like": return ReportFilterOperator.doesNotCotain;
                case "in": return ReportFilterOperator.isIn;
                case "not in": return ReportFilterOperator.notIn;
                default: throw new NotSupportedException($"Unknown filter operator '{op}'.");
            }
        }
    }
}

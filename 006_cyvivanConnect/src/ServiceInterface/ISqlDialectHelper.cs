/*
 * Declares dialect-specific SQL helpers. It supplies a parameter prefix and a string concatenation
 * operator, and it substitutes variables and escapes names, with or without the translator. It
 * also builds operator SQL for report filters and converts filter values.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface ISqlDialectHelper
    {
        string ParamPrefix { get; }
        string StringConcatOp { get; }
        string EvalVars(Dictionary<string, string> vars, string sqlInput, bool useTranslator);
        string Escape(string name, bool useTranslator);

        string GetOperatorAndParamSql(ReportFilterOperator op);

        object ConvertValue<T>(T value, ReportFilterDataType dataType, ReportFilterOperator op);
    }
}

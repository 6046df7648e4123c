/*
 * Carries the variables and bound arguments for one query run, and applies variable substitution
 * through the dialect helper when DataProviderBase evaluates each script.
 */
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;
using ServiceStack.OrmLite;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    public class WhereClauseInfo
    {
        private readonly ISqlDialectHelper _sqlDialectHelper;
        private readonly Dictionary<string, string> _variables;
        private readonly Dictionary<string, object> _args;
        public IEnumerable<ReportFilter> Descriptions { get; }

        public WhereClauseInfo(ISqlDialectHelper sqlEvaluator, Dictionary<string, string> variables, IEnumerable<ReportFilter> filters, Dictionary<string, object> args)
        {
            _sqlDialectHelper = sqlEvaluator;
            _variables = variables;
            _args = args;

            Descriptions = filters;
        }

        public ParameterizedSql Eval(string sql, bool useTranslator)
        {
            var evalSql = _sqlDialectHelper.EvalVars(_variables, sql, useTranslator);
            // Every call returns the same args dictionary instance, so the pre-script, main select
            // and post-script share one set of parameter values.
            return new ParameterizedSql(evalSql, _args);
        }
    }
}

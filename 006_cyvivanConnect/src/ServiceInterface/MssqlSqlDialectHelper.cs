/*
 * SQL Server dialect for SqlDialectHelperBase: "@" parameters, "+" string concatenation, bracket
 * quoting of names, and variable substitution that can pass through an optional ISqlTranslator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    public class MssqlSqlDialectHelper : SqlDialectHelperBase
    {
        public override string ParamPrefix { get; } = "@";
        public override string StringConcatOp { get; } = "+";

        private readonly ISqlTranslator _sqlTranslator;
        public MssqlSqlDialectHelper(ISqlTranslator sqlTranslator = null)
        {
            _sqlTranslator = sqlTranslator;
        }

        public override string Escape(string name, bool useTranslator)
        {
            if (useTranslator || string.IsNullOrWhiteSpace(name))
                return name;

            if (name.StartsWith("["))
                return name;

            // Each dot-separated part is bracketed, e.g. "dbo.Items" gives the parts "[dbo]" and
            // "[Items]". Names already starting with "[", or used with the translator, stay as
            // given.
            return name.Split('.').Select(s => "[" + s + "]").ConcatStrings(".", ".");
        }

        public override string EvalVars(Dictionary<string, string> vars, string sqlInput, bool useTranslator)
        {
            // Translation needs both the flag and a translator; without a translator the call
            // behaves as if the flag were off.
            var useTranslation = useTranslator && _sqlTranslator != null;
            var result = vars.Eval(sqlInput, SqlDialectHelperBase.s_varRegex, false, useTranslation ? null : "NULL");

            if (useTranslation)
            {
                result = _sqlTranslator.Translate(result);
                // Variables are evaluated a second time on the translated text, this time with
                // "NULL" as the last argument.
                result = vars.Eval(result, SqlDialectHelperBase.s_varRegex, false, "NULL");
            }

            return result;
        }
    }
}

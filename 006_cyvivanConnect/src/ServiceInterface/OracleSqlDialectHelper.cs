/*
 * Oracle dialect for SqlDialectHelperBase: ":" parameters, "||" concatenation and double-quoted
 * names, with each dot-separated part quoted separately.
 */
using ServiceStack;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace cyvivan.Connect.ServiceInterface
{
    public class OracleSqlDialectHelper : SqlDialectHelperBase
    {
        public override string ParamPrefix { get; } = ":";
        public override string StringConcatOp { get; } = "||";

        public override string Escape(string name, bool useTranslator)
        {
            if (useTranslator || string.IsNullOrWhiteSpace(name))
                return name;

            if (name.StartsWith("["))
                return name;

            return name.Split('.').Select(s => "\"" + s + "\"").ConcatStrings(".", ".");
        }

        public override string EvalVars(Dictionary<string, string> vars, string sqlInput, bool useTranslator)
        {
            // Ignores useTranslator: variables are evaluated once, with null as the last argument
            // and no translation step.
            return vars.Eval(sqlInput, SqlDialectHelperBase.s_varRegex, false, null);
        }
    }
}

/*
 * Expands @name placeholders in SQL template text from variable dictionaries. A value that holds
 * its own placeholders is expanded again, up to MaxRecursion levels. VARIABLE_REGEX is shared by
 * all the methods and defines what counts as a placeholder. GetDefaultVariables builds the
 * standard variable set from the configured templates and settings, and callers then pass that set
 * to Eval.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class SqlTemplateExtensions
    {
        /// <summary>
        /// Eval throws once the depth passes this value. A chain of more than ten nested
        /// expansions, or a variable that refers to itself, fails with OverflowException.
        /// </summary>
        public const int MaxRecursion = 10;

        public static string Eval(this IDictionary<string, object> variables, string input)
        {
            // match        If no match is found, or if the regular expression is the empty string, the original input string is returned.
            return Eval(variables, input, VARIABLE_REGEX);
        }

        public static string Eval(this IDictionary<string, string> variables, string input)
        {
            // match        If no match is found, or if the regular expression is the empty string, the original input string is returned.
            return StringHelper.Eval(variables, input, VARIABLE_REGEX, false, null);
        }

        public static string Eval(this IDictionary<string, object> variables, string input, Regex regex, bool errorOnMissing = false, int recursionDepth = 0)
        {
            // Null or empty variables return the input untouched, before the depth check is made.
            if (variables == null || variables.Count == 0) return input;
            if (recursionDepth > MaxRecursion) throw new OverflowException("Circular reference between variables!");
            try
            {
                return regex.Replace(input,
                    match =>
                    {
                        var varName = match.Groups[1].Value;

                        if (variables.ContainsKey(varName))
                        {
                            var varValue = variables[varName]?.ToString() ?? "";
                            // A value that holds a placeholder is expanded again at the next
                            // depth: with A = "@B" and B = "1", "@A" becomes "1".
                            if (regex.IsMatch(varValue)) return Eval(variables, varValue, regex, errorOnMissing, recursionDepth + 1);
                            return varValue;
                        }

                        // Names declared inside the SQL itself, as in "declare @total", are local
                        // variables and stay as written.
                        if (Regex.IsMatch(input, $@"(declare)\s+(@{varName})", RegexOptions.IgnoreCase))
                            return match.Value;

                        // This KeyNotFoundException is caught below and reaches the caller wrapped
                        // in a general Exception.
                        if (errorOnMissing)
                            throw new KeyNotFoundException($"Variable {varName} not available in variable list.");
                        return match.Value;
                    });
            }
            catch (OverflowException)
            {
                // Rethrown as it is, so the circular reference error keeps its type through every
                // recursion level instead of being wrapped.
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception($"Could not evaluate expression '{input}'", ex);
            }
        }

        public static string EvalSingleVariable(this SqlCommand command, string variableName, string variableValue)
        {
            if (command == null || string.IsNullOrEmpty(command.Statement))
                throw new ArgumentException("sql command must not be empty.");

            // Only occurrences of @variableName are replaced with the value; other @names stay.
            return VARIABLE_REGEX.Replace(command.Statement, match => match.Groups[1].Value == variableName ? variableValue : match.Value);
        }

        public static bool NotEmpty(this SqlCommand command)
        {
            return command != null && !string.IsNullOrEmpty(command.Statement);
        }

        public static Dictionary<string, object> GetDefaultVariables(this IConfigurationManager configManager, cyvivanConnectState state, string group = "Variables")
        {
            var defaultVariables = configManager.SqlTemplates.GetVariables(group);

            // The root "Variables" group is merged in only for other groups, and entries the group
            // already defines win. The assignments after this block overwrite any template values
            // that have the same names.
            if (!string.IsNullOrWhiteSpace(group) && !"Variables".Equals(group, StringComparison.CurrentCultureIgnoreCase))
            {
                // Apply any non overridden settings from "Variables"
                var rootVariables = configManager.SqlTemplates.GetVariables("Variables");
                foreach (var variable in rootVariables)
                {
                    if (!defaultVariables.ContainsKey(variable.Key))
                    {
                        defaultVariables[variable.Key] = variable.Value;
                    }
                }
            }

            defaultVariables["CourseId"] = configManager.SqlTemplates.GetQuery("Export_v2", "FullExportCourseId", SqlCommandType.Query).Statement;
            // CourseIdWhere must already exist among the variables, or the indexer throws
            // KeyNotFoundException.
            defaultVariables["CourseIdWhereRaw"] = defaultVariables["CourseIdWhere"];// required in "Template".
            defaultVariables["ExportTarget"] = configManager.Settings.ExportOptions.ExportTarget;
            defaultVariables["SubModuleQuery"] = "0"; // nested structure obsolete in "Template".
            // IsPrivoria5 is "1" or "0", so templates can test it directly in SQL.
            defaultVariables["IsPrivoria5"] = state.IsPrivoriaV5() ? "1" : "0";

            return defaultVariables;
        }



        public static Regex VARIABLE_REGEX = new Regex(@"@([\w]+)");
        
    }
}

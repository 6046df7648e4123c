/*
 * Maps a SqlBase @function name to the name the target database uses. It looks the name up in one
 * static table whose rows hold the SQL Server name first and the Oracle name second.
 * TranslateFunction passes names without a leading "@" through untouched. It throws
 * NotSupportedException when the table has no row or the chosen column is null.
 */
using System;
using System.Collections.Generic;

using weltanex.Common;

namespace weltanex.SqlTranslator
{
    /// <summary>
    /// Names the SQL Server or Oracle function for a SqlBase @function. SqlTranslator rearranges
    /// the arguments where it must (@SCAN, @FIND, @MID, ...); functions with no counterpart that
    /// takes the same arguments are not supported. Names without "@" (COUNT, SUM, ...) stay.
    /// </summary>
    public class FunctionTranslator
    {
        // SqlBase function, SQL Server, Oracle (null: none)
        static readonly Dictionary<string, string[]> functions = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "@ABS", new[] { "ABS", "ABS" } },
            { "@ROUND", new[] { "ROUND", "ROUND" } },
            { "@SQRT", new[] { "SQRT", "SQRT" } },
            { "@EXP", new[] { "EXP", "EXP" } },
            { "@LN", new[] { "LOG", "LN" } },
            { "@SDV", new[] { "STDEV", "STDDEV" } },
            { "@MEDIAN", new[] { null, "MEDIAN" } },
            { "@UPPER", new[] { "UPPER", "UPPER" } },
            { "@LOWER", new[] { "LOWER", "LOWER" } },
            { "@LENGTH", new[] { "LEN", "LENGTH" } },
            { "@CHAR", new[] { "CHAR", "CHR" } },
            { "@CODE", new[] { "ASCII", "ASCII" } },
            { "@LEFT", new[] { "LEFT", null } },
            { "@RIGHT", new[] { "RIGHT", null } },
            { "@MID", new[] { "SUBSTRING", "SUBSTR" } },
            { "@SUBSTRING", new[] { "SUBSTRING", "SUBSTR" } },
            { "@REPLACE", new[] { "STUFF", null } },
            { "@REPEAT", new[] { "REPLICATE", null } },
            { "@FIND", new[] { "CHARINDEX", null } },
            { "@SCAN", new[] { "CHARINDEX", null } },
            { "@NULLVALUE", new[] { "ISNULL", "NVL" } },
            { "@DECODE", new[] { null, "DECODE" } },
            { "@NOW", new[] { "GETDATE", "SYSDATE" } },
            { "@DATE", new[] { "DATEFROMPARTS", null } },
            { "@YEAR", new[] { "YEAR", null } },
            { "@MONTH", new[] { "MONTH", null } },
            { "@DAY", new[] { "DAY", null } },
            { "@DATETOCHAR", new[] { null, "TO_CHAR" } },
        };

        public string TranslateFunction(DatabaseBrand targetDB, string function)
        {
            // Names without the leading "@" are returned before any lookup, so they are never
            // rejected even though the table does not list them.
            if (!function.StartsWith("@"))
                return function;

            string[] names;
            string name = null;
            if (functions.TryGetValue(function, out names))
            {
                // A brand other than SqlServer or Oracle leaves name null and so throws below,
                // even for a function both columns have.
                if (targetDB == DatabaseBrand.SqlServer)
                    name = names[0];
                else if (targetDB == DatabaseBrand.Oracle)
                    name = names[1];
            }

            if (name == null)
                throw new NotSupportedException("Function " + function + " is not supported by SqlTranslator for " + targetDB);
            return name;
        }
    }
}

using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Holds SQL text together with its named parameter values.
    /// </summary>
    public class ParameterizedSql
    {
        public ParameterizedSql(string sql, Dictionary<string, object> args)
        {
            Sql = sql;
            // The dictionary is stored as given, not copied.
            Args = args;
        }

        /// <summary>
        /// The sql query
        /// </summary>
        public string Sql { get; }

        /// <summary>
        /// the parameters for the sql query
        /// </summary>
        public Dictionary<string, object> Args { get; }
    }
}

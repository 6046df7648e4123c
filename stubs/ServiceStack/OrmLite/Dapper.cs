// Stand-in for ServiceStack.OrmLite.Dapper (OrmLite's embedded copy of Dapper): hands on to the Dapper package.
using System.Collections.Generic;
using System.Data;

namespace ServiceStack.OrmLite.Dapper
{
    public static class SqlMapper
    {
        /// <summary>Rows as dynamic objects (each also an IDictionary&lt;string, object&gt;).</summary>
        public static IEnumerable<dynamic> Query(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null,
            bool buffered = true, int? commandTimeout = null, CommandType? commandType = null) =>
            global::Dapper.SqlMapper.Query(cnn, sql, param, transaction, buffered, commandTimeout, commandType);
    }
}

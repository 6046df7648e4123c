/*
 * Lets one stored query reuse the SQL fragments of another. GetSelQueryVariableDic turns a parent
 * SEL_QUERY's select, order-by, pre and post text into named variables. EvalParentSelQuery passes
 * those variables to SqlTemplateExtensions.Eval for each of a child query's four fragments and
 * overwrites them in place. GetSelQueryId looks up a query Id by NAME, and SelQueryInfo pairs a
 * query with its own list of column filters.
 */
namespace cyvivan.Connect.LISSY.BusinessLogic
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using ServiceStack.OrmLite;
    using cyvivan.Connect.ServiceInterface;

    public static partial class SelQueryExtensions
    {
        /// <summary>
        /// These are the keys of the dictionary built by GetSelQueryVariableDic, which compares
        /// keys ignoring case under the current culture.
        /// </summary>
        private const string VAR_QUERY_PARENT_SELECT = "PARENT_SELECT";
        private const string VAR_QUERY_PARENT_ORDERBY = "PARENT_ORDERBY";
        private const string VAR_QUERY_PARENT_PRE = "PARENT_PRE";
        private const string VAR_QUERY_PARENT_POST = "PARENT_POST";

        /// <summary>
        /// Does nothing when either query is null. The dictionary is built before any fragment is
        /// overwritten, so even when q and parentQry are the same object, the values used are the
        /// ones read beforehand.
        /// </summary>
        public static void EvalParentSelQuery(this SEL_QUERY q, SEL_QUERY parentQry)
        {
            if (null != q && null != parentQry)
            {
                var dic = parentQry.GetSelQueryVariableDic();

                q.SQL_SELECT = SqlTemplateExtensions.Eval(dic, q.SQL_SELECT);
                q.SQL_PRE = SqlTemplateExtensions.Eval(dic, q.SQL_PRE);
                q.SQL_POST = SqlTemplateExtensions.Eval(dic, q.SQL_POST);
                q.SQL_ORDERBY = SqlTemplateExtensions.Eval(dic, q.SQL_ORDERBY);
            }
        }

        public static Dictionary<string, string> GetSelQueryVariableDic(this SEL_QUERY parentQry)
        {
            var dic = new Dictionary<string, string>(System.StringComparer.CurrentCultureIgnoreCase);
            dic.Add(VAR_QUERY_PARENT_SELECT, ((parentQry.SQL_SELECT != null ? StringHelper.Replace(parentQry.SQL_SELECT, "@top", string.Empty, System.StringComparison.CurrentCultureIgnoreCase) : null) ?? string.Empty));
            dic.Add(VAR_QUERY_PARENT_ORDERBY, parentQry.SQL_ORDERBY ?? string.Empty);
            dic.Add(VAR_QUERY_PARENT_PRE, parentQry.SQL_PRE ?? string.Empty);
            dic.Add(VAR_QUERY_PARENT_POST, parentQry.SQL_POST ?? string.Empty);

            return dic;
        }

        /// <summary>
        /// Hands its arguments to the four-argument overload, with true added in front of
        /// inferColumns.
        /// </summary>
        public static IEnumerable<SelQueryInfo> GetSelQueryInfos(this IOrmLiteDbContext dbContext, bool inferColumns, params int[] selQueryIds)
        {
            return GetSelQueryInfos(dbContext, true, inferColumns, selQueryIds);
        }

        /// <summary>
        /// Only the Id column is selected. When no row has the given NAME, Single yields null, and
        /// the method returns null as well.
        /// </summary>
        public static int? GetSelQueryId(this IOrmLiteDbContext dbContext, string name)
        {
            var exp = dbContext.Connection
                               .From<SEL_QUERY>()
                               .Select<int>(x => x.Id)
                               .Where(x => x.NAME == name);

            return dbContext.Connection.Single<SEL_QUERY>(exp)?.Id;
        }
    }

    public class SelQueryInfo
    {
        public SEL_QUERY SelQuery { get; }

        public List<SEL_COLUMN_FILTER> Filters { get; }

        /// <summary>
        /// A null query throws ArgumentNullException. The filters are copied into a new list, so
        /// later changes to the passed sequence do not show here, and null filters give an empty
        /// list.
        /// </summary>
        public SelQueryInfo(SEL_QUERY selQuery, IEnumerable<SEL_COLUMN_FILTER> filters)
        {
            this.SelQuery = selQuery ?? throw new System.ArgumentNullException(nameof(selQuery));
            this.Filters = new List<SEL_COLUMN_FILTER>(filters ?? System.Linq.Enumerable.Empty<SEL_COLUMN_FILTER>());
        }
    }
}

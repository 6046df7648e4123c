namespace cyvivan.Connect.LISSY.BusinessLogic
{
    using System.Collections.Generic;
    using System.Linq;
    using ServiceStack.OrmLite;
    using cyvivan.Connect.ServiceInterface;

    public static partial class SelQueryExtensions
    {
        /// <summary>
        /// The saved queries with their filters (SEL_COLUMN_FILTER by SORT_INDEX). With
        /// evalParentQueries the parent placeholders of a child query are resolved from its parent
        /// (PARENT_ID); with inferColumns a query without filters of its own takes its parent's.
        /// </summary>
        public static IEnumerable<SelQueryInfo> GetSelQueryInfos(this IOrmLiteDbContext dbContext, bool evalParentQueries, bool inferColumns, params int[] selQueryIds)
        {
            if (selQueryIds == null || selQueryIds.Length == 0)
                return Enumerable.Empty<SelQueryInfo>();

            var queries = dbContext.Connection.SelectByIds<SEL_QUERY>(selQueryIds);
            var parentIds = queries.Where(q => q.PARENT_ID > 0).Select(q => q.PARENT_ID.Value).Distinct().ToList();
            var parents = parentIds.Count > 0 ? dbContext.Connection.SelectByIds<SEL_QUERY>(parentIds).ToDictionary(q => q.Id) : new Dictionary<int, SEL_QUERY>();
            var queryIds = queries.Select(q => q.Id).Concat(parents.Keys).ToList();
            var filters = dbContext.Connection.Select<SEL_COLUMN_FILTER>(f => queryIds.Contains(f.SEL_QUERY_ID))
                .OrderBy(f => f.SORT_INDEX ?? int.MaxValue)
                .ToLookup(f => f.SEL_QUERY_ID);

            var result = new List<SelQueryInfo>();
            foreach (var query in queries)
            {
                parents.TryGetValue(query.PARENT_ID ?? 0, out var parent);
                if (evalParentQueries)
                    query.EvalParentSelQuery(parent);
                var own = filters[query.Id].ToList();
                result.Add(new SelQueryInfo(query, own.Count == 0 && inferColumns && parent != null ? filters[parent.Id] : own));
            }
            return result;
        }
    }
}

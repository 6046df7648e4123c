/*
 * Wraps a list of query results with timing statistics that form a tree. Each QueryExecutionStats
 * node names a query and holds its duration and start time, and it may hold child nodes added
 * through AddSubStats.
 */
using System;
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceModel
{
    public class QueryExecutionStats
    {
        public string QueryName { get; set; }

        public long DurationMs { get; set; }

        public DateTime StartDate { get; set; }

        public List<QueryExecutionStats> SubStats { get; set; }

        /// <summary>
        /// Creates SubStats on first use, so a node without children keeps a null list, and readers
        /// must allow for that.
        /// </summary>
        public void AddSubStats(QueryExecutionStats childStats)
        {
            if (SubStats == null)
                SubStats = new List<QueryExecutionStats>();
            SubStats.Add(childStats);
        }

        public void AddSubStats(string name, long durationMs, DateTime startDate, List<QueryExecutionStats> children = null)
        {
            AddSubStats(new QueryExecutionStats()
            {
                QueryName = name,
                DurationMs = durationMs,
                StartDate = startDate,
                SubStats = children
            });
        }

        /// <summary>
        /// For example, QueryName "Load" with DurationMs 42 gives "Load-42ms"; a null name gives
        /// "-42ms".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}-{1}ms", QueryName, DurationMs);
        }
    }

    public class QueryResults<T>
    {
        public List<T> Items { get; set; }

        public QueryExecutionStats QueryStats { get; set; }
    }
}

using ServiceStack;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// Internal report that is defined and maintained by cyvivan only.
    /// </summary>
    public class InternalReport : ReportBase<InternalReportFilter>, IExtendedSqlQuery
    {
        /// <summary>
        /// Path where report should be saved.
        /// </summary>
        public string Path { get; set; }

        // EXTENDED SQL
        /// <summary>
        /// SQL query that is performed sequentially before the main query, coded in extended sql style.
        /// In addition to the table columns the query may use placeholderes to be replaced by filters fore example {Filter-date-lastmod}.
        /// </summary>
        public string SqlPre { get; set; }
        /// <summary>
        /// SQL query that lists the desired result rows, coded in extended sql style.
        /// In addition to the table columns the query may use placeholderes to be replaced by filters for example {Filter-id} or {MaileonOutput}.
        /// </summary>
        public string SqlMain { get; set; }
        /// <summary>
        /// SQL query that is performed sequentially after the main query, coded in extended sql style.
        /// In addition to the table columns the query may use placeholderes to be replaced by filters fore example {Filter-empty-import}.
        /// </summary>
        public string SqlPost { get; set; }
        /// <summary>
        /// SQL string that is appended in the query in the form ORDER BY SqlOrderBy, coded in extended sql style.
        /// </summary>
        public string SqlOrderBy { get; set; }

        // REPORT CULTURE
        /// <summary>
        /// Culture of report
        /// </summary>
        public string Culture { get; set; }
        /// <summary>
        /// Specifies wether SQL query should use SQL translation table to translate each value.
        /// </summary>
        public bool UseSqlTranslator { get; set; }
        /// <summary>
        /// Specifies wether to use distinct table names or inner queries for relationships.
        /// </summary>
        public bool UseExplicitDataRelations { get; set; }
        /// <summary>
        /// Issue a filter set to receive a sepa compatible sql.
        /// </summary>
        public bool IsSepaMandate { get; set; }
        /// <summary>
        /// Set together with IsSepaMandate by Clone; the SQL side decides how the two flags
        /// combine.
        /// </summary>
        public bool IsOneOffSepaMandate { get; set; }

        /// <summary>
        /// Allow empty search results. Throws NoResultsException if false and no results found.
        /// </summary>
        [IgnoreDataMember]
        public bool AllowEmpyResult { get; set; }

        /// <summary>
        /// Throws SqlPostscriptException, if required postscript condition is error or greater (e.g. check admin access ACL).
        /// </summary>
        [IgnoreDataMember]
        public bool ThrowOnPostscriptError { get; set; }

        /// <summary>
        /// Roles that are allowed to access this report.
        /// </summary>
        public List<UserAccountRole> Roles { get; set; }

        /// <summary>
        /// Public projection of an internal report: Path, all SQL parts, culture flags and Roles
        /// are dropped. Tags is passed as the same list instance, and a null Filters stays null
        /// instead of becoming an empty list.
        /// </summary>
        public Report ToReport()
        {
            return new Report
            {
                Id = Id,
                Name = Name,
                Description = Description,
                Tags = Tags,
                Filters = Filters?.Select(x => x.ToReportFilter()).ToList() // let inner list and all properties be null
            };
        }

        /// <summary>
        /// Ids are compared ordinally ignoring case, so "Filter-Id" finds "filter-id"; the first
        /// match wins, and a null or empty id or filter list gives null.
        /// </summary>
        public InternalReportFilter TryFindMatchingFilterById(string id)
        {
            if (id.IsNullOrEmpty() || Filters.IsNullOrEmpty())
            {
                return null;
            }
            return Filters.FirstOrDefault(x => id.Equals(x.Id, System.StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns the first filter of that data type; any later filters with the same type are
        /// never reached by this lookup.
        /// </summary>
        public InternalReportFilter TryFindMatchingFilterByType(ReportFilterDataType dataType)
        {
            if (Filters.IsNullOrEmpty())
            {
                return null;
            }
            return Filters.FirstOrDefault(x => x.DataType == dataType);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, FieldName is tested only when checkFieldName
        /// is true, while Name is always tested; the first filter in list order that matches either
        /// one is returned.
        /// </summary>
        public InternalReportFilter TryFindMatchingFilter(string name, bool checkFieldName = true)
        {
            if (Filters.IsNullOrEmpty() || name.IsNullOrEmpty())
            {
                return null;
            }
            return Filters.FirstOrDefault(x => checkFieldName && IsMatchingField(x.FieldName, name) || IsMatchingField(x.Name, name));
        }

        /// <summary>
        /// Both strings must be non-empty. The other value is inserted into the regex pattern as it
        /// stands and must occur at the start or right after a dot, ignoring case, with anything
        /// allowed after it. Example: "p.LastName" matches "last" but not "Name".
        /// </summary>
        public static bool IsMatchingField(string filter, string other)
        {
            if (filter.IsNullOrEmpty() || other.IsNullOrEmpty())
            {
                return false;
            }

            return Regex.IsMatch(filter, $@"(^|\.){other}", RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// Copies only the listed members; Culture, UseSqlTranslator, UseExplicitDataRelations,
        /// Roles and the two exception flags keep their defaults. Tags becomes a new list (empty
        /// when the source has none), and Filters is an empty list unless cloneFilters is true and
        /// the source has filters.
        /// </summary>
        public InternalReport Clone(bool cloneFilters = false)
        {
            var report = new InternalReport()
            {
                Id = this.Id, Description = this.Description, IsOneOffSepaMandate = this.IsOneOffSepaMandate,
                IsSepaMandate = this.IsSepaMandate, Name = this.Name, Path = this.Path,
                SqlMain = this.SqlMain, SqlPre = this.SqlPre, SqlPost = this.SqlPost, SqlOrderBy = this.SqlOrderBy,
                Filters = new List<InternalReportFilter>(), Tags = new List<string>(this.Tags ?? Enumerable.Empty<string>()),
            };
            if (cloneFilters && !this.Filters.IsNullOrEmpty())
            {
                report.Filters.AddRange(this.Filters.Select(x => x.Clone()));
            }
            return report;
        }

    }
}

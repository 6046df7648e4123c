/*
 * Builds the report templates from database rows instead of files, and rewrites a report's
 * prefixed tags. ExtractTemplatesFromFiles reads the active report rows (one row per report and
 * right-holding group) and loads their saved queries and prefixed tags in batches. It then groups
 * the rows by report id, so each report becomes one container whose roles come from the group
 * names through ToRole. UpdateTags deletes and reinserts only the prefixed tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack.IO;
using ServiceStack.OrmLite;
using cyvivan.Connect.LISSY.BusinessLogic;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.LISSY
{
    public partial class ReportRepository
    {
        /// <summary>
        /// Only tags with this prefix are read or replaced here; other OBJ2TAG rows of the same SID
        /// stay untouched.
        /// </summary>
        const string TAG_PREFIX = "cyvivan:";

        /// <summary>
        /// LISSY keeps its reports in the database, not in template files: the templates are the
        /// released reports (REP with REPSC, their saved query and its filters), their tags
        /// (OBJ2TAG rows of the report id) and their roles (the groups "dozenten" and
        /// "aussenstelle" holding a right on them); the layout lies in LLDir.
        /// </summary>
        protected override IEnumerable<ReportTemplateContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files)
        {
            using (var dbContext = _dbContextFactory.CreateDbContext(readOnly: true))
            {
                var rows = dbContext.Connection.Select<REP_WITH_SC>(CreateLoadReportsSqlBuilder(dbContext, UserAccountRole.All, onlyActive: true));
                // Several rows share a report id, one per group holding a right, hence Distinct.
                var repIds = rows.Select(x => x.Id).Distinct().ToList();
                // Rows without a positive SEL_QUERY_ID ask for no query; the dictionary is keyed
                // by query id.
                var selQueries = dbContext.GetSelQueryInfos(true, true, rows.Where(x => x.SEL_QUERY_ID > 0).Select(x => x.SEL_QUERY_ID.Value).Distinct().ToArray())
                    .ToDictionary(x => x.SelQuery.Id);
                // With no report ids, an empty lookup stands in for the query; a lookup gives an
                // empty sequence for a missing key, so a report without tags gets an empty list.
                var tags = repIds.Count == 0 ? Enumerable.Empty<OBJ2TAG>().ToLookup(x => x.SID, x => x.TAG)
                    : dbContext.Connection.Select<OBJ2TAG>(x => repIds.Contains(x.SID) && x.TAG.StartsWith(TAG_PREFIX)).ToLookup(x => x.SID, x => x.TAG);

                var result = new List<ReportTemplateContainer>();
                foreach (var group in rows.GroupBy(x => x.Id))
                {
                    var rep = group.First();
                    // A report without a query passes key 0; selQuery stays null when no entry
                    // matches.
                    selQueries.TryGetValue(rep.SEL_QUERY_ID ?? 0, out var selQuery);
                    var report = rep.ToReport(selQuery, tags[rep.Id].ToList());
                    report.Culture = DEFAULT_CULTURE;
                    // Without notification options or LLDir, the path is just the file name.
                    report.Path = Path.Combine(_configurationManager.Settings.NotificationOptions?.LLDir ?? string.Empty, rep.GetFileName());
                    // E.g. rows for the lecturer group, the branch group and one other give
                    // [Lecturer, Branch]; the other maps to None and is dropped.
                    report.Roles = group.Select(x => ToRole(x.BGRP_BEZ)).Where(x => x != UserAccountRole.None).Distinct().ToList();
                    result.Add(new ReportTemplateContainer
                    {
                        Key = report.Id,
                        Id = report.Id,
                        FileName = rep.GetFileName(),
                        Culture = report.Culture,
                        Path = report.Path,
                        RawTemplate = report,
                        EvaluatedTemplate = report,
                    });
                }
                return result;
            }
        }

        /// <summary>Replaces the report's tags (OBJ2TAG rows of the report id that begin with "cyvivan:").</summary>
        void UpdateTags(IOrmLiteDbContext dbContext, int repId, List<string> tags)
        {
            // Deleting first makes this a full replacement; a null or empty list removes every
            // prefixed tag of the report.
            dbContext.Connection.Delete<OBJ2TAG>(x => x.SID == repId && x.TAG.StartsWith(TAG_PREFIX));
            // Tags without the prefix are skipped, and a duplicate is inserted once.
            foreach (var tag in (tags ?? new List<string>()).Where(x => x != null && x.StartsWith(TAG_PREFIX)).Distinct())
            {
                dbContext.Connection.Insert(new OBJ2TAG { SID = repId, TAG = tag });
            }
        }

        static UserAccountRole ToRole(string bgrpBez)
        {
            // The comparison ignores case; null or unknown names fall through to None.
            if (BGRP_NAME_DOZENTEN.Equals(bgrpBez, StringComparison.OrdinalIgnoreCase))
                return UserAccountRole.Lecturer;
            if (BGRP_NAME_AUSSENSTELLE.Equals(bgrpBez, StringComparison.OrdinalIgnoreCase))
                return UserAccountRole.Branch;
            return UserAccountRole.None;
        }
    }
}

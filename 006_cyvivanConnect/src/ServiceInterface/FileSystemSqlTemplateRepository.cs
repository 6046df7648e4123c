/*
 * Loads SQL command templates from .sql files into the inherited TemplateCache, serves lookups
 * from it, and writes edits back to disk. The ExtractTemplatesFromFiles override keeps files whose
 * real path names both the target system and the dialect. For each kept file it parses the command
 * type, sort index and name from the file name, and takes the group from the directory two levels
 * above the file. It yields one container per file, keyed "group#name#type", and appends a virtual
 * CourseStatus query derived from the CourseDetails query. SetCommand and DeleteCustomizedQuery
 * find a cached container by the same key and then archive it, overwrite its file, or create a new
 * file under the template folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ServiceStack;
using ServiceStack.IO;

using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Repository of SQL templates stored as files, laid out as
    /// TemplateDir/Group/PRIVORIA|LISSY/ORACLE|MSSQL/file.sql, the same layout SetCommand uses when
    /// it creates new files.
    /// </summary>
    public class FileSystemSqlTemplateRepository : FileSystemRepositoryBase<SqlCommandContainer>, ISqlTemplateRepository
    {
        /// <summary>
        /// Accepts TYPE_INDEX_NAME.sql or INDEX_TYPE_NAME.sql; for example
        /// "QUERY_02_CourseDetails.sql" gives type QUERY, index 02 and name CourseDetails. The
        /// match is not anchored at the start of the file name.
        /// </summary>
        private const string SQL_FILENAME_PATTERN = @"(((?<type>\w+?)_(?<index>\d+)_(?<name>\w+))|((?<index>\d+)_(?<type>\w+?)_(?<name>\w+))).sql$";
        /// <summary>
        /// These type tokens are used both when parsing file names and, through ToCommandType, when
        /// naming new files, so changing one changes both directions.
        /// </summary>
        private const string SQL_PRESCRIPT_PATTERN = "PRE";
        private const string SQL_QUERY_PATTERN = "QUERY";
        private const string SQL_POSTSCRIPT_PATTERN = "POST";
        private const string SQL_VAR_PATTERN = "VAR";
        private const string SQL_TRIGGER_PATTERN = "TR";

        /// <summary>
        /// Raised at the end of ExtractTemplatesFromFiles, so only once its enumeration has run to
        /// completion.
        /// </summary>
        public event EventHandler SqlTemplatesLoaded;

        TargetSystemEnum _targetType;
        DbTypeEnum _dbType;

        public TargetSystemEnum TargetSystem { get => _targetType; private set => _targetType = value; }
        public DbTypeEnum SqlDialect { get => _dbType; private set => _dbType = value; }

        /// <summary>
        /// Kept so that SetCommand can pick the PRIVORIA or LISSY folder for new files.
        /// </summary>
        readonly TargetSystemConfig _config;

        public FileSystemSqlTemplateRepository(TargetSystemConfig config,
            cyvivanVirtualPathProvider virtualPathProvider) : base(virtualPathProvider, "SqlTemplates", "sql")
        {
            this.TargetSystem = config.TargetType;
            this._config = config;

            // Oracle configurations filter the template folders by the MsSql dialect name, and
            // SetCommand writes new files there.
            if (config.DbType == DbTypeEnum.Oracle)
            {
                this.SqlDialect = DbTypeEnum.MSSQL;
            }
            else
            {
                this.SqlDialect = config.DbType;
            }
        }

        /// <summary>
        /// Builds the cache key shared by every lookup; for example ("CourseDetails",
        /// "CourseDetails", Query) gives "CourseDetails#CourseDetails#Query".
        /// </summary>
        private static string GetKey(string group, string fileName, SqlCommandType type)
        {
            return string.Format("{0}#{1}#{2}", group, fileName, type);
        }

        /// <summary>
        /// Runs as an iterator, so the file writes and the event below happen lazily as the caller
        /// enumerates, and the derived course status container comes only after every file has been
        /// processed.
        /// </summary>
        protected override IEnumerable<SqlCommandContainer> ExtractTemplatesFromFiles(IEnumerable<IVirtualFile> files)
        {
            // This is a case-insensitive substring test on the full real path, so with SqlDialect
            // MSSQL and target Lissy a path needs to contain both "mssql" and "lissy" somewhere.
            var filtered = files.Where(x => x.RealPath.ToLower().Contains(this.SqlDialect.ToString().ToLower())
                                            && x.RealPath.ToLower().Contains(this.TargetSystem.ToString().ToLower())

            ).ToList();
            log.DebugFormat("{0} sql templates loaded from directory {1} using pattern \\(SQL_TEMPLATE_DIR)\\(LISSY|PRIVORIA)\\(MSSQL||ORACLE)\\(GROUP)\\(STATEMENT)",
                            filtered.Count, TemplateFolder.TemplateDir);
            // Holds the derived CourseStatus container across the loop, so that it can be emitted
            // once after all files.
            SqlCommandContainer courseStatusContainer = null;
            foreach (IVirtualFile virtualFile in filtered)
            {
                // Only the file name is matched, not the directory; files that do not match are
                // skipped with a warning below.
                var match = Regex.Match(virtualFile.Name, SQL_FILENAME_PATTERN);

                if (match.Success)
                {
                    SqlCommandType type;

                    // An unknown or missing type token is not fatal: the template is still loaded,
                    // as a Query.
                    if (!TryParseCommandType(match.Groups["type"].Value, out type))
                    {
                        log.Warn($"Could not parse command type from file name; ${virtualFile.Name}. Falling back to: {SqlCommandType.Query}");
                        type = SqlCommandType.Query;
                    }

                    var result = new SqlCommandContainer
                    {
                        IsResourceFile = IsResourceFile(virtualFile),
                        RawContent = virtualFile.ReadAllText()
                    };

                    // Resource files get an absolute path, and a copy of their content is written
                    // next to them with an ".original" suffix and a header line. If that write
                    // fails, it is only logged, and loading carries on.
                    if (result.IsResourceFile)
                    {
                        result.Path = PathHelper.ConvertRelativeUriToAbsolutePath(virtualFile.VirtualPath);
                        try
                        {
                            //save a copy original for on-site-diffs.
                            var origPath = result.Path + ".original";
                            var origPathDir = System.IO.Path.GetDirectoryName(origPath);
                            if (!System.IO.Directory.Exists(origPathDir))
                            {
                                System.IO.Directory.CreateDirectory(origPathDir);
                            }
                            System.IO.File.WriteAllText(origPath,
                                "--ORIGINAL SQL-TEMPLATE FROM CYVIVAN.CONNECT RESOURCE:" + Environment.NewLine + result.RawContent, System.Text.Encoding.UTF8);
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Could not save original template.", ex);
                        }
                    }
                    else
                    {
                        result.Path = virtualFile.RealPath;
                    }
                    // The group is the name of the directory two levels above the file, so in
                    // CourseDetails/LISSY/MSSQL/QUERY_01_CourseDetails.sql the group is
                    // CourseDetails. Templates not loaded from resources are flagged as custom.
                    result.RawTemplate = new SqlCommand
                    {
                        Name = match.Groups["name"].Value,
                        Group = virtualFile.Directory.ParentDirectory.ParentDirectory.Name,
                        Statement = result.RawContent,
                        Type = type,
                        SortIndex = StringHelper.ToInt(match.Groups["index"].Value),
                        IsVirtual = false,
                        IsCustom = !result.IsResourceFile

                    };
                    result.Key = GetKey(result.RawTemplate.Group, result.RawTemplate.Name, result.RawTemplate.Type);
                    if (result.RawTemplate.Group == "CourseDetails" &&
                        result.RawTemplate.Name == "CourseDetails")
                    {
                        // A custom (non-resource) CourseDetails file replaces any earlier derived
                        // container, while a resource file only creates one if none exists yet.
                        // The custom version therefore wins whatever order the files arrive in,
                        // and among several custom files the last one wins.
                        if (courseStatusContainer == null || !result.IsResourceFile)
                        {
                            courseStatusContainer = new SqlCommandContainer
                            {
                                IsResourceFile = true
                            };
                            try
                            {
                                // The status query is the CourseDetails SQL with columns removed
                                // by the helper. If that fails, the full statement is used
                                // instead, so a container is always produced.
                                courseStatusContainer.RawContent = SqlParserHelper.RemoveCourseDetailsColumns(result.RawContent, "COURSE_DETAILS");
                            }
                            catch (Exception ex)
                            {
                                log.Warn("SQL-Templates: Could not derive course status query from course details query. Falling back to using complete course details statement (which might be inefficient).", ex);
                                courseStatusContainer.RawContent = result.RawContent;
                            }
                            // The derived command is virtual and has no Path, so GetAllQueries
                            // leaves it out and SetCommand refuses to save it. It takes the
                            // command type of the CourseDetails file it came from.
                            courseStatusContainer.RawTemplate = new SqlCommand
                            {
                                Name = "CourseStatusDerived",
                                Group = "CourseStatus",
                                Statement = courseStatusContainer.RawContent,
                                Type = type,
                                SortIndex = 1,
                                IsVirtual = true,
                                IsCustom = result.RawTemplate.IsCustom
                            };
                            courseStatusContainer.Key = GetKey(courseStatusContainer.RawTemplate.Group, courseStatusContainer.RawTemplate.Name, courseStatusContainer.RawTemplate.Type);
                        }
                        //correct spelling if wrong:
                        if (result.RawTemplate.Statement.Contains("Hightlight") &&
                            virtualFile.IsFile())
                        {
                            // This rewrite is applied to the in-memory statement and also saved to
                            // the real file, so the file on disk is changed while it is being
                            // loaded. A failed save is only logged.
                            try
                            {
                                var correctContent = result.RawTemplate.Statement.Replace("Hightlight", "Highlight");
                                result.RawTemplate.Statement = correctContent;
                                System.IO.File.WriteAllText(virtualFile.RealPath, correctContent);
                            }
                            catch (Exception ex)
                            {
                                log.Warn("Could not save sql template to fix hightlight spelling mistake.", ex);
                            }
                        }
                    }
                    // These name checks run for every template, whatever its group and name.
                    if (result.RawTemplate.Name.IsIn(new string[] { "CourseFees", "CoursePaymentSchedules", "CourseOptionalItems" }) &&
                        result.RawTemplate.Statement.Contains("as Vat") &&
                         virtualFile.IsFile())
                    {
                        try
                        {
                            // Renames the "as Vat" column alias to "as TaxRateId" in memory and on
                            // disk, and only for real files, as with the spelling fix above.
                            var correctContent = result.RawTemplate.Statement.Replace("as Vat", "as TaxRateId");
                            result.RawTemplate.Statement = correctContent;
                            System.IO.File.WriteAllText(virtualFile.RealPath, correctContent);
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Could not save sql template to change VAT -> TaxRateId.", ex);
                        }
                    }
                    // Each matched file yields its container, even when the rewrites above failed.
                    yield return result;
                }
                else
                {
                    // The warning includes the expected regular expression to help whoever names
                    // the file.
                    log.Warn("Sql template file '" + virtualFile.Name + "' has wrong format. Filename should match: '" + SQL_FILENAME_PATTERN + "'");
                }
            }
            //always provide derived course status container:
            if (courseStatusContainer != null)
            {
                // Emitted once at most, after all file containers, and only if some
                // CourseDetails/CourseDetails template was seen.
                yield return courseStatusContainer;
            }
            SqlTemplatesLoaded.RaiseEvent(this, new EventArgs());
        }

        /// <summary>
        /// Compares in upper case, so "query" and "Query" both parse; null or unknown input yields
        /// Query and returns false.
        /// </summary>
        private static bool TryParseCommandType(string input, out SqlCommandType result)
        {
            switch (input?.ToUpper())
            {
                case SQL_QUERY_PATTERN:
                    result = SqlCommandType.Query;
                    return true;
                case SQL_VAR_PATTERN:
                    result = SqlCommandType.Variable;
                    return true;
                case SQL_PRESCRIPT_PATTERN:
                    result = SqlCommandType.Prescript;
                    return true;
                case SQL_POSTSCRIPT_PATTERN:
                    result = SqlCommandType.Postscript;
                    return true;
                case SQL_TRIGGER_PATTERN:
                    result = SqlCommandType.Trigger;
                    return true;
                default:
                    result = SqlCommandType.Query;
                    return false;
            }
        }

        /// <summary>
        /// Maps a command type back to its file name token; any value without a case throws
        /// NotSupportedException.
        /// </summary>
        private static string ToCommandType(SqlCommandType input)
        {
            switch (input)
            {
                case SqlCommandType.Query:
                    return SQL_QUERY_PATTERN;
                case SqlCommandType.Variable:
                    return SQL_VAR_PATTERN;
                case SqlCommandType.Prescript:
                    return SQL_PRESCRIPT_PATTERN;
                case SqlCommandType.Postscript:
                    return SQL_POSTSCRIPT_PATTERN;
                case SqlCommandType.Trigger:
                    return SQL_TRIGGER_PATTERN;
                default:
                    throw new NotSupportedException("Cannot parse command type from file name.");
            }
        }

        /// <summary>
        /// Adds exactly one trailing separator before the prefix test, so that with baseDir "C:\T"
        /// a path in "C:\T2\x" is not counted as inside. The test ignores case.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            var root = baseDir.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                       + System.IO.Path.DirectorySeparatorChar;
            return path.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Empties the inherited cache; nothing is reloaded here.
        /// </summary>
        public void Reset()
        {
            this.TemplateCache.Clear();
        }

        /// <summary>
        /// Returns the Variable-type templates of one group as name to statement text, by default
        /// for the group "Variables".
        /// </summary>
        public Dictionary<string, object> GetVariables(string statementGroup = "Variables")
        {
            return TemplateCache.All().Safe()
                                      .Where(x => x.RawTemplate.IsVariable && x.RawTemplate.Group == statementGroup)
                                      .ToDictionary(x => x.RawTemplate.Name, x => (object)x.RawTemplate.Statement);
        }

        /// <summary>
        /// Despite the name, this returns templates of every command type. All four branches skip
        /// containers without a template and skip virtual ones, such as the derived CourseStatus
        /// query. A null or empty group means all groups, and a null predicate means no extra
        /// filter.
        /// </summary>
        public List<SqlCommand> GetAllQueries(string statementGroup, Func<SqlCommand, bool> predicate = null)
        {
            if (!statementGroup.IsNullOrEmpty())
            {
                if (predicate != null)
                {
                    return TemplateCache.All()
                                              .Where(x => x.RawTemplate != null && !x.RawTemplate.IsVirtual &&
                                                          x.RawTemplate.Group == statementGroup && predicate(x.RawTemplate))
                                              .Select(x => x.RawTemplate)
                                              .ToList();
                }
                else
                {
                    return TemplateCache.All()
                                              .Where(x => x.RawTemplate != null && !x.RawTemplate.IsVirtual &&
                                                          x.RawTemplate.Group == statementGroup)
                                              .Select(x => x.RawTemplate)
                                              .ToList();
                }
            }
            else
            {
                if (predicate != null)
                {
                    return TemplateCache.All()
                                              .Where(y => y.RawTemplate != null && !y.RawTemplate.IsVirtual &&
                                                          predicate(y.RawTemplate))
                                              .Select(x => x.RawTemplate)
                                              .ToList();
                }
                else
                {
                    return TemplateCache.All()
                                              .Where(y => y.RawTemplate != null && !y.RawTemplate.IsVirtual)
                                              .Select(x => x.RawTemplate)
                                              .ToList();
                }
            }
        }

        /// <summary>
        /// Looks the template up by its exact key and throws KeyNotFoundException if it is missing.
        /// Unlike GetAllQueries, it can also return the virtual derived query.
        /// </summary>
        public SqlCommand GetQuery(string statementGroup, string statementName, SqlCommandType queryType = SqlCommandType.Query)
        {
            var key = GetKey(statementGroup, statementName, queryType);
            SqlCommandContainer result;
            if (TemplateCache.TryGetValue(key, out result))
            {
                return result.RawTemplate;
            }
            else
            {
                throw new KeyNotFoundException("Sql template with key '" + key + "' could not be found.");
            }
        }

        /// <summary>
        /// Fails with KeyNotFoundException when the key is not cached. Otherwise it hands the
        /// container's path to ArchiveFile with its final flag set to true, just as the delete
        /// branch of SetCommand does.
        /// </summary>
        public void DeleteCustomizedQuery(string statementGroup, string statementName, SqlCommandType queryType = SqlCommandType.Query)
        {
            var key = GetKey(statementGroup, statementName, queryType);
            SqlCommandContainer result;
            if (!TemplateCache.TryGetValue(key, out result))
            {
                throw new KeyNotFoundException("Sql template with key '" + key + "' could not be found!");
            }
            else
            {
                ArchiveFile(result.Path, "SqlTemplates", true);
            }
        }

        /// <summary>
        /// Group and name are always required; the statement is only required when not deleting.
        /// </summary>
        public void SetCommand(SqlCommand sqlCommand, DbChangeAction dbChangeAction = DbChangeAction.insert)
        {
            sqlCommand.ThrowIfNull();

            sqlCommand.Group.ThrowIfNullOrEmpty();
            sqlCommand.Name.ThrowIfNullOrEmpty();
            if (dbChangeAction != DbChangeAction.delete)
            {
                sqlCommand.Statement.ThrowIfNullOrEmpty();
            }
            // Virtual templates are derived at load time and have no file of their own, so they
            // are refused here.
            if (sqlCommand.IsVirtual)
            {
                throw new InvalidOperationException("Can not save virtual statement. (Edit base template , e.g. course details, instead.)");
            }
            // The command type is part of the key, so the same group and name with another type is
            // treated as a different template.
            var key = GetKey(sqlCommand.Group, sqlCommand.Name, sqlCommand.Type);
            SqlCommandContainer result;
            if (dbChangeAction == DbChangeAction.delete)
            {
                if (TemplateCache.TryGetValue(key, out result))
                {
                    ArchiveFile(result.Path, "SqlTemplates", true);
                    log.InfoFormat("Delete/Reset sql template {0}-{1} from {2}", result.RawTemplate.Group, result.RawTemplate.Statement, result.Path);
                    return;
                }
                else
                {
                    throw new KeyNotFoundException("Sql template with key '" + key + "' could not be found!");
                }
            }
            else if (TemplateCache.TryGetValue(key, out result))
            {
                //we assume we are updating the template here:
                ArchiveFile(result.Path, "SqlTemplates", false);
                // Overwrites the file the cached container came from, which for a resource
                // template is the absolute path worked out at load time.
                System.IO.File.WriteAllText(result.Path, sqlCommand.Statement, System.Text.Encoding.UTF8);
                log.InfoFormat("Update sql template {0}-{1} to {2}", result.RawTemplate.Group, result.RawTemplate.Statement, result.Path);
            }
            else
            {
                // An explicit positive SortIndex is kept as it is. Otherwise the index is one more
                // than the highest in the group, counting all command types, or 1 if the group is
                // empty; with indexes 1 and 3 present, the new one is 4.
                var existing = GetAllQueries(sqlCommand.Group);
                //we must create a new custom file in this case:
                var sortId = sqlCommand.SortIndex > 0
                    ? sqlCommand.SortIndex
                    : existing.IsNullOrEmpty()
                        ? 1 : existing.Max(x => x.SortIndex) + 1;
                // Writes the index with at least two digits, so a Query named MyName with index 4
                // becomes "QUERY_04_MyName.sql", while 123 stays "123".
                var fileName = $"{ToCommandType(sqlCommand.Type)}_{sortId.ToString("D2")}_{sqlCommand.Name}.sql";

                // An empty TemplateDir falls back to the current directory.
                var baseDir = System.IO.Path.GetFullPath(string.IsNullOrEmpty(TemplateFolder.TemplateDir) ? "." : TemplateFolder.TemplateDir);
                // Resolves the full path of the target folder, so that the check below sees any
                // ".." in the group.
                var dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir, sqlCommand.Group,
                                                 _config.TargetType == TargetSystemEnum.Privoria? "PRIVORIA" : "LISSY",
                                                 SqlDialect.IsOracle() ? "ORACLE" : "MSSQL"));
                var file = System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, fileName));
                // Rejects a group that resolves outside the base folder, such as "..\other", and a
                // name with a separator, such as "a\b". In the second case the file would land in
                // a subfolder, so its directory no longer equals dir.
                if (!IsInsideFolder(baseDir, dir) ||
                    !string.Equals(System.IO.Path.GetDirectoryName(file), dir, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Sql template group and name must denote a file inside the template folder.");
                }
                // Creates any missing folders in the chain and then writes the new file as UTF-8.
                dir = System.IO.Directory.CreateDirectory(dir).FullName;
                file = System.IO.Path.Combine(dir, fileName);
                System.IO.File.WriteAllText(file, sqlCommand.Statement, System.Text.Encoding.UTF8);
                log.InfoFormat("Saved new sql template {0}-{1} to {2}", sqlCommand.Group, sqlCommand.Statement, file);
            }
        }
    }
}

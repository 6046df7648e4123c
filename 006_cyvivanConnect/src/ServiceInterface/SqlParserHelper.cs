using System;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.ServiceInterface
{
    public static class SqlParserHelper
    {
        /// <summary>
        /// Removes the parts of a course details statement that only the details need, so that
        /// the rest gives the course status: every section between the comments /*NAME*/ and
        /// /*/NAME*/ (NAME e.g. COURSE_DETAILS), markers included. A statement without such a
        /// section cannot be reduced and throws.
        /// </summary>
        public static string RemoveCourseDetailsColumns(string sql, string sectionName)
        {
            var name = Regex.Escape(sectionName);
            var section = new Regex(@"/\*\s*" + name + @"\s*\*/.*?/\*\s*/\s*" + name + @"\s*\*/", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!section.IsMatch(sql ?? string.Empty))
                throw new InvalidOperationException($"The statement has no section /*{sectionName}*/ ... /*/{sectionName}*/.");
            return section.Replace(sql, " ");
        }
    }
}

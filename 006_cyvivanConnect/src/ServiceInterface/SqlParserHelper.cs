using System;
using System.Text.RegularExpressions;

namespace cyvivan.Connect.ServiceInterface
{
    public static class SqlParserHelper
    {
        /// <summary>
        /// The statement without the parts that only the course details need: each part between a
        /// pair of /*&lt;marker&gt;*/ comments (e.g. /*COURSE_DETAILS*/ ... /*COURSE_DETAILS*/) is cut out.
        /// Throws when the statement marks no such part.
        /// </summary>
        public static string RemoveCourseDetailsColumns(string sql, string marker)
        {
            var tag = @"/\*\s*" + Regex.Escape(marker) + @"\s*\*/";
            var regex = new Regex(tag + ".*?" + tag, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (!regex.IsMatch(sql ?? ""))
                throw new ArgumentException($"The statement marks no {marker} columns.");
            return regex.Replace(sql, "");
        }
    }
}

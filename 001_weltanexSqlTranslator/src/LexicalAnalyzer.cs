/*
 * Turns a SqlBase statement into a flat list of TreeNode tokens by matching one anchored regular
 * expression again and again from the current position. Each match succeeds through exactly one
 * named group. Whitespace and comments are discarded. Words are sorted into keywords, system
 * keywords or identifiers by two case-insensitive sets, and every other group maps straight to a
 * token type. A character that no alternative accepts stops the scan with a FormatException giving
 * its position.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace weltanex.Common
{
    /// <summary>
    /// Splits SqlBase SQL into tokens, each a TreeNode of its kind: keyword, ident (a name, dotted
    /// parts included), funcname (@NAME), datetime (system keyword), literal, host variable
    /// (:name), operator or punctuation. Comments are dropped.
    /// </summary>
    public class LexicalAnalyzer
    {
        /// <summary>Month abbreviations of date literals; the index is the month number.</summary>
        public static readonly string[] months = { "", "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

        /// <summary>
        /// A word in this set always becomes a keyword token, upper-cased, so it can never be read
        /// as a plain identifier; a column named LEFT, for instance, comes out as the keyword LEFT.
        /// </summary>
        static readonly HashSet<string> keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ALL", "AND", "AS", "ASC", "BETWEEN", "BY", "CURRENT", "DELETE", "DESC", "DISTINCT", "EXISTS", "FROM",
            "GROUP", "HAVING", "IN", "INNER", "INSERT", "INTO", "IS", "JOIN", "LEFT", "LIKE", "NOT", "ON", "OR",
            "ORDER", "OUTER", "RIGHT", "SELECT", "SET", "UNION", "UPDATE", "VALUES", "WHERE"
        };

        /// <summary>
        /// These become datetime tokens, NULL and USER included; the dotted SYSDBSEQUENCE names
        /// match because the word group takes dotted parts as a single word.
        /// </summary>
        static readonly HashSet<string> systemKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NULL", "USER", "SYSDATE", "SYSTIME", "SYSDATETIME", "SYSTIMEZONE", "SYSDBTRANSID",
            "SYSDBSEQUENCE.CURRVAL", "SYSDBSEQUENCE.NEXTVAL"
        };

        /// <summary>
        /// A name is either double-quoted, holding any characters but a quote, or starts with a
        /// letter, _, # or $ followed by word characters, # or $.
        /// </summary>
        const string Name = @"(?:""[^""]*""|[A-Za-z_#$][\w#$]*)";

        static readonly Regex token = new Regex(
            @"\G(?:(?<skip>\s+|/\*.*?\*/|--[^\n]*)" +
            @"|(?<oj>\(\s*\+\s*\))" +
            @"|(?<string>'(?:[^']|'')*')" +
            @"|(?<const>\d+\.\d+)" +
            @"|(?<integer>\d+)" +
            @"|(?<host>:(?:\d+|" + Name + "))" +
            @"|(?<func>@\w+)" +
            @"|(?<word>" + Name + @"(?:\." + Name + @")*(?:\.\*)?)" +
            @"|(?<flags><>|!=|\^=|<=|>=|=|<|>)" +
            @"|(?<concatenate>\|\|)" +
            @"|(?<arithop>[-+*/])" +
            @"|(?<lparen>\()|(?<rparen>\))|(?<comma>,))",
            RegexOptions.Singleline);

        /// <summary>Whether the word is reserved (a keyword or a system keyword).</summary>
        public static bool IsKeyword(string word)
        {
            return keywords.Contains(word) || systemKeywords.Contains(word);
        }

        public List<TreeNode> Analyze(string sql)
        {
            List<TreeNode> tokens = new List<TreeNode>();
            int pos = 0;
            // Every alternative consumes at least one character, so pos always advances and the
            // loop ends.
            while (pos < sql.Length)
            {
                Match m = token.Match(sql, pos);
                if (!m.Success)
                    throw new FormatException("Unexpected character '" + sql[pos] + "' at position " + pos);
                pos += m.Length;

                if (m.Groups["skip"].Success)
                    continue;
                else if (m.Groups["word"].Success)
                {
                    string word = m.Value;
                    // The set lookups ignore case, so "select" is stored as SELECT, while
                    // identifiers keep the case they were written in.
                    if (keywords.Contains(word))
                        tokens.Add(new TreeNode(Tokens.keyword, word.ToUpper()));
                    else if (systemKeywords.Contains(word))
                        tokens.Add(new TreeNode(Tokens.datetime, word.ToUpper()));
                    else
                        tokens.Add(new TreeNode(Tokens.ident, word));
                }
                else
                {
                    // One group succeeds per match and word and skip were handled above, so comma
                    // is the only case left at the end of the chain.
                    Tokens type = m.Groups["oj"].Success ? Tokens.oj :
                                  m.Groups["string"].Success ? Tokens.@string :
                                  m.Groups["const"].Success ? Tokens.@const :
                                  m.Groups["integer"].Success ? Tokens.@integer :
                                  m.Groups["host"].Success ? Tokens.hostvariable :
                                  m.Groups["func"].Success ? Tokens.funcname :
                                  m.Groups["flags"].Success ? Tokens.flags :
                                  m.Groups["concatenate"].Success ? Tokens.concatenate :
                                  m.Groups["arithop"].Success ? Tokens.arithop :
                                  m.Groups["lparen"].Success ? Tokens.lparen :
                                  m.Groups["rparen"].Success ? Tokens.rparen : Tokens.comma;
                    tokens.Add(new TreeNode(type, m.Value));
                }
            }
            return tokens;
        }
    }
}

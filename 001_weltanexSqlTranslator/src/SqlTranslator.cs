/*
 * Rewrites a SqlBase SQL statement into SQL Server or Oracle syntax. The statement is parsed into
 * a tree, a recursive pre-order walk for the chosen target changes that tree in place, and the
 * tree is printed back to text. The public TranslateSql overloads all end in the four-argument
 * one, which filters trivial cases, checks that the parse reproduces the input, picks the table
 * owner and hands off to __TranslateSql. The walks share the instance fields owner, aliases,
 * aliasCount and dbBrand, and nothing here resets aliases or aliasCount. Nodes whose NodeInfo is
 * "SKIP" are neither rewritten nor descended into.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using weltanex.Common;

namespace weltanex.SqlTranslator
{
    /// <summary>
    /// Translation state lives in the instance fields below, so reusing one instance means the
    /// alias map and alias counters from earlier statements are still present for the next
    /// statement.
    /// </summary>
    public class SqlTranslator
    {
        /// <summary>
        /// Function-name mapper: every function rewrite below calls TranslateFunction with the
        /// target brand and the source name and stores the returned name in the node.
        /// </summary>
        FunctionTranslator ft = new FunctionTranslator();
        /// <summary>
        /// Schema that replaces the "sysadm." prefix. TranslateSql sets it only when an owner is
        /// passed or the target is SQL Server ("dbo"). For an Oracle target without an owner it
        /// keeps the value left by the previous call on this instance, which may be "dbo" from an
        /// earlier SQL Server translation; while it is empty, the Oracle walk just drops "sysadm.".
        /// </summary>
        string owner = string.Empty;
        /// <summary>
        /// Maps alias to full table name. The last table seen under an alias wins (Add would join
        /// repeated keys with commas).
        /// </summary>
        NameValueCollection aliases = new NameValueCollection();
        /// <summary>
        /// Counts how often GenerateAlias has seen each select-item text: the first use stores 1
        /// and each repeat increments it to give the numeric suffix.
        /// </summary>
        Dictionary<string, int> aliasCount = new Dictionary<string, int>();
        /// <summary>
        /// Source brand of the statement being translated, stored by __TranslateSql; both LIKE
        /// rewrites compare it with DatabaseBrand.Informix.
        /// </summary>
        DatabaseBrand dbBrand;

        /// <summary>
        /// Shortcut for the common case: SqlBase to SQL Server with no explicit owner, so the owner
        /// becomes "dbo".
        /// </summary>
        public string TranslateSql(string sourceSql)
        {
            return TranslateSql(DatabaseBrand.SqlBase, DatabaseBrand.SqlServer, sourceSql, "");
        }

        /// <summary>
        /// Passes an empty owner, which the main overload treats as "not given": SQL Server then
        /// gets "dbo" and other targets keep the current owner field.
        /// </summary>
        public string TranslateSql(DatabaseBrand sourceDB, DatabaseBrand targetDB, string sourceSql)
        {            
            return TranslateSql(sourceDB, targetDB, sourceSql,"");
        }

        /// <summary>
        /// The order of steps matters. The cheap exits (same brand, unsupported source, skip
        /// marker) come before parsing. The round-trip check runs before any rewrite, so a lossy
        /// parse is caught on untouched input. The owner is set just before the walk that reads it.
        /// </summary>
        public string TranslateSql(DatabaseBrand sourceDB, DatabaseBrand targetDB, string sourceSql, string tableOwner)
        {
            // Equal brands need no rewrite, so the text is returned as is, skip marker included,
            // because the marker check below is not reached.
            if (sourceDB == targetDB)
            {
                return sourceSql;
            }

            // Relies on enum order: any brand whose underlying value is greater than SqlBase is
            // refused as a source. This exception is thrown directly and is not routed through
            // Settings.OnParseError.
            if (sourceDB > DatabaseBrand.SqlBase)
            {
                throw new NotSupportedException("Only SqlBase is supported as source database");
            }

            // Opt-out marker: a statement containing it is returned unparsed and untranslated,
            // with every occurrence of the marker removed, since Replace removes all of them.
            if (sourceSql.Contains("/*--SKIP_TRANSLATION--*/"))
            {
                return sourceSql.Replace("/*--SKIP_TRANSLATION--*/", string.Empty);
            }

            SyntacticAnalyzer sa = new SyntacticAnalyzer();
            Tree sourceTree = null;
            // A parse failure is handled according to Settings.OnParseError: ReturnInputSql gives
            // back the original text and ThrowException rethrows the parser's exception.
            try
            {
                sourceTree = sa.Parse(sourceDB, sourceSql);
            }
            catch (Exception ex)
            {
                if (Settings.OnParseError == ParseErrorAction.ReturnInputSql)
                {
                    return sourceSql;
                }
                else if (Settings.OnParseError == ParseErrorAction.ThrowException)
                {
                    throw ex;
                }
            }

            // Round-trip check, skipped only when OnParseError is None. Both the input and the
            // printed tree lose CR, LF, spaces and tabs and are lowercased. For example "SELECT
            // a\r\nFROM t" and a tree printing "select a from t" both become "selectafromt". Any
            // difference means the parser dropped or altered something, so a translation would
            // silently change the statement.
            if (Settings.OnParseError != ParseErrorAction.None)
            {
                string s1 = sourceSql.Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("\t", "").ToLower();
                string s2 = sourceTree.root.ToString().Replace("\r", "").Replace("\n", "").Replace(" ", "").Replace("\t", "").ToLower();
                if (s1 != s2)
                {
                    // On a mismatch, ReturnInputSql returns the input; every other non-None
                    // setting, ThrowException included, raises a generic Exception that carries
                    // the statement text.
                    if (Settings.OnParseError == ParseErrorAction.ReturnInputSql)
                    {
                        return sourceSql;
                    }
                    throw new Exception("Parse error for statement:\r\n" + sourceSql);
                }
            }

            // An explicit owner always wins; otherwise SQL Server targets get "dbo" and the owner
            // field is left as it was for other targets.
            if (tableOwner != "")
            {
                owner = tableOwner;
            }
            else if (targetDB == DatabaseBrand.SqlServer)
            {
                owner = "dbo";
            }

            // The original text travels along so that __TranslateSql can return it if a rewrite
            // fails under ReturnInputSql.
            return __TranslateSql(sourceDB, targetDB, sourceTree, sourceSql);
        }        

        /// <summary>
        /// Finds the table node in tables that a column belongs to, or returns null. Literals and
        /// host variables yield null at once. A qualified name supplies the table or alias before
        /// its last dot; an unqualified one is looked up in Settings.DbStructure, and the method
        /// throws when there is no DbStructure. Each candidate name is tested against every table's
        /// NodeInfo and against its first child, the alias. TranslateOuterJoins and the
        /// date-literal handling call it.
        /// </summary>
        TreeNode GetTable(TreeNode columnNode, TreeNodeCollection tables)
        {
            if ((columnNode.NodeType == Tokens.@const) ||          // If the column is a constant,
                (columnNode.NodeType == Tokens.@integer) ||        // an integer,
                (columnNode.NodeType == Tokens.@string) ||         // a string
                (columnNode.NodeType == Tokens.hostvariable))      // or a host variable
                return null;                                       // don't bother to obtain the table

            string columnName = columnNode.NodeValue.ToUpper();
            // With two or more dots, the first segment is dropped. For example, "SYSADM.EMP.NAME"
            // (dots at positions 6 and 10) becomes "EMP.NAME", which leaves a table-or-alias part
            // and a column part.
            if (columnName.IndexOf('.') != columnName.LastIndexOf('.'))
                columnName = columnName.Remove(0, columnName.IndexOf('.') + 1);

            string tableName;

            // Qualified column: the table is everything before the last dot. For example, "E.NAME"
            // gives "E", which can match an alias child as well as a table.
            if (columnName.IndexOf('.') != -1)
                tableName = columnName.Substring(0, columnName.LastIndexOf('.'));
            else if (Settings.DbStructure != null)
                tableName = Settings.DbStructure[columnName.Replace("[", "").Replace("]", "")];
            else
                throw new NotSupportedException("Joins without specifying the table names are not supported");

            // Candidates are tried in their listed order and the whole table list is scanned for
            // each, so the first candidate that matches any table decides.
            string[] possibleTables = tableName.Split(new char[] { ',' });
            foreach (string s in possibleTables)
            {
                foreach (TreeNode table in tables)
                {
                    // The comparison uses the table node's NodeInfo, not its NodeValue. Both it
                    // and the alias are uppercased to meet the already uppercase candidate, so the
                    // match ignores case.
                    if (s == table.NodeInfo.ToUpper())
                        return table;
                    else if (table.children.Count > 0 &&
                             s == table.children[0].NodeValue.ToUpper())
                        return table;
                }
            }

            // No match: callers treat null as "table unknown". In TranslateOuterJoins two nulls
            // compare equal, so a condition whose sides both resolve to null is not made into a
            // join.
            return null;
        }

        /// <summary>
        /// Runs the target-specific walk over the parsed tree and prints the result. targetTree is
        /// the same object as sourceTree, so the walk changes the parse tree in place. Some
        /// rewrites replace targetTree.root with a single generated command, and printing starts
        /// from whatever root is current afterwards.
        /// </summary>
        string __TranslateSql(DatabaseBrand sourceDB, DatabaseBrand targetDB, Tree sourceTree, string sourceSql)
        {
            Tree targetTree = sourceTree;
            // Recorded so the recursive walks can test the source brand without passing it down
            // through every call.
            this.dbBrand = sourceDB;

            try
            {
                // TranslateSql has already refused sources above SqlBase. A target other than SQL
                // Server or Oracle gets no walk at all, so the parsed tree is printed unchanged.
                if (sourceDB <= DatabaseBrand.SqlBase &&
                    targetDB == DatabaseBrand.SqlServer)
                {
                    // The tree root is passed both as the scope root and as the first node to
                    // visit; the walk narrows the scope root to each select node it enters.
                    TransformTreeSqlBase_MsSql(ref targetTree, targetTree.root, targetTree.root);
                }
                else if (sourceDB <= DatabaseBrand.SqlBase &&
                    targetDB == DatabaseBrand.Oracle)
                {
                    TransformTreeSqlBase_Oracle(ref targetTree, targetTree.root, targetTree.root);
                }
            }
            catch (Exception ex)
            {
                // Rewrites throw NotSupportedException for constructs they cannot express.
                // ReturnInputSql turns that into the original text and ThrowException rethrows.
                // With any other setting the exception is dropped and the tree is printed in
                // whatever state the walk left it.
                if (Settings.OnParseError == ParseErrorAction.ReturnInputSql)
                {
                    return sourceSql;
                }
                else if (Settings.OnParseError == ParseErrorAction.ThrowException)
                {
                    throw ex;
                }
            }

            // return converted statement
            return Tree.Traverse(targetTree.root);
        }

        /// <summary>
        /// SQL Server walk, in pre-order: the node's own case runs first, then each child is
        /// visited by index, re-reading children.Count every time. Children that the case inserts
        /// or appends are therefore walked too, but a node put into the parent's current slot in
        /// place of this one is not. root is a by-value parameter, so narrowing it to a select
        /// affects only this subtree. Cases often read earlier siblings that are already rewritten
        /// and later ones that are not yet.
        /// </summary>
        private void TransformTreeSqlBase_MsSql(ref Tree targetTree, TreeNode root, TreeNode node)
        {
            if (node.NodeType == Tokens.select)
            {
                // FindParent and FindNode calls below are scoped to the innermost select, so a
                // subquery is handled against its own clauses.
                root = node;
            }

            // SKIP stops both the rewrite and the descent. Cases set it on nodes whose subtree is
            // already in final form, such as translated function calls and generated clauses.
            if (node.NodeInfo != "SKIP")
            {
                switch (node.NodeType)
                {
                    case Tokens.tableref:
                        // The prefix test ignores case, while the removal just cuts the seven
                        // prefix characters. For example, "sysadm.orders" becomes "dbo.orders". A
                        // name the lexer reports as a keyword is double-quoted before the owner is
                        // added, so "sysadm.ORDER" would become dbo."ORDER" if IsKeyword says so.
                        if (node.NodeValue.ToLower().StartsWith("sysadm."))
                        {
                            // remove sysadm schema
                            node.NodeValue = node.NodeValue.Remove(0, "sysadm.".Length);
                            // escape reserved words
                            if (LexicalAnalyzer.IsKeyword(node.NodeValue))
                            {
                                node.NodeValue = "\"" + node.NodeValue + "\"";
                            }
                            // change sysadm to database table owner
                            node.NodeValue = owner + "." + node.NodeValue;
                        }

                        // The alias, the first child, is registered with the table name after
                        // owner substitution but before the SYSCOLUMNS rename and casing, so alias
                        // "e" maps to "dbo.emp". The colref rewrite for DELETE and UPDATE reads
                        // this map. A parameterless NameValueCollection compares keys
                        // case-insensitively, so the lowercased lookup there still finds an alias
                        // written in capitals.
                        if (node.children.Count > 0)
                        {
                            // save table names with aliases
                            aliases[node.children[0].NodeValue] = node.NodeValue;
                        }

                        // The whole name is uppercased before the rename, so "dbo.syscolumns"
                        // becomes "DBO.SYSCOLUMNSVIEW"; the Casing setting may change the case
                        // again just after.
                        if (node.NodeValue.ToUpper().EndsWith("SYSCOLUMNS"))
                        {
                            node.NodeValue = node.NodeValue.ToUpper().Replace("SYSCOLUMNS", "SYSCOLUMNSVIEW");
                        }

                        // Casing runs last here, so it also covers the owner prefix and any quotes
                        // added above.
                        if (Settings.Casing != Casing.None)
                        {
                            node.NodeValue = (Settings.Casing == Casing.Lower ? node.NodeValue.ToLower() : node.NodeValue.ToUpper());
                        }
                        break;

                    // measureunit names get the same sysadm-to-owner and keyword-quoting treatment
                    // as table names, without alias registration or the SYSCOLUMNS rename.
                    case Tokens.measureunit:
                        if (node.NodeValue.ToLower().StartsWith("sysadm."))
                        {
                            // remove sysadm schema
                            node.NodeValue = node.NodeValue.Remove(0, "sysadm.".Length);
                            // escape reserved words
                            if (LexicalAnalyzer.IsKeyword(node.NodeValue))
                            {
                                node.NodeValue = "\"" + node.NodeValue + "\"";
                            }
                            // change sysadm to database table owner
                            node.NodeValue = owner + "." + node.NodeValue;
                        }

                        if (Settings.Casing != Casing.None)
                        {
                            node.NodeValue = (Settings.Casing == Casing.Lower ? node.NodeValue.ToLower() : node.NodeValue.ToUpper());
                        }
                        break;
											
                    case Tokens.funcname:
                    {
                        // Function names are matched in upper case. Each branch either reshapes
                        // the call into other SQL or renames it through ft. Branches that set SKIP
                        // keep the rest of the walk out of the arguments; the others let the
                        // recursion translate them.
                        switch (node.NodeValue.ToUpper())
                        {
                            // Thrown here and handled by the OnParseError policy in
                            // __TranslateSql.
                            case "@MEDIAN":
                                // median function
                                throw new NotSupportedException("Function " + "@MEDIAN" + " is not supported by SqlTranslator");
                                
                            // Turns @CHOOSE(n, a, b, c) into a CASE expression. For a call laid
                            // out as ( n , a , b , c ), the node is renamed and the first child
                            // dropped, the selector n is detached, and each comma-expression pair
                            // is reshaped into WHEN n op k THEN expr, with k counting from 0. The
                            // same selector node object is inserted under every WHEN.
                            case "@CHOOSE":
                                // @CHOOSE(number, expression1, expression2, ...)
                                // Returns the contents of the expression list indicated by number
                                // "number" must be 0, 1, 2...
                                node.NodeValue = "CASE";
                                node.RemoveChild(0);

                                TreeNode firstChild = node.children[0];
                                node.RemoveChild(0);
                                int intCounter = 0;
                                int intCounter2 = 0;
                                string s = string.Empty;
                                // What remains alternates comma and expression and ends with one
                                // more child, so half the count, rounded down, is the number of
                                // expressions. For example ", a , b , c )" has seven children and
                                // gives 3.
                                int parmCount = node.children.Count / 2;

                                TreeNode tn = node.children[intCounter];

                                // Trace for three expressions: a becomes WHEN n <= 0 THEN a, b
                                // becomes WHEN n = 1 THEN b, and c becomes WHEN n >= 2 THEN c. The
                                // loop stops at the first child that is not a comma; that child is
                                // removed and END is appended.
                                while (tn.NodeType == Tokens.comma)
                                {
                                    // Removing the comma shifts the next expression into index
                                    // intCounter, and intCounter then advances past it, so the
                                    // index always points at the next separator.
                                    node.RemoveChild(tn);
                                    tn = node.children[intCounter];                                    

                                    tn.children.Insert(new TreeNode(Tokens.keyword, "WHEN"), 0);
                                    tn.children.Insert(firstChild, 1);

                                    // The first branch uses <= and the last >=, so a selector
                                    // below 0 picks the first expression and one past the end
                                    // picks the last, instead of falling through a CASE with no
                                    // ELSE to NULL.
                                    if (intCounter2 == 0)
                                    {
                                        s = "<=";
                                    }
                                    else if (intCounter2 == parmCount - 1)
                                    {
                                        s = ">=";
                                    }
                                    else
                                    {
                                        s = "=";
                                    }

                                    tn.children.Insert(new TreeNode(Tokens.flags, s), 2);
                                    tn.children.Insert(new TreeNode(Tokens.@integer, intCounter2.ToString()), 3);
                                    tn.children.Insert(new TreeNode(Tokens.keyword, "THEN"), 4);

                                    intCounter++;
                                    intCounter2++;

                                    tn = node.children[intCounter];
                                }

                                node.RemoveChild(intCounter);
                                node.AddChild(new TreeNode(Tokens.keyword, "END"));
                                
                                break;
                            
                            // Turns @DECODE(x, s1, r1, ..., default) into CASE. If the call's text
                            // contains "NULL" anywhere (a case-sensitive substring test), a
                            // searched CASE is built with x repeated in every WHEN, since a simple
                            // CASE cannot match NULL. Otherwise x stays as the first child and the
                            // output is a simple CASE x WHEN s THEN r form.
                            case "@DECODE":
                                // @DECODE(expression, search, result, ...) 
                                // Returns the result of the first match in a search list. (Returns CASE statement)

                                TreeNode arrayElement = node.children[1];

                                // Two traced examples: @DECODE(x, 1, 'a', 'z') gives CASE x WHEN 1
                                // THEN 'a' ELSE 'z' END, and @DECODE(x, 1, 'a', NULL, 'b') gives
                                // CASE WHEN x = 1 THEN 'a' WHEN x IS NULL THEN 'b' END.
                                bool arrayCanBeNull = false;
                                if (node.ToString().Contains("NULL"))
                                {
                                    arrayCanBeNull = true;
                                }

                                node.NodeValue = "CASE";
                                node.RemoveChild(0);

                                TreeNode tnSeparator = node.children[1];

                                // Each pass consumes a comma and a search value. If another comma
                                // follows, the next value is its result and a WHEN branch is
                                // built. Otherwise the lone value is the default, and the child
                                // after it is removed with it. New branches are appended after the
                                // unread arguments, so children[1] is the next separator, the
                                // closing parenthesis, or, after a default, the first built
                                // branch, which ends the loop.
                                while (tnSeparator.NodeType == Tokens.comma)
                                {
                                    node.RemoveChild(tnSeparator);
                                    TreeNode tnSearch = node.children[1];
                                    node.RemoveChild(tnSearch);

                                    TreeNode tnCase;
                                    if (node.children[1].NodeType == Tokens.comma)
                                    {
                                        node.RemoveChild(node.children[1]);
                                        TreeNode tnResult = node.children[1];
                                        node.RemoveChild(tnResult);

                                        // WHEN [ARRAY IS|=] SEARCH THEN RESULT
                                        tnCase = new TreeNode(Tokens.repeat);
                                        tnCase.AddChild(new TreeNode(Tokens.keyword, "WHEN"));
                                        if (arrayCanBeNull)
                                        {
                                            tnCase.AddChild(arrayElement);

                                            // if the search is NULL it must be "IS NULL" not "= NULL"
                                            if (tnSearch.ToString().Contains("NULL"))
                                            {
                                                tnCase.AddChild(new TreeNode(Tokens.keyword, "IS"));
                                            }
                                            else
                                            {
                                                tnCase.AddChild(new TreeNode(Tokens.keyword, "="));
                                            }
                                        }
                                        tnCase.AddChild(tnSearch);
                                        tnCase.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                        tnCase.AddChild(tnResult);
                                    }
                                    else
                                    {
                                        // ELSE RESULT
                                        node.RemoveChild(node.children[1]);
                                        tnCase = new TreeNode(Tokens.repeat);
                                        tnCase.AddChild(new TreeNode(Tokens.keyword, "ELSE"));
                                        tnCase.AddChild(tnSearch);
                                    }

                                    node.AddChild(tnCase);

                                    tnSeparator = node.children[1];
                                }

                                // This case is reached when the call had no default: the closing
                                // parenthesis still sits at index 1 and is removed.
                                if (tnSeparator.NodeType == Tokens.rparen)
                                {
                                    node.RemoveChild(1);
                                }

                                node.AddChild(new TreeNode(Tokens.keyword, "END"));

                                // In the searched form, x already appears inside each WHEN, so the
                                // leading x at index 0 is removed; in the simple form it stays as
                                // the CASE operand.
                                if (arrayCanBeNull)
                                {
                                    // the expression is part of each WHEN condition
                                    node.RemoveChild(0);
                                }
                                break;

                            // Handles the three-argument form. After the first child is dropped,
                            // the condition, the true result and the false result sit at positions
                            // 0, 2 and 4. The five children after the condition are removed, and
                            // the condition is then replaced by the WHEN and ELSE branches.
                            case "@IF":
                                // @IF(expression, result1, result2, ..., value) 
                                // Returns the first result if expression is true, the second result if the second expression
                                // is true, and so on. If no expressions are true, returns value.

                                node.NodeValue = "CASE";
                                node.NodeType = Tokens.repeat;
                                node.RemoveChild(0);
                                TreeNode expr1 = node.children[0];
                                TreeNode result1 = node.children[2];
                                TreeNode last = node.children[4];

                                int j;
                                for (j = 1; j <= 5; j++)
                                {
                                    node.RemoveChild(1);
                                }                                

                                // A condition whose only child is an @ISNA call is already a
                                // boolean test. Setting NodeInfo "CASE WHEN" on that child tells
                                // the @ISNA branch, which the recursion reaches later inside this
                                // CASE, to emit a bare predicate instead of its own 1/0 CASE. The
                                // single-child rule matters because that branch appends the
                                // predicate at the end of its parent.
                                if (expr1.children.Count == 1 && expr1.ToString().Contains("@ISNA"))
                                {
                                    expr1.children[0].NodeInfo = "CASE WHEN";
                                    node.RemoveChild(0);
                                    
                                    TreeNode whenExpr = new TreeNode(Tokens.keyword, "WHEN");
                                    whenExpr.AddChild(expr1);
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                    whenExpr.AddChild(result1);
                                    node.AddChild(whenExpr);

                                    TreeNode elseExpr = new TreeNode(Tokens.keyword, "ELSE");
                                    elseExpr.AddChild(last);
                                    node.AddChild(elseExpr);
                                }
                                else
                                {
                                    // an expression that is NULL or 0 is false: "WHEN <expression> IS NULL
                                    //                                             OR <expression> = 0"
                                    TreeNode whenExpr = new TreeNode(Tokens.keyword, "WHEN");
                                    // Example: @IF(x, 'y', 'n') becomes CASE WHEN x IS NULL OR x =
                                    // 0 THEN 'n' ELSE 'y' END. The results are swapped because the
                                    // WHEN tests for false, and the same condition node object is
                                    // placed twice.
                                    node.RemoveChild(0);
                                
                                    whenExpr.AddChild(expr1);
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "IS NULL"));
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "OR"));
                                    whenExpr.AddChild(expr1);
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "="));
                                    whenExpr.AddChild(new TreeNode(Tokens.@integer, "0"));
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                    whenExpr.AddChild(last);
                                    node.AddChild(whenExpr);

                                    TreeNode elseExpr = new TreeNode(Tokens.keyword, "ELSE");
                                    elseExpr.AddChild(result1);
                                    node.AddChild(elseExpr);
                                }

                                node.AddChild(new TreeNode(Tokens.keyword, "END"));
                                break;

                            case "@ISNA":
                                // @ISNA(expression) Returns a TRUE value if the expression has no value; otherwise returns
                                // a FALSE value.

                                TreeNode parentConcat = targetTree.FindParent(root, node);
                                // childConcat is the first repeat node under the call, taken as
                                // its argument; parentConcat is the call's parent within the
                                // current select.
                                TreeNode childConcat = targetTree.FindNode(node, Tokens.repeat);

                                // Standalone use: the call is swapped, in its parent's slot, for
                                // CASE WHEN arg IS NULL OR arg = '' THEN 1 ELSE 0 END, so it
                                // yields a number wherever it appears. The NULL node is typed
                                // datetime, and the datetime case has no branch for "NULL". The
                                // replacement sits in a slot the parent's loop has already passed,
                                // so its '' literal is not visited and is not turned into NULL.
                                if (node.NodeInfo != "CASE WHEN")
                                {
                                    TreeNode t = new TreeNode(Tokens.repeat);
                                    t.AddChild(new TreeNode(Tokens.keyword, "CASE"));
                                    t.AddChild(new TreeNode(Tokens.keyword, "WHEN"));
                                    t.AddChild(childConcat);
                                    t.AddChild(new TreeNode(Tokens.keyword, "IS"));
                                    t.AddChild(new TreeNode(Tokens.datetime, "NULL"));
                                    t.AddChild(new TreeNode(Tokens.keyword, "OR"));
                                    t.AddChild(childConcat);
                                    t.AddChild(new TreeNode(Tokens.flags, "="));
                                    t.AddChild(new TreeNode(Tokens.@string, "''"));
                                    t.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                    t.AddChild(new TreeNode(Tokens.@integer, "1"));
                                    t.AddChild(new TreeNode(Tokens.keyword, "ELSE"));
                                    t.AddChild(new TreeNode(Tokens.@integer, "0"));
                                    t.AddChild(new TreeNode(Tokens.keyword, "END"));
                                    parentConcat.children[parentConcat.children.IndexOf(node)] = t;
                                }
                                else
                                {
                                    // remove @ISNA function and check for null or empty string instead
                                    parentConcat.RemoveChild(node);
                                    // Inside an @IF condition, the call is replaced by the bare
                                    // predicate arg IS NULL OR arg = ''. The predicate is appended
                                    // to the parent, and because the parent holds only this call,
                                    // appending keeps its position.
                                    parentConcat.AddChild(childConcat);
                                    parentConcat.AddChild(new TreeNode(Tokens.keyword, "IS"));
                                    parentConcat.AddChild(new TreeNode(Tokens.datetime, "NULL"));
                                    parentConcat.AddChild(new TreeNode(Tokens.keyword, "OR"));
                                    parentConcat.AddChild(childConcat);
                                    parentConcat.AddChild(new TreeNode(Tokens.flags, "="));
                                    parentConcat.AddChild(new TreeNode(Tokens.@string, "''"));
                                }
                                break;

                            // After the rename, "+ 1" is appended under child 5. With children
                            // laid out as ( a , b , c ), that child is the third argument, so the
                            // value passed on is one higher.
                            case "@FIND":
                            {
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.SqlServer, node.NodeValue);
                                if (node.children.Count > 5)
                                {
                                    TreeNode child = node.children[5];
                                    child.AddChild(new TreeNode(Tokens.repeat, "+ 1"));
                                }

                                break;
                            }

                            // Same one-up adjustment for child 3, the second argument in ( a , b
                            // ... ). SKIP is not set, so the arguments are still walked
                            // afterwards.
                            case "@MID":
                            case "@REPLACE":
                            case "@SUBSTRING":
                            {
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.SqlServer, node.NodeValue);
                                if (node.children.Count > 3)
                                {
                                    TreeNode child = node.children[3];
                                    child.AddChild(new TreeNode(Tokens.repeat, "+ 1"));
                                }                                

                                break;
                            }

                            // Renamed and marked SKIP, so the arguments are not rewritten later in
                            // this walk.
                            case "@SCAN":
                            {
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.SqlServer, node.NodeValue);
                                node.NodeInfo = "SKIP";

                                // switch children and do CHARINDEX()-1
                                if (node.children.Count >= 4)
                                {
                                    // Exchanges children 1 and 3, the first two arguments in ( a ,
                                    // b ... ), by building a new node from each original.
                                    TreeNode child = new TreeNode(node.children[1], "dummy");
                                    node.children[1] = new TreeNode(node.children[3],"dummy");
                                    node.children[3] = child;
                                }
                                
                                // Appended as the call's last children, so "- 1" follows the
                                // argument list and the printed result is one lower than the
                                // function's value.
                                node.AddChild(new TreeNode(Tokens.arithop, "-"));
                                node.AddChild(new TreeNode(Tokens.@integer, "1"));
                                break;
                            }
                            
                            case "@NOW":
                                // append an empty argument list
                                node.children.Add(new TreeNode(Tokens.lparen, "("));
                                node.children.Add(new TreeNode(Tokens.rparen, ")"));                                

                                // Translated after the empty parentheses are added; SKIP means
                                // nothing under the call is visited, the new parentheses included.
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.SqlServer, node.NodeValue);
                                node.NodeInfo = "SKIP";
                                break;

                            case "@NULLVALUE":
                            {
                                // @NULLVALUE(expression, result1, result2)
                                // If expression is not NULL, returns result1; otherwise, 
                                // returns result2

                                TreeNode parent = targetTree.FindParent(root, node);
                                // The first repeat child is taken as the tested expression e and
                                // the last as the fallback r.
                                TreeNode tnExpression = targetTree.FindNode(node, Tokens.repeat);
                                TreeNode tnResult = targetTree.FindNodeReverse(node, Tokens.repeat);

                                TreeNode caseNode = new TreeNode(Tokens.repeat);
                                caseNode.AddChild(new TreeNode(Tokens.keyword, "CASE"));
                                caseNode.AddChild(new TreeNode(Tokens.keyword, "WHEN"));
                                caseNode.AddChild(tnExpression);
                                caseNode.AddChild(new TreeNode(Tokens.keyword, "IS"));
                                caseNode.AddChild(new TreeNode(Tokens.datetime, "NULL"));
                                caseNode.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                caseNode.AddChild(tnResult);
                                caseNode.AddChild(new TreeNode(Tokens.keyword, "ELSE"));
                                caseNode.AddChild(tnExpression);
                                caseNode.AddChild(new TreeNode(Tokens.keyword, "END"));
                                // The call is replaced, in its parent's slot, by CASE WHEN e IS
                                // NULL THEN r ELSE e END. The expression e appears twice in the
                                // output, and because the parent's loop has passed that slot, the
                                // new CASE is not walked.
                                parent.children[parent.children.IndexOf(node)] = caseNode;
                                break;
                            }

                            // Any other function is renamed through ft and marked SKIP, so nothing
                            // inside its argument list is rewritten by this walk: nested @
                            // functions, column brackets and date literals keep their source form.
                            default:
                                // all other functions
                                
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.SqlServer, node.NodeValue);
                                node.NodeInfo = "SKIP";
                                break;
                        }

                        break;
                    }

                    // The concatenation operator becomes "+", which in SQL Server adds instead of
                    // concatenating when an operand is numeric. Column operands are therefore
                    // wrapped in CONVERT(nvarchar(MAX), ...).
                    case Tokens.concatenate:
                    {
                        node.NodeValue = "+";

                        TreeNode parentNode = targetTree.FindParent(root, node);

                        // Informix and Oracle does not follow ISO rules and and treat
                        // concatennation when one argument is not of type varchar as
                        // implicit character conversion and will convert non-varchar data. 
                        // Therefore CONVERT() is added to non-varchar nodes
                        if (parentNode != null)
                        {
                            // The operands are taken as the siblings just before and just after
                            // the operator in its parent.
                            int index = parentNode.children.IndexOf(node);
                            if (index > 0 && parentNode.children.Count >= index + 1)
                            {
                                TreeNode prevNode = parentNode.children[index - 1];
                                TreeNode nextNode = parentNode.children[index + 1];

                                // The left operand was visited earlier in the loop and is already
                                // bracketed. The CONVERT check keeps a column shared by two
                                // operators, as b in a || b || c, from being wrapped twice.
                                if (prevNode.NodeType == Tokens.colref)
                                {
                                    // function can result in a type other than the previous node
                                    if (!prevNode.NodeValue.Contains("CONVERT"))
                                    {
                                        prevNode.NodeValue = string.Format("CONVERT(nvarchar(MAX),{0})", prevNode.NodeValue);
                                    }
                                }

                                // The right operand has not been visited yet, so it is bracketed
                                // here: "b.code" becomes CONVERT(nvarchar(MAX),b.[code]). NodeInfo
                                // "changed" then tells the colref case not to bracket it again
                                // when the loop reaches it, though casing still applies there.
                                if (nextNode.NodeType == Tokens.colref)
                                {
                                    // function can result in a type other than the next node
                                    if (!nextNode.NodeValue.Contains("CONVERT"))
                                    {
                                        // add [] around column name for case sensitivity DBs
                                        nextNode.NodeValue = Regex.Replace(nextNode.NodeValue, @"^(?<table>(.*\.))?(?<column>(.*))$", "${table}[${column}]");

                                        nextNode.NodeInfo = "changed";
                                        
                                        nextNode.NodeValue = string.Format("CONVERT(nvarchar(MAX),{0})", nextNode.NodeValue);
                                    }
                                }
                            }
                        }

                        break;
                    }

                    // Outer-join markers in a WHERE comparison: TranslateOuterJoins rebuilds the
                    // FROM and WHERE clauses of the current select around them.
                    case Tokens.oj:
                        // TRANSLATES: NOT OUTER JOIN USAGE => OUTER JOIN USAGE
                        TranslateOuterJoins(targetTree, root, node);
                        break;

                    // A VALUES node whose NodeInfo is "1" stays where it is. Its parent's children
                    // from index 1 up to it are hidden, a ")" goes right after it, and it is
                    // marked SKIP. Any other VALUES node is moved out into a separate statement.
                    case Tokens.values:
                    {
                        if (node.NodeInfo == "1")
                        {
                            TreeNode select = targetTree.FindParent(root, node);
                            
                            int i;
                            // When the loop ends, i equals the node's index, so the ")" is
                            // inserted directly after the VALUES node.
                            for (i = 1; i < select.children.IndexOf(node); i++)
                            {
                                select.children[i].NodeInfo = "NOT USED";
                            }

                            select.children.Insert(new TreeNode(Tokens.rparen, ")"), i + 1);

                            node.NodeInfo = "SKIP";
                        }
                        else if (node.NodeInfo != "SKIP")
                        {
                            // Each further row becomes its own INSERT INTO ... VALUES (...)
                            // statement, appended to the current root after a semicolon. The
                            // INSERT INTO node object is shared by all of these statements.
                            TreeNode tnTable = targetTree.FindNode(root, "INSERT INTO");

                            TreeNode newselect = new TreeNode(Tokens.insert);
                            root.AddChild(new TreeNode(Tokens.semicolon, ";"));
                            root.AddChild(newselect);

                            newselect.AddChild(tnTable);

                            TreeNode tnValues = new TreeNode(Tokens.keyword, "VALUES");
                            newselect.AddChild(tnValues);

                            tnValues.AddChild(new TreeNode(Tokens.lparen, "("));
                            int i;
                            for (i = 0; i < node.children.Count; i++)
                            {
                                tnValues.AddChild(node.children[i]);
                            }
                            tnValues.AddChild(new TreeNode(Tokens.rparen, ")"));

                            // The row's values now sit under the new VALUES node, so the original
                            // node is emptied and the row appears only in the new statement.
                            while (node.children.Count > 0)
                            {
                                node.RemoveChild(0);
                            }
                        }
                        break;
                    }

                    case Tokens.datetime:
                    {
                        string text = node.NodeValue;
                        switch (text)
                        {
                            // Interval arithmetic such as d + 3 DAYS. The unit node only triggers
                            // the rewrite, and the work starts from the parent's last child, so a
                            // chain like d + 1 YEAR + 2 MONTHS is converted entirely when its
                            // first unit is reached. The parent must hold the base date as one
                            // child at index 0, followed by sign, number and unit triples.
                            case "YEAR":
                            case "YEARS":
                            case "MONTH":
                            case "MONTHS":
                            case "DAY":
                            case "DAYS":
                            case "HOUR":
                            case "HOURS":
                            case "MINUTE":
                            case "MINUTES":
                            case "SECOND":
                            case "SECONDS":
                            case "MICROSECOND":
                            case "MICROSECONDS":
                                // convert interval arithmetic to nested DATEADD calls
                                TreeNode tnExpr = targetTree.FindParent(root, node);
                                TreeNode concatNew = new TreeNode(Tokens.repeat);

                                TreeNode tnBase = concatNew;
                                TreeNode tnYear = tnExpr.children[tnExpr.children.Count - 1];
                                TreeNode dtAdd = null;
                                // Each pass peels off the last triple: the unit becomes a DATEADD
                                // datepart, the sign and number become the increment, and a fresh
                                // placeholder is made for the inner date. Trace: [d, +, 1, YEAR,
                                // +, 2, MONTHS] gives DATEADD(mm, + 2, DATEADD(yy, + 1, d)). The
                                // loop stops when the last remaining child is not a unit, and that
                                // child fills the innermost placeholder.
                                do
                                {
                                    TreeNode tnDateAdd = new TreeNode(Tokens.funcname, "DATEADD");
                                    tnBase.AddChild(tnDateAdd);

                                    dtAdd = new TreeNode(Tokens.repeat);
                                    tnDateAdd.AddChild(dtAdd);
                                    dtAdd.AddChild(new TreeNode(Tokens.lparen, "("));

                                    if (tnYear.NodeValue == "YEAR" || tnYear.NodeValue == "YEARS")
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident, "yy"));
                                    }
                                    else if (tnYear.NodeValue == "MONTH" || tnYear.NodeValue == "MONTHS")
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident,"mm"));
                                    }                                    
                                    else if (tnYear.NodeValue == "DAY" || tnYear.NodeValue == "DAYS")
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident, "dd"));
                                    }
                                    else if (tnYear.NodeValue == "HOUR" || tnYear.NodeValue == "HOURS")
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident, "hh"));
                                    }
                                    else if (tnYear.NodeValue == "MINUTE" || tnYear.NodeValue == "MINUTES")
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident, "mi"));
                                    }
                                    else if (tnYear.NodeValue == "SECOND" || tnYear.NodeValue == "SECONDS")
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident, "ss"));
                                    }
                                    else 
                                    {
                                        dtAdd.AddChild(new TreeNode(Tokens.ident, "ms"));
                                    }

                                    dtAdd.AddChild(new TreeNode(Tokens.comma, ","));

                                    tnExpr.RemoveChild(tnYear);

                                    // Count - 2 after the unit is removed: with [d, +, 2] left
                                    // this is the sign, taken before the number so the increment
                                    // keeps its sign.
                                    tnYear = tnExpr.children[tnExpr.children.Count - 2];

                                    dtAdd.AddChild(tnYear);
                                    tnExpr.RemoveChild(tnYear);
                                    
                                    tnYear = tnExpr.children[tnExpr.children.Count - 1];

                                    dtAdd.AddChild(tnYear);
                                    dtAdd.AddChild(new TreeNode(Tokens.comma, ","));

                                    tnExpr.RemoveChild(tnYear);

                                    TreeNode newBase = new TreeNode(Tokens.repeat);
                                    dtAdd.AddChild(newBase);

                                    tnYear = tnExpr.children[tnExpr.children.Count - 1];

                                    tnBase = newBase;
                                    dtAdd.AddChild(new TreeNode(Tokens.rparen, ")"));
                                } while (tnYear.NodeValue == "YEAR" || tnYear.NodeValue == "YEARS" ||
                                         tnYear.NodeValue == "MONTH" || tnYear.NodeValue == "MONTHS" ||
                                         tnYear.NodeValue == "DAY" || tnYear.NodeValue == "DAYS" ||
                                         tnYear.NodeValue == "HOUR" || tnYear.NodeValue == "HOURS" ||
                                         tnYear.NodeValue == "MINUTE" || tnYear.NodeValue == "MINUTES" ||
                                         tnYear.NodeValue == "SECOND" || tnYear.NodeValue == "SECONDS" ||
                                         tnYear.NodeValue == "MICROSECOND" || tnYear.NodeValue == "MICROSECONDS");

                                tnBase.AddChild(tnYear);

                                // The base at index 0 is removed from the parent and the nested
                                // call is added, so the expression now prints as the DATEADD chain
                                // alone.
                                tnExpr.RemoveChild(0);
                                tnExpr.AddChild(concatNew);
                                break;

                            case "SYSDATETIME":
                            case "SYSDATE":
                            case "SYSTIME":
                                node.NodeValue = "CURRENT_TIMESTAMP";
                                break;

                            case "USER":
                                // character keyword
                                node.NodeValue = "CURRENT_USER";
                                break;

                            // Sequence values come from a dbo.CURRVAL() function call and, for
                            // NEXTVAL, from a procedure call placed before the statement.
                            case "SYSDBSEQUENCE.CURRVAL":
                                node.NodeValue = "dbo.CURRVAL()";
                                break;

                            case "SYSDBSEQUENCE.NEXTVAL":
                                // NEXTVAL needs a statement ahead of the current one. A
                                // comment-type node holding DECLARE @nextVal int and EXEC
                                // dbo.NEXTVAL @nextVal OUTPUT is inserted at index 0 of the
                                // current root, and the keyword becomes the variable.
                                root.children.Insert(new TreeNode(Tokens.comment,
                                                     "DECLARE @nextVal int\r\n" +
                                                     "                                      EXEC dbo.NEXTVAL @nextVal OUTPUT"), 0);
                                node.NodeValue = "@nextVal";
                                break;

                            case "SYSDBTRANSID":
                            case "SYSTIMEZONE":
                                throw new NotSupportedException("System Keyword " + node.NodeValue + " is not supported by SqlTranslator");
                        }
                        break;
                    }

                    // Column type names. With Settings.Unicode, character types become national
                    // types. A column's type is rewritten before a later sibling's NOT NULL WITH
                    // DEFAULT is handled, which is why that case matches target names such as INT
                    // and DATETIME.
                    case Tokens.dataType:
                        switch (node.NodeValue)
                        {
                            case "INTEGER":
                                node.NodeValue = "INT";
                                break;
                            case "CHAR":
                                node.NodeValue = Settings.Unicode ? "NCHAR" : "CHAR";
                                break;
                            case "VARCHAR":
                                node.NodeValue = Settings.Unicode ? "NVARCHAR" : "VARCHAR";
                                break;
                            case "LONG":
                            case "LONG VARCHAR":
                                node.NodeValue = Settings.Unicode ? "NVARCHAR(MAX)" : "VARCHAR(MAX)";
                                break;
                            case "DATE":
                            case "TIME":
                                node.NodeValue = "DATETIME";                                
                                break;
                            case "NUMBER":
                                node.NodeValue = "FLOAT";
                                break;
                            case "DOUBLE PRECISION":
                                node.NodeValue = "FLOAT(53)";
                                break;
                        }
                        break;

                    // Keywords. Those in NOT-SUPPORTED throw, those in REMOVE-IT are hidden with
                    // NodeInfo "NOT USED", and the rest are renamed or have the statement reshaped
                    // around them.
                    case Tokens.keyword:
                    {
                        switch (node.NodeValue)
                        {
                            #region NOT-SUPPORTED
                            case "NATURAL":
                            case "USING":
                            case "CHECK EXISTS":
                            case "ADJUSTING":
                            case "SET NULL":
                            case "TRANSACTION":
                            case "FORCE":
                            case "DISTINCTCOUNT":
                                throw new NotSupportedException("Keyword " + node.NodeValue + " is not supported by SqlTranslator");
                            #endregion

                            #region REMOVE-IT
                            case "PCTFREE":
                            case "SIZE":
                                node.NodeInfo = "NOT USED";
                                break;
                            #endregion

                            #region ADD-ONS
                            // Positional GROUP BY entries, counted from 1, are replaced by the
                            // select item they refer to, so the output names the expression rather
                            // than a number.
                            case "GROUP BY":
                                // MSSQL parameter as integer not supported, convert to real expression

                                // get select-list
                                TreeNode tntntnSelect = new TreeNode(targetTree.FindNode(root, "SELECT"), "");
                                // The indexes of the select items (the repeat children of the
                                // SELECT node) are collected in order, so position k maps to
                                // tntntnList[k - 1]. For example, children [a, ",", b AS x] give
                                // [0, 2], and GROUP BY 2 is replaced by a node built from "b AS x"
                                // with the AS pair removed.
                                int[] tntntnList = new int[tntntnSelect.children.Count];
                                int i = 0;
                                for (int j = 0; j < tntntnSelect.children.Count; j++)
                                {
                                    if (tntntnSelect.children[j].NodeType == Tokens.repeat)
                                    {
                                        tntntnList[i++] = j;
                                    }
                                }
                                
                                // replace parameter elements
                                for (int j = 0; j < node.children.Count; j++)
                                {
                                    if (node.children[j].NodeType == Tokens.@integer)
                                    {
                                        // access child in select statement by name
                                        // -> index in select-list - 1 (Start = 1)
                                        TreeNode tntntn = new TreeNode(tntntnSelect.children[tntntnList[Convert.ToInt32(node.children[j].NodeValue) - 1]], "");
                                        // Only items that contain a column are substituted; an
                                        // item without one, such as a constant, leaves the integer
                                        // in place.
                                        if (targetTree.FindNode(tntntn,Tokens.colref) != null)
                                        {
                                            // don't insert alias
                                            for (i = 0; i < tntntn.children.Count; i++)
                                            {
                                                // Removing at i twice drops "AS" together with the
                                                // alias that follows it.
                                                if (tntntn.children[i].NodeValue == "AS")
                                                {
                                                    tntntn.RemoveChild(i);
                                                    tntntn.RemoveChild(i);
                                                }
                                            }
                                            
                                            node.children[j] = tntntn;
                                        }
                                    }
                                }
                                break;
                            #endregion
                            #region EXTERNAL-CREATE
                            
                            case "CLUSTERED HASHED":
                                node.NodeValue = "CLUSTERED";
                                break;
                            // IN DATABASE matters only in CREATE statements (NodeInfo "CREATE"),
                            // where the clause is removed from the tree.
                            case "IN DATABASE":
                                if (node.NodeInfo != "CREATE")
                                    break;
                                targetTree.RemoveNode(node);
                                break;
                            // A bare IN coming from a CREATE is the same clause and is removed.
                            // Any other IN is the predicate and is handled below.
                            case "IN":                                
                                // IN DATABASE case                                
                                if (node.NodeInfo == "CREATE")
                                {
                                    targetTree.RemoveNode(node);
                                    break;
                                }

                                // For a three-child comparison lhs IN rhs, parentheses are put
                                // around rhs, so "x IN y" becomes "x IN (y)". Comparisons with any
                                // other number of children are left alone.
                                TreeNode tnDrop = targetTree.FindParent(root, node);
                                if (tnDrop != null &&
                                    tnDrop.NodeType == Tokens.comparison &&
                                    tnDrop.children.Count == 3)
                                {
                                    tnDrop.children.Insert(new TreeNode(Tokens.lparen, "("), 2);
                                    tnDrop.children.Add(new TreeNode(Tokens.rparen, ")"));
                                }
                                break;
                            // The column type is read from the first child of the preceding
                            // sibling, which the dataType case has already rewritten. The keyword
                            // turns into a repeat node giving NOT NULL DEFAULT plus a default by
                            // type: '' for CHAR and VARCHAR, 0 for the numeric types,
                            // CURRENT_TIMESTAMP for DATETIME and TIMESTAMP. The generated children
                            // are marked SKIP, so the string case does not turn the '' default
                            // into NULL.
                            case "NOT NULL WITH DEFAULT":
                                TreeNode tnExpr = targetTree.FindParent(root, node);
                                TreeNode tnNode = tnExpr.children[tnExpr.children.IndexOf(node) - 1];

                                string datatype = tnNode.children[0].NodeValue;

                                node.NodeType = Tokens.repeat;
                                node.NodeValue = "";
                                node.AddChild(new TreeNode(Tokens.keyword, "NOT NULL", "SKIP"));
                                node.AddChild(new TreeNode(Tokens.keyword, "DEFAULT", "SKIP"));

                                switch (datatype)
                                {
                                    case "CHAR":
                                    case "VARCHAR":
                                        node.AddChild(new TreeNode(Tokens.@string, "''", "SKIP"));
                                        break;

                                    case "DECIMAL":
                                    case "DEC":
                                    case "INT":
                                    case "SMALLINT":
                                    case "FLOAT":
                                        node.AddChild(new TreeNode(Tokens.@integer, "0", "SKIP"));
                                        break;

                                    case "DATETIME":
                                    case "TIMESTAMP":
                                        node.AddChild(new TreeNode(Tokens.datetime, "CURRENT_TIMESTAMP", "SKIP"));
                                        break;
                                }

                                break;
                            #endregion
                            #region DDL
                            case "SAVEPOINT":
                                node.NodeValue = "SAVE TRANSACTION";
                                break;
                                #endregion
                            #region DML
                            // For a DISTINCT query whose ORDER BY starts with a column rather than
                            // a position, every ORDER BY column is looked up among the select
                            // items. SQL Server rejects ORDER BY columns missing from a SELECT
                            // DISTINCT list, so one missing column leads to the wrapping below.
                            case "ORDER BY":
                                // DISTINCT with ORDER BY columns that are not selected needs a derived table
                                TreeNode tnSelect = targetTree.FindNode(root, "SELECT");
                                TreeNode tnDistinct = targetTree.FindNode(tnSelect, "DISTINCT");
                                if (tnDistinct != null && node.children[0].NodeType != Tokens.@integer)
                                {
                                    TreeNodeCollection cns1 = new TreeNodeCollection();
                                    targetTree.FindAll(node, Tokens.colref, ref cns1);

                                    bool found = false;
                                    foreach (TreeNode tn in cns1)
                                    {
                                        found = false;
                                        foreach (TreeNode tn2 in tnSelect.children)
                                        {
                                            if (tn2.NodeType == Tokens.repeat)
                                            {
                                                // Select items are compared as text with brackets
                                                // removed, because the colref case may already have
                                                // bracketed them. Only the part after the first dot
                                                // is compared, so "a.[name]" and "A.NAME" both
                                                // reduce to NAME.
                                                string value2 = tn2.ToString().Replace("[", "").Replace("]", "").ToUpper().Trim();
                                                // remove possible brackets
                                                if ((value2.StartsWith("(")) && (value2.EndsWith(")")))
                                                {
                                                    value2 = value2.Substring(1, value2.Length - 2).Trim();
                                                }
                                                if (tn.NodeValue.Substring(tn.NodeValue.IndexOf(".") + 1).ToUpper() ==
                                                    value2.Substring(value2.IndexOf(".") + 1).ToUpper())
                                                {
                                                    found = true;
                                                    break;
                                                }
                                            }
                                        }
                                        // One missing column is enough: the outer loop stops with
                                        // found still false.
                                        if (!found)
                                        {
                                            break;
                                        }
                                    }
                                    if (!found)
                                    {
                                        // The outer SELECT DISTINCT * FROM ( and ") TEMPTABLE" are
                                        // raw repeat nodes at both ends of the current root. TOP
                                        // 100 PERCENT replaces DISTINCT because SQL Server allows
                                        // ORDER BY inside a derived table when TOP is present.
                                        TreeNode tntntnWith = new TreeNode(Tokens.repeat, "SELECT DISTINCT * FROM (");
                                        root.children.Insert(tntntnWith, 0);
                                        TreeNode tntntnTemp = new TreeNode(Tokens.repeat, ") TEMPTABLE");
                                        root.children.Add(tntntnTemp);

                                        tnDistinct.NodeValue = "TOP 100 PERCENT";
                                        // Items without AS get the alias ColumnN, where N is the
                                        // item's index among the SELECT node's children (commas
                                        // included), so the derived table has a name for every
                                        // column.
                                        foreach (TreeNode tn in tnSelect.children)
                                        {
                                            if (tn.NodeType == Tokens.repeat)
                                            {
                                                if (targetTree.FindNode(tn, "AS") == null)
                                                {
                                                    tn.AddChild(new TreeNode(Tokens.keyword, "AS"));
                                                    tn.AddChild(new TreeNode(Tokens.ident, "Column" + tnSelect.children.IndexOf(tn)));
                                                }
                                            }
                                        }
                                    }
                                    // SKIP keeps this ORDER BY and its columns exactly as written.
                                    node.NodeInfo = "SKIP";
                                }

                                // a single aggregate in the select list does not need an ORDER BY
                                if (tnSelect.children.Count == 1)
                                {
                                    // The test is a text search for aggregate names in the only
                                    // select item, and it runs for every ORDER BY, whether or not
                                    // DISTINCT is present.
                                    string selectValue = tnSelect.children[0].ToString();
                                    if (selectValue.Contains("COUNT(") ||
                                        selectValue.Contains("SUM(") ||
                                        selectValue.Contains("AVG(") ||
                                        selectValue.Contains("MAX(") ||
                                        selectValue.Contains("MIN(") ||
                                        selectValue.Contains("@MEDIAN") ||
                                        selectValue.Contains("@SDV"))
                                    {
                                        node.NodeInfo = "NOT USED";
                                        break;
                                    }
                                }
                                break;
                            case "LIKE":
                                // Only a LIKE whose parent is a comparison is handled.
                                TreeNode tnWhere = targetTree.FindParent(root, node);
                                if (tnWhere == null || tnWhere.NodeType != Tokens.comparison)
                                    break;

                                // Informix [NOT] LIKE with [Single-Byte NULL empty string or EMPTY STRING]
                                if (dbBrand == DatabaseBrand.Informix)
                                {
                                    // Informix only. For x NOT LIKE pattern with a non-empty
                                    // pattern, and for x LIKE '' with LIKE at index 1, the
                                    // comparison becomes ( ... OR <first repeat> IS NULL ), so
                                    // rows where that operand is NULL also qualify.
                                    int tnDigit = tnWhere.children.IndexOf(node);

                                    if ((tnDigit > 1 && tnWhere.children[tnDigit - 1].NodeValue == "NOT" && tnWhere.children[tnDigit + 1].NodeValue != "''") ||
                                        (tnDigit == 1 && tnWhere.children[tnDigit + 1].NodeValue == "''"))
                                    {
                                        TreeNode selectStatement = targetTree.FindNode(tnWhere, Tokens.repeat);
                                        if (selectStatement != null)
                                        {
                                            TreeNode tntntnOrParam = new TreeNode(Tokens.repeat, "", "SKIP");
                                            tntntnOrParam.AddChild(new TreeNode(Tokens.keyword, "OR"));
                                            tntntnOrParam.AddChild(selectStatement);
                                            tntntnOrParam.AddChild(new TreeNode(Tokens.keyword, "IS NULL"));
                                            tnWhere.AddChild(tntntnOrParam);
                                        }
                                    
                                        tnWhere.children.Insert(new TreeNode(Tokens.lparen, "("), 0);
                                        tnWhere.AddChild(new TreeNode(Tokens.rparen, ")"));

                                        node.NodeInfo = "SKIP";
                                    }
                                }
                                
                                // Every handled LIKE gets ESCAPE '\' two places after it, that is
                                // after the pattern, so a backslash in the pattern escapes % and
                                // _. The index is looked up again because the Informix branch may
                                // have inserted "(" at the front.
                                tnWhere.children.Insert(new TreeNode(Tokens.repeat, "ESCAPE '\\'"), tnWhere.children.IndexOf(node) + 2);
                                break;

                            // UPDATE STATISTICS. The whole-database and index forms replace
                            // targetTree.root with one EXEC command (sp_updatestats refreshes
                            // every table). The walk still finishes over the old nodes, but only
                            // the new root is printed. SET throws. The table form keeps the
                            // statement and hides ON and TABLE, so UPDATE STATISTICS ON TABLE t
                            // prints as UPDATE STATISTICS t.
                            case "STATISTICS":
                                if (targetTree.FindNode(root, "DATABASE") != null)
                                {
                                    targetTree.root = new TreeNode(Tokens.comment, "EXEC sp_updatestats");
                                    break;
                                }

                                if (targetTree.FindNode(root, "INDEX") != null)
                                {
                                    // The index name is taken as the first ident node in the
                                    // current root.
                                    string indexName = targetTree.FindNode(root, Tokens.ident).NodeValue;
                                    targetTree.root = new TreeNode(Tokens.comment, "EXEC UpdateStatsOnIndex " + indexName);
                                    break;
                                }

                                if (targetTree.FindNode(root, "SET") != null)
                                {
                                    throw new NotSupportedException("UPDATE STATISTICS with SET clause is not supported.");
                                }

                                TreeNode tntntnOn = targetTree.FindNode(root, "ON");
                                if (tntntnOn != null)
                                    tntntnOn.NodeInfo = "NOT USED";

                                TreeNode tntntnTable = targetTree.FindNode(root, "TABLE");
                                if (tntntnTable == null)
                                    break;
                                tntntnTable.NodeInfo = "NOT USED";

                                break;

                            // special datetime keywords
                            case "CURRENT DATETIME":
                            case "CURRENT TIMESTAMP":
                                node.NodeValue = "CURRENT_TIMESTAMP";
                                break;
                        
                            case "CURRENT DATE":
                                node.NodeValue = "dbo.CURRENTDATE()";
                                break;

                            case "CURRENT TIME":
                                node.NodeValue = "dbo.CURRENTTIME()";
                                break;
                            #endregion
                            case "PUBLIC":
                            case "EXTERNAL FUNCTION":
                            case "FUNCTION":
                            case "PROCEDURE":
                                node.NodeInfo = "NOT USED";
                                break;

                            // TABLE is hidden only in statements whose text mentions SYNONYM.
                            case "TABLE":
                                if (!root.ToString().Contains("SYNONYM"))
                                    break;
                                node.NodeInfo = "NOT USED";
                                break;

                            // In a statement whose first root child has type pkeyname and that
                            // drops neither a primary nor a foreign key, DROP becomes DROP COLUMN,
                            // so ALTER TABLE t DROP c becomes ALTER TABLE t DROP COLUMN c.
                            case "DROP":
                                if (root.children[0].NodeType != Tokens.pkeyname ||
                                    
                                    root.ToString().Contains(" PRIMARY ") ||
                                    root.ToString().Contains(" FOREIGN "))
                                    break;

                                node.NodeValue = "DROP COLUMN";
                                break;

                            // Renames become sp_rename calls inserted at the front of the root.
                            // Afterwards the root's last child, where the original statement ends
                            // up after those inserts, is removed, so only the EXEC commands
                            // remain.
                            case "RENAME":
                                TreeNode tntntnOn2 = targetTree.FindNode(root, Tokens.tableref);
                                string strOldname = string.Empty;

                                if (tntntnOn2 != null)
                                    strOldname = tntntnOn2.NodeValue;

                                // rootChild is the statement itself, and index3 is the position of
                                // RENAME within it.
                                TreeNode rootChild = root.children[0];
                                int index3 = rootChild.children.IndexOf(node);

                                // RENAME TABLE: the new name is two children after RENAME, and the
                                // old name is the first tableref.
                                if (rootChild.ToString().Contains("RENAME TABLE"))
                                {
                                    root.children.Insert(new TreeNode(Tokens.comment, String.Format("EXEC sp_rename '{0}', '{1}'", strOldname, rootChild.children[index3 + 2])), 0);
                                }
                                else
                                {
                                    // Column renames: each pass reads the old and new names right
                                    // after index3 and then steps over one separator. For [...,
                                    // RENAME, a, b, ",", c, d] it emits sp_rename 't.a', 'b' and
                                    // then 't.c', 'd'; both are inserted at index 0, so the second
                                    // one prints first.
                                    while (index3 < rootChild.children.Count)
                                    {
                                        root.children.Insert(new TreeNode(Tokens.comment, String.Format("EXEC sp_rename '{0}.{1}', '{2}'", strOldname,
                                                             rootChild.children[index3 += 1],
                                                             rootChild.children[index3 += 1])), 0);
                                        index3 += 1;
                                    }
                                }

                                root.RemoveChild(root.children.Count - 1);
                                break;

                            // When a data type is present, this is a column type change, which SQL
                            // Server spells ALTER COLUMN. Otherwise the table, the first column
                            // and a value go to an AlterColumn procedure, and that command
                            // replaces the whole first statement under the tree root.
                            case "MODIFY":
                                if (targetTree.FindNode(root, Tokens.dataType) != null)
                                {
                                    node.NodeValue = "ALTER COLUMN";
                                    break;
                                }

                                string strTable2 = string.Empty;
                                string strAttr = string.Empty;
                                string strValue = string.Empty;
                                TreeNode tntntnAlter = targetTree.FindNode(root, Tokens.tableref);
                                if (tntntnAlter != null)
                                    strTable2 = tntntnAlter.NodeValue;

                                tntntnAlter = targetTree.FindNode(root, Tokens.colref);
                                if (tntntnAlter != null)
                                    strAttr = tntntnAlter.NodeValue;

                                // The value passed on is the last child of the first statement.
                                tntntnAlter = root.children[0].children[root.children[0].children.Count - 1];
                                strValue = tntntnAlter.NodeValue;
                                
                                targetTree.root.children[0] = new TreeNode(Tokens.comment, String.Format("EXEC AlterColumn '{0}', '{1}', '{2}'", strTable2, strAttr, strValue));
                                break;

                            // Applies only to statements with a pkeyname node. Adding a key
                            // becomes ADD PRIMARY KEY. Dropping one replaces the whole tree with
                            // EXEC [dbo].[DropPrimaryKey] followed by the first tableref's name.
                            case "PRIMARY KEY":
                                if (targetTree.FindNode(root, Tokens.pkeyname) == null)
                                    break;
                                if (!root.ToString().Contains(" DROP "))
                                {
                                    node.NodeValue = "ADD PRIMARY KEY";
                                    break;
                                }

                                TreeNode tntntnTable2 = targetTree.FindNode(root, Tokens.tableref);
                                string tableName = tntntnTable2.NodeValue;

                                targetTree.root = new TreeNode(Tokens.comment, "EXEC [dbo].[DropPrimaryKey] " + tableName);
                                break;

                            // With a pkeyname node and no DROP, ADD CONSTRAINT and a copy of the
                            // constraint name go in front of FOREIGN KEY, the original name is
                            // hidden, and FOREIGN KEY is marked SKIP. With DROP, FOREIGN KEY
                            // becomes CONSTRAINT. Without a pkeyname node, the constraint name is
                            // just hidden.
                            case "FOREIGN KEY":
                                TreeNode tntntnFkey = targetTree.FindNode(root, Tokens.pkeyname);
                                if (tntntnFkey != null)
                                {
                                    int index2 = tntntnFkey.children.IndexOf(node);
                                    if (!tntntnFkey.ToString().Contains(" DROP "))
                                    {
                                        TreeNode tntntnCol = targetTree.FindNode(tntntnFkey, Tokens.constraintname);
                                        // Both inserts use index2, the position FOREIGN KEY had,
                                        // so the order becomes ADD CONSTRAINT, name, FOREIGN KEY.
                                        tntntnFkey.children.Insert(new TreeNode(Tokens.keyword, "ADD CONSTRAINT"), index2);
                                        tntntnFkey.children.Insert(new TreeNode(tntntnCol), index2 + 1);
                                        tntntnCol.NodeInfo = "NOT USED";
                                        node.NodeInfo = "SKIP";
                                    }
                                    else
                                    {
                                        node.NodeValue = "CONSTRAINT";
                                    }
                                    break;
                                }

                                TreeNode tnConstraint = targetTree.FindNode(root, Tokens.constraintname);
                                if (tnConstraint == null)
                                    break;
                                tnConstraint.NodeInfo = "NOT USED";
                                break;

                            // Only when Settings.Rowid equals RowidType.Ignore and the statement
                            // is not UPDATE STATISTICS: ", ROWID = newid()" is appended to the SET
                            // list, giving every updated row a fresh ROWID value.
                            case "SET":
                                // UPDATE TABLE SET COL=...
                                if (Settings.Rowid != RowidType.Ignore ||
                                    targetTree.ToString().Contains("UPDATE STATISTICS"))
                                    break;
                                node.AddChild(new TreeNode(Tokens.comma, ","));
                                node.AddChild(new TreeNode(Tokens.colref, "ROWID"));
                                node.AddChild(new TreeNode(Tokens.flags, "="));
                                node.AddChild(new TreeNode(Tokens.repeat, "newid()"));
                                break;

                            case "CREATE VIEW":
                                TreeNodeCollection tntntnViews = new TreeNodeCollection();
                                targetTree.FindAll(root, Tokens.select, ref tntntnViews);
                                // True only when every select in the view reads a single table.
                                // Only those views get a ROWID column.
                                bool allSelectsSingleTable = true;
                                foreach (TreeNode tn in tntntnViews)
                                {
                                    // This FindAll overload returns a count, so any select with
                                    // two or more tableref nodes rules the view out.
                                    if (targetTree.FindAll(tn, Tokens.tableref) > 1)
                                    {
                                        allSelectsSingleTable = false;
                                        break;
                                    }
                                }
                                if (!allSelectsSingleTable)
                                    break;

                                // add a ROWID column to the view
                                TreeNode tntntnCreate = targetTree.FindNode(node, Tokens.rparen);
                                // An explicit column list is recognised as a ")" child that comes
                                // before AS, and ", ROWID" is inserted just before that
                                // parenthesis. For example, CREATE VIEW v (a, b) AS SELECT a, b
                                // FROM t becomes CREATE VIEW v (a, b, ROWID) AS SELECT a, b, ROWID
                                // FROM t.
                                if (tntntnCreate != null)
                                {
                                    int pos = node.children.IndexOf(tntntnCreate);
                                    if (pos < node.children.IndexOf(targetTree.FindNode(node, "AS")))
                                    {
                                        node.children.Insert(new TreeNode(Tokens.comma, ","), pos);
                                        node.children.Insert(new TreeNode(Tokens.colref, "ROWID"), pos + 1);
                                    }
                                }
                                // ROWID is appended to each select's first child, its select list,
                                // and to its GROUP BY when there is one, so the grouping stays
                                // valid with the extra column.
                                foreach (TreeNode tn in tntntnViews)
                                {
                                    TreeNode tntnCol = tn.children[0];
                                    tntnCol.AddChild(new TreeNode(Tokens.comma, ","));
                                    tntnCol.AddChild(new TreeNode(Tokens.colref, "ROWID"));
                                    TreeNode tntntnGroup = targetTree.FindNode(tn, "GROUP BY");
                                    if (tntntnGroup != null)
                                    {
                                        tntntnGroup.AddChild(new TreeNode(Tokens.comma, ","));
                                        tntntnGroup.AddChild(new TreeNode(Tokens.colref, "ROWID"));
                                    }
                                }
                                break;

                            // DROP INDEX and DROP SYNONYM replace the whole tree. The index name
                            // goes to a DropIndex procedure, and the synonym statement is rebuilt
                            // as plain DROP SYNONYM, without PUBLIC. Both take the second child of
                            // the first statement as the name.
                            case "DROP INDEX":
                                targetTree.root = new TreeNode(Tokens.comment, "EXEC DropIndex " + root.children[0].children[1].NodeValue);
                                break;

                            case "DROP SYNONYM":
                            case "DROP PUBLIC SYNONYM":
                                targetTree.root = new TreeNode(Tokens.comment, "DROP SYNONYM " + targetTree.root.children[0].children[1]);
                                break;

                            // With Settings.AddAlias, each select item that is not a comma,
                            // subquery, ALL or DISTINCT and has no AS gets an alias from
                            // GenerateAlias. The items have not been visited yet, so the alias is
                            // the source text. Items over 128 characters, SQL Server's identifier
                            // limit, get none. Example: SELECT a.x, a.x gets AS "a.x" and AS
                            // "a.x2".
                            case "SELECT":
                                if (!Settings.AddAlias)
                                {
                                    break;
                                }

                                foreach (TreeNode tn in node.children)
                                {
                                    if (tn.NodeType != Tokens.comma &&
                                        tn.NodeType != Tokens.subquery &&
                                        tn.NodeValue != "ALL" &&
                                        tn.NodeValue != "DISTINCT" &&
                                        targetTree.FindNode(tn, "AS") == null)
                                    {
                                        string selValue = tn.ToString().Trim();
                                        if (selValue.Length <= 128)
                                        {
                                            tn.AddChild(new TreeNode(Tokens.keyword, "AS"));
                                            tn.AddChild(new TreeNode(Tokens.alias, GenerateAlias(selValue)));
                                        }
                                    }
                                }
                                break;

                            // SQL Server spells the RESTRICT referential action as NO ACTION.
                            case "RESTRICT":
                                node.NodeValue = "NO ACTION";
                                break;
                        }
                        break;
                    }

                    // Column references. For example "e.name" becomes "e.[name]" and "name"
                    // becomes "[name]": the greedy regex brackets only the part after the last
                    // dot. NodeInfo "changed" marks a node as done, so a node reached twice, as
                    // after @IF or the concatenation case, is not bracketed again. Names
                    // containing * stay as they are.
                    case Tokens.colref:
                    {
                        if (node.NodeInfo != "changed" && !node.NodeValue.Contains("*"))
                        {
                            // Reserved words can be used as column names
                            // need to add brackets around colref for case sensitivity DBs
                            node.NodeValue = Regex.Replace(node.NodeValue, @"^(?<table>(.*\.))?(?<column>(.*))$", "${table}[${column}]");                            
                            node.NodeInfo = "changed";
                        }

                        // Bracketing leaves the prefix intact, so "sysadm.emp.name" becomes
                        // "sysadm.emp.[name]" and then "dbo.emp.[name]".
                        if (node.NodeValue.ToLower().StartsWith("sysadm."))
                        {
                            // remove sysadm schema
                            node.NodeValue = node.NodeValue.Remove(0, "sysadm.".Length);
                            // change sysadm to database table owner
                            node.NodeValue = owner + "." + node.NodeValue;
                        }

                        // DELETE and UPDATE statements can't use table aliases, replace them with the full table name
                        if(targetTree.root.children[0].NodeType == Tokens.delete || targetTree.root.children[0].NodeType == Tokens.update)
                        {
                            // The check is made on the whole tree's first statement. The qualifier
                            // is the text before the last dot, lowercased, with an owner part
                            // dropped, so "dbo.e.[x]" gives "e".
                            if (node.NodeValue.Contains("."))
                            {
                                string alias = node.NodeValue.Substring(0, node.NodeValue.LastIndexOf(".")).ToLower();
                                if (alias.Contains("."))
                                {
                                    alias = alias.Substring(alias.IndexOf(".") + 1);
                                }

                                // get all aliases
                                TreeNodeCollection tables = new TreeNodeCollection();
                                // Applies only when the current root has alias nodes. A qualifier
                                // that matches a still visible alias is left alone. Aliases the
                                // walk has already reached in a DELETE or UPDATE are hidden by the
                                // alias case, so they no longer count here.
                                targetTree.FindAll(root, Tokens.alias, ref tables);
                                
                                if (tables.Count > 0)
                                {

                                    bool found = false;
                                    foreach (TreeNode n in tables)
                                    {
                                        if (n.NodeInfo != "NOT USED" && n.NodeValue.ToLower() == alias)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        // The qualifier is looked up in the map filled by the
                                        // tableref case. The prefix is replaced when written in
                                        // all lower or all upper case, so "e.[x]" with e mapped to
                                        // "dbo.emp" becomes "dbo.emp.[x]".
                                        string fullTableName = aliases[alias];
                                        if (!String.IsNullOrEmpty(fullTableName))
                                        {
                                            if (node.NodeValue.StartsWith(alias))
                                            {
                                                node.NodeValue = node.NodeValue.Replace(alias + ".", fullTableName + ".");
                                            }
                                            else if (node.NodeValue.StartsWith(alias.ToUpper()))
                                            {

                                                node.NodeValue = node.NodeValue.Replace(alias.ToUpper() + ".", fullTableName + ".");
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Casing comes after bracketing and alias replacement, so it covers the
                        // whole reference.
                        if (Settings.Casing != Casing.None)
                        {
                            node.NodeValue = (Settings.Casing == Casing.Lower ? node.NodeValue.ToLower() : node.NodeValue.ToUpper());
                        }
                        break;
                    }

                    // CHECK DATABASE: the SYSTEM ONLY form is refused; otherwise the first child's
                    // text becomes DBCC CHECKDB WITH NO_INFOMSGS.
                    case Tokens.create:
                        if (node.ToString().ToUpper().Contains("SYSTEM"))
                        {
                            throw new NotSupportedException("The SYSTEM ONLY clause for CHECK DATABASE is not supported by the SqlTranslator");
                        }

                        // Check DB to have integrity of all logical and physical structures of a specified database 
                        node.children[0].NodeValue = "DBCC CHECKDB WITH NO_INFOMSGS";
                        break;

                    // Aliases are hidden when the current root contains a DELETE or UPDATE node.
                    // The colref case relies on this when it swaps qualifiers for full table
                    // names.
                    case Tokens.alias:
                        if (targetTree.FindNode(root, Tokens.delete) != null ||
                            targetTree.FindNode(root, Tokens.update) != null)
                        {
                            node.NodeInfo = "NOT USED";
                        }

                        if (Settings.Casing != Casing.None)
                        {
                            node.NodeValue = (Settings.Casing == Casing.Lower ? node.NodeValue.ToLower() : node.NodeValue.ToUpper());
                        }
                        break;
                    
                    // Host variables are quoted first, so they pass through the same empty-string,
                    // date and Unicode checks as string literals.
                    case Tokens.@string:
                    case Tokens.hostvariable:
                    {
                        if (node.NodeType == Tokens.hostvariable)
                        {
                            node.NodeValue = "'" + node.NodeValue + "'";
                        }

                        // if we have a character constant '' => null -> Informix treats empty string as null
                        if (node.NodeValue == "''")
                        {
                            node.NodeValue = "NULL";
                        }
                        else
                        {
                            // convert Informix literal date strings to DATETIME literal                            
                            CustomDateTime customDate = new CustomDateTime();
                            bool success = false;
                            // Informix date literals can be in various formats. First try to extract relevant date fields
                            // YYYY-MM-DD and dd/mmm/y and dd.mm.yyyy
                            Regex r = new Regex(@"^(?<date1>\d{1,4})(?<sep>-|/|\.)(?<date2>\d{1,2}|\w{3})\k<sep>(?<date3>\d{1,4})");
                            // The literal's outer quotes are cut off before matching. The date
                            // pattern is anchored only at the start. It takes one to four digits,
                            // a separator (-, / or .), a one- or two-digit or three-letter middle
                            // part, the same separator again, and one to four digits.
                            string value = node.NodeValue.Substring(1, node.NodeValue.Length - 2);
                            Match m = r.Match(value);
                            
                            if (m.Success)
                            {
                                success = true;
                                GroupCollection gc = m.Groups;
                                switch (gc["sep"].Value)
                                {
                                    // Informix format dd/mmm/yyyy
                                    case "/":
                                        // Slash: a three-letter middle part is a month name, read
                                        // as day/month/year, with the month being its index in
                                        // LexicalAnalyzer.months (-1 if it is not there).
                                        // Otherwise the order is month/day/year, so '12/25/2020'
                                        // gives month 12, day 25.
                                        if (gc["date2"].Value.Length == 3)
                                        {
                                            customDate.Day = Convert.ToInt32(gc["date1"].Value);
                                            customDate.Month = Array.IndexOf(LexicalAnalyzer.months, gc["date2"].Value);
                                            customDate.Year = Convert.ToInt32(gc["date3"].Value);
                                        }
                                        else
                                        {
                                            customDate.Month = Convert.ToInt32(gc["date1"].Value);
                                            customDate.Day = Convert.ToInt32(gc["date2"].Value);
                                            customDate.Year = Convert.ToInt32(gc["date3"].Value);
                                        }
                                        break;
                                    
                                    // Informix format YYYY-mm-dd (ISO8601)
                                    // Informix format dd-mmm-yyyy
                                    case "-":
                                        // Dash: a month name means day-mon-year, a four-digit
                                        // first part means ISO year-month-day as in '2020-01-31',
                                        // and anything else means month-day-year.
                                        if (gc["date2"].Value.Length == 3)
                                        {
                                            customDate.Day = Convert.ToInt32(gc["date1"].Value);
                                            customDate.Month = Array.IndexOf(LexicalAnalyzer.months, gc["date2"].Value);
                                            customDate.Year = Convert.ToInt32(gc["date3"].Value);
                                        }
                                        else if (gc["date1"].Value.Length == 4)
                                        {
                                            customDate.Year = Convert.ToInt32(gc["date1"].Value);
                                            customDate.Month = Convert.ToInt32(gc["date2"].Value);
                                            customDate.Day = Convert.ToInt32(gc["date3"].Value);
                                        }
                                        else
                                        {
                                            customDate.Month = Convert.ToInt32(gc["date1"].Value);
                                            customDate.Day = Convert.ToInt32(gc["date2"].Value);
                                            customDate.Year = Convert.ToInt32(gc["date3"].Value);
                                        }
                                        break;
                                    
                                    // Informix format dd.mm.yyyy
                                    case ".":
                                        // Dot: only day.month.year with a four-digit year is
                                        // accepted, as in '31.01.2020'; any other dotted form is
                                        // not taken as a date.
                                        if (gc["date3"].Value.Length == 4)
                                        {
                                            customDate.Day = Convert.ToInt32(gc["date1"].Value);
                                            customDate.Month = Convert.ToInt32(gc["date2"].Value);
                                            customDate.Year = Convert.ToInt32(gc["date3"].Value);
                                        }
                                        else
                                        {
                                            success = false;
                                        }
                                        break;
                                }                                                                    
                            }

                            // remove matched string including separators and spaces
                            if (success)
                            {                                
                                // The matched date is cut off, and a leading dash is trimmed too,
                                // so a time can follow as in '2020-01-31-13.30.00'. Any text that
                                // remains must parse as the time below, or the literal stays
                                // unconverted.
                                value = value.Remove(0, m.Value.Length).Trim();
                                value = value.TrimStart(new char[] {'-'});

                                // if string not completely used return false and quoted string value
                                if (value.Length > 0)
                                {
                                    success = false;
                                }
                            }

                            // matches hour, minutes, seconds, milliseconds, sth like 1:30PM or 13:30 or 1:30 PM
                            r = new Regex(@"^(?<hour>\d{1,2})(?<sep>:|\.)?(?<min>\d{0,2})\k<sep>?(?<sec>\d{0,2})\k<sep>?(?<milli>\d{0,10})( |:|\.)?(?<ampm>AM|PM)?$");
                            // The time pattern runs on what is left, or on the whole literal when
                            // no date was taken from it, so a plain time such as '13:30' also
                            // counts as parsed. It takes one or two hour digits, optional minutes,
                            // seconds and up to ten fraction digits with one repeated separator,
                            // and an optional AM or PM at the end.
                            m = r.Match(value);
                            if (m.Success)
                            {
                                success = true;
                                GroupCollection gc = m.Groups;
                                customDate.Hour = Convert.ToInt32(gc["hour"].Value);
                                if (gc["min"].Value != "")
                                {
                                    customDate.Minute = Convert.ToInt32(gc["min"].Value);
                                }
                                if (gc["sec"].Value != "")
                                {
                                    customDate.Second = Convert.ToInt32(gc["sec"].Value);
                                }
                                if (gc["milli"].Value != "")
                                {
                                    // Only the first three fraction digits count as milliseconds,
                                    // so a fraction of 123456 gives 123.
                                    customDate.Millisecond = Convert.ToInt32(gc["milli"].Value.Length > 3 ? gc["milli"].Value.Substring(0,3) : gc["milli"].Value);
                                }
                                if (gc["ampm"].Value.ToUpper() == "PM")
                                {
                                    // 12-hour conversion: 1 PM gives 13, 12 PM stays 12, and 12 AM
                                    // gives 0.
                                    customDate.Hour = customDate.Hour % 12 + 12;
                                }
                                else if (gc["ampm"].Value.ToUpper() == "AM")
                                {
                                    customDate.Hour = customDate.Hour % 12;
                                }
                            }
                            
                            // Success!
                            if (success)
                            {
                                // A parsed literal is rewritten only when DbStructure shows that
                                // the target column is datetime; the new text is
                                // customDate.ToString() in quotes.
                                TreeNode colNode = null;
                                TreeNode stmtNode;
                                TreeNode nodeFunc = null;
                                Tokens type = root.children[0].NodeType;

                                // look if we are searching for DATETIME or DATE with time 00:00:00.000
                                if (type == Tokens.select ||
                                    type == Tokens.update)
                                {
                                    // find the column the literal is compared with or assigned to
                                    if (type == Tokens.select)
                                    {
                                        // In a SELECT, the column is the first colref among the
                                        // children of the nearest comparison around the literal,
                                        // such as d in d = '2020-01-31'.
                                        nodeFunc = targetTree.FindParent(root, node, Tokens.comparison);
                                        if (nodeFunc != null)
                                        {
                                            foreach (TreeNode childNode in nodeFunc.children)
                                            {
                                                if (childNode.NodeType == Tokens.colref)
                                                {
                                                    colNode = childNode;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    else if (type == Tokens.update)
                                    {
                                        // In an UPDATE, the SET child containing the literal is
                                        // found, and the column is taken two children before it,
                                        // as in col = value. A literal at index 0 has no column
                                        // before it and is skipped.
                                        TreeNode tntntnSet = targetTree.FindNode(root, "SET");
                                        int need = 0;
                                        for (int j = 0; j < tntntnSet.children.Count; j++)
                                        {
                                            if (targetTree.FindNode(tntntnSet.children[j], node))
                                            {
                                                need = j;
                                                break;
                                            }
                                        }
                                        if (need > 0)
                                        {
                                            colNode = tntntnSet.children[need - 2];
                                        }
                                    }
                                    
                                    // The column must be known to DbStructure by name. GetTable
                                    // then picks its table among the statement's tablerefs before
                                    // the column type is checked.
                                    if (colNode != null && Settings.DbStructure != null && Settings.DbStructure[colNode.NodeValue] != null)
                                    {
                                        TreeNodeCollection tables = new TreeNodeCollection();
                                        targetTree.FindAll(root, Tokens.tableref, ref tables);
                                        stmtNode = GetTable(colNode, tables);

                                        // If the table cannot be resolved, or the column's type
                                        // there is not "datetime", the literal keeps its original
                                        // text.
                                        if (stmtNode != null && Settings.DbStructure[colNode.NodeValue, stmtNode.NodeValue] == "datetime")
                                        {
                                            node.NodeValue = "'" + customDate.ToString() + "'";
                                        }
                                    }
                                }
                                else if (type == Tokens.insert && Settings.DbStructure != null)
                                {
                                    // For INSERT, the literal's NodeInfo is read as its position
                                    // in the row. With a column list, that position picks the
                                    // column; without one, DbStructure is asked by position within
                                    // the first table.
                                    int ins = Convert.ToInt32(node.NodeInfo);
                                    
                                    TreeNodeCollection columns = new TreeNodeCollection();
                                    targetTree.FindAll(root, Tokens.colref, ref columns);

                                    stmtNode = targetTree.FindNode(root, Tokens.tableref);
                                    if (columns.Count > 0)
                                    {
                                        colNode = columns[ins];

                                        if (Settings.DbStructure[colNode.NodeValue, stmtNode.NodeValue] == "datetime")
                                        {
                                            node.NodeValue = "'" + customDate.ToString() + "'";
                                        }
                                    }
                                    else if (Settings.DbStructure[ins, stmtNode.NodeValue] == "datetime")
                                    {
                                        node.NodeValue = "'" + customDate.ToString() + "'";
                                    }
                                }
                            }
                            // no date/time format found use N prefix for unicode strings if necessary
                            else if (Settings.Unicode)
                            {
                                // Literals that did not parse as a date or time get the N prefix
                                // under Unicode, so 'abc' becomes N'abc'. A parsed literal never
                                // gets it, even when its column turns out not to be datetime.
                                node.NodeValue = "N" + node.NodeValue;
                            }
                        }
                        break;
                    }

                    case Tokens.ident:
                        if (Settings.Casing != Casing.None)
                        {
                            node.NodeValue = (Settings.Casing == Casing.Lower ? node.NodeValue.ToLower() : node.NodeValue.ToUpper());
                        }
                        break;
                }

                // call the function recursively for all child nodes
                for (int i = 0; i < node.children.Count; i++)
                {
                    TransformTreeSqlBase_MsSql(ref targetTree, root, node.children[i]);
                }
            }
        }

        /// <summary>
        /// Oracle walk, with the same pre-order shape, scope-root narrowing and SKIP rule as the
        /// SQL Server walk. It does less: no keyword quoting, no column brackets, no casing, no
        /// alias map, and no literal handling beyond quoting host variables.
        /// </summary>
        private void TransformTreeSqlBase_Oracle(ref Tree targetTree, TreeNode root, TreeNode node)
        {
            if (node.NodeType == Tokens.select)
            {
                root = node;
            }

            if (node.NodeInfo != "SKIP")
            {
                switch (node.NodeType)
                {
                    case Tokens.tableref:
                        // The owner prefix is added only when an owner is set; with none,
                        // "sysadm.emp" simply becomes "emp".
                        if (node.NodeValue.ToLower().StartsWith("sysadm."))
                        {
                            // remove sysadm schema
                            node.NodeValue = node.NodeValue.Remove(0, "sysadm.".Length);
                            // change sysadm to database table owner
                            if (!string.IsNullOrEmpty(owner))
                            {
                                node.NodeValue = owner + "." + node.NodeValue;
                            }
                        }
                        break;

                    case Tokens.funcname:
                    {
                        switch (node.NodeValue.ToUpper())
                        {
                            // Same CASE construction as the SQL Server @CHOOSE, with <= for the
                            // first branch and >= for the last.
                            case "@CHOOSE":
                                // @CHOOSE(number, expression1, expression2, ...) Returns the contents of the expression list indicated by number
                                node.NodeValue = "CASE";
                                node.RemoveChild(0);

                                TreeNode firstChild = node.children[0];
                                node.RemoveChild(0);
                                int intCounter = 0;
                                int intCounter2 = 0;
                                string s = string.Empty;
                                int parmCount = node.children.Count / 2;

                                TreeNode tn = node.children[intCounter];

                                while (tn.NodeType == Tokens.comma)
                                {
                                    node.RemoveChild(tn);
                                    tn = node.children[intCounter];

                                    tn.children.Insert(new TreeNode(Tokens.keyword, "WHEN"), 0);
                                    tn.children.Insert(firstChild, 1);

                                    if (intCounter2 == 0)
                                    {
                                        s = "<=";
                                    }
                                    else if (intCounter2 == parmCount - 1)
                                    {
                                        s = ">=";
                                    }
                                    else
                                    {
                                        s = "=";
                                    }

                                    tn.children.Insert(new TreeNode(Tokens.flags, s), 2);
                                    tn.children.Insert(new TreeNode(Tokens.@integer, intCounter2.ToString()), 3);
                                    tn.children.Insert(new TreeNode(Tokens.keyword, "THEN"), 4);

                                    intCounter++;
                                    intCounter2++;

                                    tn = node.children[intCounter];
                                }

                                node.RemoveChild(intCounter);
                                node.AddChild(new TreeNode(Tokens.keyword, "END"));

                                break;

                            // Three-argument @IF as in the SQL Server walk, but an @ISNA anywhere
                            // in the condition text counts, and nothing is flagged on the call.
                            // The Oracle @ISNA branch always produces a bare IS [NOT] NULL test,
                            // which fits directly after WHEN.
                            case "@IF":
                                // @IF(expression, result1, result2, ..., value) Returns the first result if expression is true, the second result if the second expression is true, and so on. If no expressions are true, returns value.
                                node.NodeValue = "CASE";
                                node.RemoveChild(0);
                                TreeNode expr1 = node.children[0];
                                TreeNode result1 = node.children[2];
                                TreeNode last = node.children[4];

                                for (int j = 1; j <= 5; j++)
                                {
                                    node.RemoveChild(1);
                                }

                                if (expr1.ToString().Contains("@ISNA"))
                                {
                                    node.RemoveChild(0);

                                    TreeNode whenExpr2 = new TreeNode(Tokens.keyword, "WHEN");
                                    whenExpr2.AddChild(expr1);
                                    whenExpr2.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                    whenExpr2.AddChild(result1);
                                    node.AddChild(whenExpr2);

                                    TreeNode elseExpr2 = new TreeNode(Tokens.keyword, "ELSE");
                                    elseExpr2.AddChild(last);
                                    node.AddChild(elseExpr2);
                                }
                                else
                                {
                                    TreeNode whenExpr = new TreeNode(Tokens.keyword, "WHEN");
                                    node.RemoveChild(0);
                                    whenExpr.AddChild(expr1);
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "IS NULL"));
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "OR"));
                                    whenExpr.AddChild(expr1);
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "="));
                                    whenExpr.AddChild(new TreeNode(Tokens.@integer, "0"));
                                    whenExpr.AddChild(new TreeNode(Tokens.keyword, "THEN"));
                                    whenExpr.AddChild(last);
                                    node.AddChild(whenExpr);

                                    TreeNode elseExpr = new TreeNode(Tokens.keyword, "ELSE");
                                    elseExpr.AddChild(result1);
                                    node.AddChild(elseExpr);
                                }

                                node.AddChild(new TreeNode(Tokens.keyword, "END"));
                                break;

                            case "@ISNA":
                                // @ISNA(expression) Returns a TRUE value if the expression has no value; otherwise returns a FALSE value.

                                TreeNode parentConcatFunc = targetTree.FindParent(root, node);
                                // The call is replaced by arg IS NULL at the end of its parent,
                                // with no = '' test as on SQL Server. If the grandparent contains
                                // "=", that operator and the node after it are removed, and a
                                // compared value containing 0 makes the test IS NOT NULL. So
                                // @ISNA(x) = 0 comes out as x IS NOT NULL and @ISNA(x) = 1 as x IS
                                // NULL.
                                TreeNode parentEQ = targetTree.FindParent(root, parentConcatFunc);
                                TreeNode childConcat = targetTree.FindNode(node, Tokens.repeat);

                                parentConcatFunc.RemoveChild(node);

                                bool isExpected = false;
                                TreeNode tnequal = targetTree.FindNode(parentEQ, "=");
                                if (tnequal != null)
                                {
                                    int pos = parentEQ.children.IndexOf(tnequal);

                                    parentEQ.RemoveChild(tnequal);
                                    // After "=" is removed, pos points at the node that followed
                                    // it, the compared value.
                                    isExpected = parentEQ.children[pos].ToString().Contains("0");
                                    parentEQ.RemoveChild(pos);
                                }

                                parentConcatFunc.AddChild(childConcat);
                                parentConcatFunc.AddChild(new TreeNode(Tokens.keyword, "IS"));
                                if (isExpected)
                                {
                                    parentConcatFunc.AddChild(new TreeNode(Tokens.datetime, "NOT NULL"));
                                }
                                else
                                {
                                    parentConcatFunc.AddChild(new TreeNode(Tokens.datetime, "NULL"));
                                }

                                break;

                            // Same one-up adjustment of the third argument (child 5) as in the SQL
                            // Server walk.
                            case "@FIND":
                            {
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.Oracle, node.NodeValue);
                                if (node.children.Count > 5)
                                {
                                    TreeNode child = node.children[5];
                                    child.AddChild(new TreeNode(Tokens.repeat, "+ 1"));
                                }

                                break;
                            }

                            case "@MID":
                            case "@SUBSTRING":
                            {
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.Oracle, node.NodeValue);
                                if (node.children.Count > 3)
                                {
                                    TreeNode child = node.children[3];
                                    child.AddChild(new TreeNode(Tokens.repeat, "+ 1"));
                                }                                

                                break;
                            }

                            // add cast around the function result for concatenation
                            case "@HEX":
                            // These functions are renamed and marked SKIP. The first repeat node
                            // in the collected list that contains the call is wrapped as CAST( ...
                            // as varchar2(254)). Marking that repeat SKIP means a second such call
                            // in the same expression does not wrap it again, and expressions
                            // already containing TO_NUMBER are left unwrapped.
                            case "@LICS":
                            case "@REPEAT":
                            case "@REPLACE":
                            case "@DATETOCHAR":
                            case "@LEFT":
                            case "@RIGHT":
                            case "@STRING":
                            {
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.Oracle, node.NodeValue);
                                node.NodeInfo = "SKIP";

                                TreeNodeCollection cns7 = new TreeNodeCollection();
                                targetTree.FindAll(root, Tokens.repeat, ref cns7);

                                // find the repeat node that contains the function
                                foreach (TreeNode tnRepeat in cns7)
                                {
                                    if (targetTree.FindNode(tnRepeat, node))
                                    {
                                        if (tnRepeat.NodeInfo == "SKIP" || tnRepeat.ToString().Contains("TO_NUMBER"))
                                            break;
                                        
                                        tnRepeat.NodeValue = "CAST(";

                                        // When the item ends in an AS alias pair, Count - 2 holds
                                        // AS, and inserting there places the cast's closing text
                                        // before AS x, which keeps the alias outside the CAST.
                                        if (tnRepeat.children.Count >= 2 && tnRepeat.children[tnRepeat.children.Count - 2].NodeValue == "AS")
                                        {
                                            tnRepeat.children.Insert(new TreeNode(Tokens.repeat, " as varchar2(254))"), tnRepeat.children.Count - 2);
                                        }
                                        else
                                        {
                                            tnRepeat.AddChild(new TreeNode(Tokens.repeat, " as varchar2(254))"));    
                                        }

                                        tnRepeat.NodeInfo = "SKIP";
                                        break;
                                    }
                                }
                                
                                break;
                            }

                            // All other functions are renamed and marked SKIP, so their arguments
                            // are not walked.
                            default:
                                node.NodeValue = ft.TranslateFunction(DatabaseBrand.Oracle, node.NodeValue);
                                node.NodeInfo = "SKIP";
                                break;
                        }
                        break;
                    }

                    case Tokens.oj:
                        // TRANSLATES: NOT OUTER JOIN USAGE => OUTER JOIN USAGE
                        TranslateOuterJoins(targetTree, root, node);
                        break;

                    case Tokens.datetime:
                    {
                        string text = node.NodeValue;
                        switch (text)
                        {
                            // Years and months become nested ADD_MONTHS calls, peeled from the end
                            // of the parent as in the SQL Server DATEADD loop, with years
                            // multiplied by 12. Trace: [d, +, 1, YEAR, +, 2, MONTHS] gives
                            // ADD_MONTHS(ADD_MONTHS(d, + 1 * 12), + 2).
                            case "YEAR":
                            case "YEARS":
                            case "MONTH":
                            case "MONTHS":
                                // convert year and month intervals to nested ADD_MONTHS calls
                                TreeNode tnExpr = targetTree.FindParent(root, node);
                                TreeNode concatNew = new TreeNode(Tokens.repeat);

                                TreeNode tnBase = concatNew;
                                TreeNode tnUnit = tnExpr.children[tnExpr.children.Count - 1];
                                do
                                {
                                    TreeNode tnAddMonths = new TreeNode(Tokens.funcname, "ADD_MONTHS");
                                    tnBase.AddChild(tnAddMonths);

                                    TreeNode addMonths = new TreeNode(Tokens.repeat);
                                    tnAddMonths.AddChild(addMonths);
                                    addMonths.AddChild(new TreeNode(Tokens.lparen, "("));
                                    addMonths.AddChild(new TreeNode(Tokens.comma, ","));

                                    bool isYear = tnUnit.NodeValue.StartsWith("YEAR");

                                    tnExpr.RemoveChild(tnUnit);

                                    tnUnit = tnExpr.children[tnExpr.children.Count - 2];
                                    addMonths.AddChild(tnUnit);
                                    tnExpr.RemoveChild(tnUnit);

                                    tnUnit = tnExpr.children[tnExpr.children.Count - 1];
                                    addMonths.AddChild(tnUnit);
                                    if (isYear)
                                    {
                                        addMonths.AddChild(new TreeNode(Tokens.repeat, "* 12"));
                                    }

                                    tnExpr.RemoveChild(tnUnit);

                                    TreeNode newBase = new TreeNode(Tokens.repeat);
                                    // The placeholder for the inner date goes to index 1, between
                                    // "(" and the comma added first, so the date comes before the
                                    // month count as ADD_MONTHS expects.
                                    addMonths.children.Insert(newBase, 1);

                                    tnUnit = tnExpr.children[tnExpr.children.Count - 1];

                                    tnBase = newBase;
                                    addMonths.AddChild(new TreeNode(Tokens.rparen, ")"));
                                } while (tnUnit.NodeValue == "YEAR" || tnUnit.NodeValue == "YEARS" ||
                                         tnUnit.NodeValue == "MONTH" || tnUnit.NodeValue == "MONTHS");

                                tnBase.AddChild(tnUnit);

                                tnExpr.RemoveChild(0);
                                tnExpr.AddChild(concatNew);
                                break;

                            // Oracle adds days when a number is added to a date, so DAY(S) is
                            // simply hidden: d + 3 DAYS prints as d + 3.
                            case "DAY":
                            case "DAYS":
                                node.NodeInfo = "NOT USED";
                                break;

                            // Smaller units become fractions of a day: the unit node turns into "/
                            // 24", so d + 6 HOURS prints as d + 6 / 24. Minutes divide by 1440 (24
                            // * 60) and seconds by 86400 (24 * 60 * 60).
                            case "HOUR":
                            case "HOURS":
                                node.NodeType = Tokens.repeat;
                                node.NodeValue = "";
                                node.AddChild(new TreeNode(Tokens.arithop, "/"));
                                node.AddChild(new TreeNode(Tokens.@integer, "24"));
                                break;

                            case "MINUTE":
                            case "MINUTES":
                                node.NodeType = Tokens.repeat;
                                node.NodeValue = "";
                                node.AddChild(new TreeNode(Tokens.arithop, "/"));
                                node.AddChild(new TreeNode(Tokens.@integer, "1440"));
                                break;

                            case "SECOND":
                            case "SECONDS":
                                node.NodeType = Tokens.repeat;
                                node.NodeValue = "";
                                node.AddChild(new TreeNode(Tokens.arithop, "/"));
                                node.AddChild(new TreeNode(Tokens.@integer, "86400"));
                                break;

                            case "MICROSECOND":
                            case "MICROSECONDS":
                                throw new NotSupportedException("System Keyword " + node.NodeValue + " is not supported by SqlTranslator");

                            // SYSDATETIME and SYSTIME keep the time of day through SYSDATE, while
                            // SYSDATE itself is cut to midnight with TRUNC.
                            case "SYSDATETIME":
                            case "SYSTIME":
                                node.NodeValue = "SYSDATE";
                                break;

                            case "SYSDATE":
                                node.NodeValue = "TRUNC(SYSDATE)";
                                break;

                            case "SYSDBTRANSID":
                            case "SYSTIMEZONE":
                                throw new NotSupportedException("System Keyword " + node.NodeValue + " is not supported by SqlTranslator");
                        }
                        break;
                    }

                    case Tokens.keyword:
                    {
                        switch (node.NodeValue)
                        {
                            #region NOT-SUPPORTED
                            case "CURRENT":
                            case "FOR":
                            case "CHECK EXISTS":
                            case "ADJUSTING":
                            case "RESTRICT":
                            case "SET NULL":
                            case "TRANSACTION":
                            case "FORCE":
                            case "DISTINCTCOUNT":
                                throw new NotSupportedException("Keyword " + node.NodeValue + " is not supported by SqlTranslator");
                            #endregion

                            #region REMOVE-IT
                            case "PCTFREE":
                            case "SIZE":
                            case "CLUSTERED HASHED":
                                node.NodeInfo = "NOT USED";
                                break;
                            #endregion
                            #region EXTERNAL-CREATE
                            // [IN DATABASE]
                            case "IN DATABASE":
                            // Both spellings are removed only from CREATE statements (NodeInfo
                            // "CREATE"); an IN predicate is left as it is.
                            case "IN":
                                if (node.NodeInfo != "CREATE")
                                    break;
                                targetTree.RemoveNode(node);
                                break;

                            // DEC(p,s) OR DECIMAL(p,s) [DEFAULT] 0 [NOT NULL]
                            case "NOT NULL WITH DEFAULT":
                                // Here the type comes from the first coltype node under the
                                // parent, not from the preceding sibling as on SQL Server. The
                                // replacement children and defaults are the same, all marked SKIP.
                                TreeNode tnColtype = targetTree.FindParent(root, node);
                                TreeNode tnDataType = targetTree.FindNode(tnColtype, Tokens.coltype);
                                string datatype = tnDataType.NodeValue;

                                node.NodeType = Tokens.repeat;
                                node.NodeValue = "";
                                node.AddChild(new TreeNode(Tokens.keyword, "NOT NULL", "SKIP"));
                                node.AddChild(new TreeNode(Tokens.keyword, "DEFAULT", "SKIP"));

                                switch (datatype)
                                {
                                    case "CHAR":
                                    case "VARCHAR":
                                        node.AddChild(new TreeNode(Tokens.@string, "''", "SKIP"));
                                        break;

                                    case "DECIMAL":
                                    case "DEC":
                                    case "INT":
                                    case "SMALLINT":
                                    case "FLOAT":
                                        node.AddChild(new TreeNode(Tokens.@integer, "0", "SKIP"));
                                        break;

                                    case "DATETIME":
                                    case "TIMESTAMP":
                                        node.AddChild(new TreeNode(Tokens.datetime, "CURRENT_TIMESTAMP", "SKIP"));
                                        break;

                                    default:
                                        break;
                                }
                                break;
                            #endregion
                            #region DML
                            // Oracle requires ORDER BY columns of a DISTINCT query to be in the
                            // select list. Columns not found there are appended to the list,
                            // comparing the part after the first dot and ignoring case; the same
                            // node objects appear in both places. For example, SELECT DISTINCT a.x
                            // FROM a ORDER BY a.y gets ", a.y" added to its select list.
                            case "ORDER BY":
                                // for DISTINCT ORDER BY we need to add ORDER BY column in SELECT
                                TreeNode tnSelect = targetTree.FindNode(root, "SELECT");
                                TreeNode tnDistinct = targetTree.FindNode(tnSelect, "DISTINCT");
                                if (tnDistinct != null)
                                {
                                    TreeNodeCollection cns21 = new TreeNodeCollection();
                                    targetTree.FindAll(tnSelect , Tokens.colref, ref cns21);
                                    TreeNodeCollection cns5 = new TreeNodeCollection();                                    
                                    targetTree.FindAll(node, Tokens.colref, ref cns5);
                                    
                                    bool found;
                                    foreach (TreeNode tn2 in cns5)
                                    {
                                        found = false;
                                        foreach (TreeNode tn3 in cns21)
                                        {
                                            string tn3Value = tn3.NodeValue;
                                            if (tn2.NodeValue.Substring(tn2.NodeValue.IndexOf(".") + 1).ToUpper() ==
                                                tn3Value.Substring(tn3Value.IndexOf(".") + 1).ToUpper())
                                            {
                                                found = true;
                                                break;
                                            }
                                        }
                                        if (!found)
                                        {
                                            tnSelect.AddChild(new TreeNode(Tokens.comma, ","));
                                            tnSelect.AddChild(tn2);
                                        }
                                    }
                                }
                                break;

                            // Same positional replacement as the SQL Server GROUP BY case: GROUP
                            // BY k becomes the k-th select item without its alias.
                            case "GROUP BY":
                                // ORACLE does no allow integer mapping, must be converted to real expression

                                // get select-list
                                TreeNode tntntnSelect = new TreeNode(targetTree.FindNode(root, "SELECT"), "");
                                int[] tntntnList = new int[tntntnSelect.children.Count];
                                int i = 0;
                                for (int j = 0; j < tntntnSelect.children.Count; j++)
                                {
                                    if (tntntnSelect.children[j].NodeType == Tokens.repeat)
                                    {
                                        tntntnList[i++] = j;
                                    }
                                }

                                // replace parameter elements
                                for (int j = 0; j < node.children.Count; j++)
                                {
                                    if (node.children[j].NodeType == Tokens.@integer)
                                    {
                                        // access child in select statement by name
                                        // -> index in select-list - 1 (Start = 1)
                                        TreeNode tntntn = new TreeNode(tntntnSelect.children[tntntnList[Convert.ToInt32(node.children[j].NodeValue) - 1]], "");
                                        if (targetTree.FindNode(tntntn, Tokens.colref) != null)
                                        {
                                            // don't insert alias
                                            for (i = 0; i < tntntn.children.Count; i++)
                                            {
                                                if (tntntn.children[i].NodeValue == "AS")
                                                {
                                                    tntntn.RemoveChild(i);
                                                    tntntn.RemoveChild(i);
                                                }
                                            }

                                            node.children[j] = tntntn;
                                        }
                                    }
                                }
                                break;
                            
                            case "LIKE":
                                // Informix [NOT] LIKE with [Single-Byte NULL empty string or EMPTY STRING]
                                if (dbBrand != DatabaseBrand.Informix)
                                    break;

                                TreeNode tnWhere = targetTree.FindParent(root, node);
                                if (tnWhere == null ||
                                    tnWhere.NodeType != Tokens.comparison)
                                    break;

                                int tnDigit = tnWhere.children.IndexOf(node);
                                // Informix only, and no ESCAPE clause is added on this path. The
                                // condition is the negation of the SQL Server test, so processing
                                // continues only for x NOT LIKE pattern with a non-empty pattern,
                                // or for x LIKE '' with LIKE at index 1.
                                if ((tnDigit <= 1 || tnWhere.children[tnDigit - 1].NodeValue != "NOT" || tnWhere.children[tnDigit + 1].NodeValue == "''") &&
                                    (tnDigit != 1 || tnWhere.children[tnDigit + 1].NodeValue != "''"))
                                    break;

                                TreeNode tnRepeat = targetTree.FindNode(tnWhere, Tokens.repeat);
                                if (tnRepeat != null)
                                {
                                    TreeNode tnRepeatOr = new TreeNode(Tokens.repeat, "", "SKIP");
                                    tnRepeatOr.AddChild(new TreeNode(Tokens.keyword, "OR"));
                                    tnRepeatOr.AddChild(tnRepeat);
                                    tnRepeatOr.AddChild(new TreeNode(Tokens.keyword, "IS NULL"));
                                    tnWhere.AddChild(tnRepeatOr);
                                }
                                
                                tnWhere.children.Insert(new TreeNode(Tokens.lparen, "("), 0);
                                tnWhere.AddChild(new TreeNode(Tokens.rparen, ")"));

                                node.NodeInfo = "SKIP";
                                break;

                            // Only the table form is supported: DATABASE or SET throws, and ON and
                            // TABLE are hidden as in the SQL Server walk.
                            case "STATISTICS":
                                if (targetTree.FindNode(root, "DATABASE") != null ||
                                    targetTree.FindNode(root, "SET") != null)
                                {
                                    throw new NotSupportedException("UPDATE STATISTICS is only supported with the TABLE clause");
                                }
                                
                                TreeNode tntntnOn = targetTree.FindNode(root, "ON");
                                if (tntntnOn != null)
                                    tntntnOn.NodeInfo = "NOT USED";

                                TreeNode tntntnTable = targetTree.FindNode(root, "TABLE");
                                if (tntntnTable == null)
                                    break;

                                tntntnTable.NodeInfo = "NOT USED";
                                break;

                            // special datetime keywords
                            case "CURRENT DATETIME":
                            case "CURRENT TIMESTAMP":
                                node.NodeValue = "CURRENT_TIMESTAMP";
                                break;

                            // CURRENT DATE drops the time part with TRUNC, while CURRENT TIME
                            // keeps the full SYSDATE value.
                            case "CURRENT DATE":
                                node.NodeValue = "TRUNC(SYSDATE)";
                                break;

                            case "CURRENT TIME":
                                node.NodeValue = "SYSDATE";
                                break;
                            
                            #endregion
                        }
                        break;
                    }

                    // Type names are mapped one to one; names not listed, such as FLOAT, pass
                    // through unchanged.
                    case Tokens.dataType:
                        switch (node.NodeValue)
                        {
                            case "INTEGER":
                                node.NodeValue = "NUMBER(10)";
                                break;

                            case "SMALLINT":
                                node.NodeValue = "NUMBER(5)";
                                break;

                            case "CHAR":
                                node.NodeValue = Settings.Unicode ? "NCHAR" : "CHAR";
                                break;

                            case "VARCHAR":
                                node.NodeValue = Settings.Unicode ? "NVARCHAR2" : "VARCHAR2";
                                break;

                            case "LONG VARCHAR":
                                node.NodeValue = "LONG";
                                break;

                            case "DATE":
                            case "TIME":
                                node.NodeValue = "DATE";
                                break;

                            case "DATETIME":
                                node.NodeValue = "TIMESTAMP";
                                break;

                            case "DEC":
                            case "DECIMAL":
                                node.NodeValue = "NUMBER";
                                break;

                            case "DOUBLE PRECISION":
                                node.NodeValue = "BINARY_DOUBLE";
                                break;

                            case "REAL":
                                node.NodeValue = "BINARY_FLOAT";
                                break;
                        }
                        break;

                    // CHECK DATABASE has no Oracle translation, so the whole statement is refused.
                    case Tokens.create:                        
                        // Check DB to have integrity of all logical and physical structures of a specified database 
                        throw new NotSupportedException("CHECK DATABASE is not supported by the SqlTranslator");

                    case Tokens.name:
                        #region PRIMARY KEY / FOREIGN KEY
                        // A NAME= clause: the name node is retyped as ident and a copy is appended
                        // at the end of its parent. The original name and the "=" found under the
                        // parent are hidden, so only the bare name appears, at the end.
                        if (node.NodeInfo == "NAME=")
                        {
                            TreeNode tntngpkeyname = targetTree.FindParent(root, node);
                            node.NodeType = Tokens.ident;
                            tntngpkeyname.AddChild(new TreeNode(node));
                            node.NodeInfo = "NOT USED";
                            TreeNode tntntnIdent = targetTree.FindNode(tntngpkeyname, "=");
                            tntntnIdent.NodeInfo = "NOT USED";
                        }
                        #endregion
                        break;

                    case Tokens.colref:
                        // Same sysadm-to-owner handling as for table names, with the prefix added
                        // only when an owner is set.
                        if (node.NodeValue.ToLower().StartsWith("sysadm."))
                        {
                            // remove sysadm schema
                            node.NodeValue = node.NodeValue.Remove(0, "sysadm.".Length);
                            // change sysadm to database table owner
                            if (!string.IsNullOrEmpty(owner))
                            {
                                node.NodeValue = owner + "." + node.NodeValue;
                            }
                        }
                        break;

                    case Tokens.hostvariable:
                        // Host variables become quoted strings and get no other change in this
                        // walk.
                        node.NodeValue = "'" + node.NodeValue + "'";
                        break;
                }

                // call the function recursively for all child nodes
                for (int i = 0; i < node.children.Count; i++)
                {
                    TransformTreeSqlBase_Oracle(ref targetTree, root, node.children[i]);
                }
            }
        }
        
        /// <summary>
        /// Moves join conditions from WHERE into an ANSI FROM clause for the current select.
        /// Comparisons whose NodeInfo ends in JOIN are grouped by table pair, sorted, and emitted
        /// as a chain of table, join type, table, ON condition, with further conditions for a pair
        /// joined by AND. Tables in no join follow after commas. Join conditions are then hidden in
        /// a copy of WHERE that replaces it; if only joins were there, an empty where node replaces
        /// it.
        /// </summary>
        void TranslateOuterJoins(Tree targetTree, TreeNode root, TreeNode node)
        {
            //          OLD
            // 1:        from
            // 2:        TABLE A
            // 3:        TABLE B
            // 4:        TABLE C
            // 5:        WHERE
            // 6:             A.x =|IN C.x
            // 7:             A.x |<< B.x
            // 8:             A.x >p> B.x

            //          NEW
            //           from
            //                  A
            //                  LEFT OUTER JOIN B
            //                      ON A.x = B.x
            //                  LEFT OUTER JOIN C
            //                      ON A.x = B.x
            //           WHERE B.cond - where cond = A.x IN C.X

            if (node.NodeInfo == "INNER" &&
                targetTree.FindNode(root, "LEFT", 0) == null &&
                targetTree.FindNode(root, "RIGHT", 0) == null)
            {
                // Plain inner joins with no LEFT or RIGHT marker in the current root stay in WHERE
                // as they are.
                return;
            }

            // Tables
            TreeNodeCollection cns = new TreeNodeCollection();
            TreeNodeCollection cnsComp = new TreeNodeCollection();
            TreeNodeCollection cnsTmp;
            TreeNode tnTmp;
            TreeNode tnTmp2;
            TreeNode tn;
            TreeNode tnTmp3;

            JoinsCollection joins = new JoinsCollection();

            TreeNode tnFrom = targetTree.FindNode(root, "FROM");
            targetTree.FindAll(tnFrom, Tokens.tableref, ref cns);            
            TreeNode tnWhere = targetTree.FindNode(root, "WHERE");
            targetTree.FindAll(tnWhere, Tokens.comparison, ref cnsComp);

            foreach (TreeNode cn in cnsComp)
            {
                // First convert joins to outer-joins
                if (!cn.NodeInfo.EndsWith("JOIN"))
                    continue;
                
                // The outer-join operator inside the condition is blanked and marked SKIP, so the
                // condition prints as an ordinary comparison in the ON clause.
                targetTree.FindNode(cn, Tokens.oj).NodeInfo = "SKIP";
                targetTree.FindNode(cn, Tokens.oj).NodeValue = "";
                tnTmp = targetTree.FindNode(cn, Tokens.repeat);
                // The two tables are resolved from the first child of the first repeat operand and
                // of the last one, that is, the left and right sides.
                tnTmp2 = GetTable(tnTmp.children[0], cns);

                tnTmp = targetTree.FindNodeReverse(cn, Tokens.repeat);
                tnTmp3 = GetTable(tnTmp.children[0], cns);

                if (cn.NodeInfo == "INNER JOIN")
                {
                    // Conditions joined by OR cannot move into ON: an INNER JOIN preceded by OR,
                    // or any join followed by OR, stays in WHERE.
                    tn = targetTree.PreviousNode(tnWhere.children[0], cn);
                    if (tn != null && tn.NodeValue == "OR")
                    {
                        continue;
                    }
                }

                tn = targetTree.NextNode(tnWhere.children[0], cn);
                if (tn != null && tn.NodeValue == "OR")
                {
                    continue;
                }

                // A condition whose two sides resolve to the same table, or both to null, is not a
                // join and stays in WHERE.
                if (tnTmp2 != tnTmp3)
                {
                    cnsTmp = joins[tnTmp2, tnTmp3];
                    
                    // joins[t1, t2] gives the pair's condition list, empty when the pair has no
                    // conditions yet. When IsReversed reports that the pair is stored in the
                    // opposite order, LEFT and RIGHT are swapped before the condition is stored.
                    if (joins.IsReversed(tnTmp2, tnTmp3))
                    {
                        // Table order reversed (if A.x = B.x and A,B instead of B,A - Invert outer join)
                        if (cn.NodeInfo == "RIGHT OUTER JOIN")
                        {
                            cn.NodeInfo = "LEFT OUTER JOIN";
                        }
                        else if (cn.NodeInfo == "LEFT OUTER JOIN")
                        {
                            cn.NodeInfo = "RIGHT OUTER JOIN";
                        }
                    }

                    if (cnsTmp.Count == 0)
                    {
                        cnsTmp.Add(cn);
                    }
                    else
                    {
                        // Mixing rules per pair: an OUTER condition discards earlier INNER ones
                        // for the pair and starts over, while an INNER condition after an OUTER
                        // one is not added and stays in WHERE.
                        if (cnsTmp.Find("INNER JOIN") != null && cn.NodeInfo.Contains("OUTER"))
                        {
                            // fix for: INNER JOIN with LEFT OUTER JOIN  
                            cnsTmp.Clear();
                        }
                        if ((cnsTmp.Find("LEFT OUTER JOIN") != null || cnsTmp.Find("RIGHT OUTER JOIN") != null) && cn.NodeInfo == "INNER JOIN")
                        {
                            // INNER JOIN with LEFT OUTER JOIN -> do not translate to LEFT OUTER JOIN
                            continue;
                        }
                        else
                        {
                            cnsTmp.Add(cn);
                        }
                    }
                }                                
            }

            // create a copy of all joins before we do sorting, since we will need the joins if there are nested queries
            JoinsCollection clone = joins.Clone();

            // sort the joins - first table name in join is not corresponding to position in tables (we need this to
            // generate Table1 LEFT OUTER JOIN Table2 ON ([Join])...
            joins.Sort();
            
            // Remove FROM table list (FROM A,B,C...). We have now all joins/tables in joins[]
            TreeNode from = new TreeNode(Tokens.keyword, "FROM");

            // track translated tables
            TreeNodeCollection cons = new TreeNodeCollection();

            // insert joins in order Table1 LEFT OUTER JOIN Table2 ON ([Join])
            foreach (Joins ons in joins)
            {
                // cons records which tables already stand in the new FROM; comparing its size with
                // backupCount tells whether this pair brought two new tables, one, or none.
                int backupCount = cons.Count;
                if (ons.Table1 != null && !cons.Contains(ons.Table1))
                {
                    cons.Add(ons.Table1);
                }

                if (ons.Table2 != null && !cons.Contains(ons.Table2))
                {
                    cons.Add(ons.Table2);
                }

                // found joins in correct order?
                if (cons.Count > backupCount)
                {
                    // yes - insert first table/ref
                    if (cons.Count == backupCount + 2)
                    {
                        // With two new tables, Table2 becomes the leading table and Table1 is
                        // joined to it; with one new table, only that table is joined.
                        from.AddChild(cons[backupCount + 1]);
                    }
                    
                    for (int i = 0; i < ons.Items.Count; i++)
                    {
                        TreeNode item = ons.Items[i];

                        if (i == 0)
                        {
                            // LEFT and RIGHT are swapped whenever the table being joined is not
                            // Table2. Example: pair (A, B) with LEFT OUTER JOIN and both tables
                            // new prints B RIGHT OUTER JOIN A ON cond.
                            if (cons[backupCount] != ons.Table2)
                            {
                                if (item.NodeInfo == "RIGHT OUTER JOIN")
                                {
                                    item.NodeInfo = "LEFT OUTER JOIN";
                                }
                                else if (item.NodeInfo == "LEFT OUTER JOIN")
                                {
                                    item.NodeInfo = "RIGHT OUTER JOIN";
                                }
                            }

                            from.AddChild(new TreeNode(Tokens.jointype, item.NodeInfo));
                            from.AddChild(cons[backupCount]);
                            from.AddChild(new TreeNode(Tokens.keyword, "ON"));

                            // The ON condition is a new node built from the original comparison;
                            // the original stays in the WHERE tree, where it is hidden below.
                            from.AddChild(new TreeNode(item));
                        }
                        else
                        {
                            // Further conditions for the same pair follow with AND in the same ON
                            // clause.
                            from.AddChild(new TreeNode(Tokens.keyword, "AND"));
                            from.AddChild(new TreeNode(item));
                        }
                    }
                }
                else
                {
                    // no - seems to be multiple outer join condition - append to the join condition of the table
                    TreeNode tnJoinTable = ons.Table1 ?? ons.Table2;
                    // Both tables are already placed, so the conditions go into the existing join
                    // of Table1 (or Table2). If the node two after that table is a comparison, the
                    // table was joined as table, ON, condition, and the insert point (+3) is after
                    // the condition. Otherwise it is the leading table, followed by type, table,
                    // ON and condition, so the offset is +5.
                    int joinLoc = from.children.IndexOf(tnJoinTable);
                    if (from.children[joinLoc + 2].NodeType == Tokens.comparison)
                    {
                        joinLoc += 3;
                    }
                    else
                    {
                        joinLoc += 5;
                    }
                    
                    for (int i = 0; i < ons.Items.Count; i++)
                    {
                        TreeNode item = ons.Items[i];

                        // Each AND/condition pair is inserted at the same point, so several
                        // conditions for one pair end up in reverse order.
                        from.children.Insert(new TreeNode(Tokens.keyword, "AND"), joinLoc);
                        from.children.Insert(new TreeNode(item), joinLoc + 1);
                    }
                }
            }

            // Tables that no join mentions are appended after commas, so they stay in the query
            // and are filtered by whatever WHERE conditions remain.
            if (cons.Count < cns.Count)
            {
                foreach (TreeNode tn2 in cns)
                {
                    if (!cons.Contains(tn2))
                    {
                        from.AddChild(new TreeNode(Tokens.comma, ","));
                        from.AddChild(tn2);
                    }
                }
            }

            // The rebuilt FROM takes the old FROM node's slot in the current root.
            root.children[root.children.IndexOf(tnFrom)] = from;

            // Remove the join conditions from a copy of the where clause. Info of original node is used for checks!
            TreeNode tncmn = new TreeNode(tnWhere);
            // tncmn2 is the condition list of the WHERE copy. Positions found in the original
            // WHERE are used on it, so both must keep the same child order.
            TreeNode tncmn2 = tncmn.children[0];

            // The clone made before sorting supplies every accepted join condition, and each one
            // is hidden in the copy.
            TreeNodeCollection tnchild = clone.GetAll();
            foreach (TreeNode tn3 in tnchild)
            {
                // find index of join condition in where-clause
                int posit = tnWhere.children[0].children.IndexOf(tn3);

                // supports only removing one pair of parantheses
                if (posit > 0 && posit < tncmn2.children.Count &&
                    tncmn2.children[posit - 1].NodeValue == "(" && tncmn2.children[posit + 1].NodeValue == ")")
                {
                    // if join condition is surrounded by parantheses, remove
                    tncmn2.children[posit - 1].NodeInfo = "NOT USED";
                    tncmn2.children[posit + 1].NodeInfo = "NOT USED";
                }

                // remove where conditions
                if (tncmn2.children.Count > 1)
                {
                    // Hiding a condition also hides one connective. For example, in A.x = B.x AND
                    // B.y = 1 the join comes first, so the next visible keyword, AND, is hidden
                    // and WHERE B.y = 1 remains. For a join in last place the preceding keyword
                    // goes, or, if that one is already hidden, the last keyword still visible.
                    if (tncmn2.IsLastChild(tn3))
                    {
                        if (tncmn2.children[posit - 1].NodeInfo != "NOT USED")
                        {
                            // join condition is the last term, remove the preceding operator
                            tncmn2.children[posit - 1].NodeInfo = "NOT USED";
                        }
                        else
                        {
                            // remove the last operator still in use
                            for (int k = tncmn2.children.Count - 1; k >= 0; k--)
                            {
                                if (tncmn2.children[k].NodeType == Tokens.keyword && tncmn2.children[k].NodeInfo != "NOT USED")
                                {
                                    tncmn2.children[k].NodeInfo = "NOT USED";
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        bool l = false;
                        // For a condition in the middle, the first visible keyword after it is
                        // hidden; if there is none, the keyword just before it is hidden instead.
                        for (int i = posit + 1; i < tncmn2.children.Count; i++)
                        {
                            if (tncmn2.children[i].NodeType == Tokens.keyword && tncmn2.children[i].NodeInfo != "NOT USED")
                            {
                                // join condition in the middle of the where clause -> remove the following operator
                                tncmn2.children[i].NodeInfo = "NOT USED";
                                l = true;
                                break;
                            }
                        }
                        if (!l && posit > 0)
                        {
                            // otherwise remove the preceding operator
                            tncmn2.children[posit - 1].NodeInfo = "NOT USED";
                        }
                    }
                }

                // remove the join condition
                tncmn2.children[posit].NodeInfo = "NOT USED";
            }

            // remove where-clause if nothing else remains but the join conditions
            if (joins.CountAll() == targetTree.FindAll(tncmn, Tokens.comparison))
            {
                // Every comparison in the WHERE copy was a join condition, so an empty where node
                // replaces it.
                tncmn = new TreeNode(Tokens.where);
            }

            // replace where-clause
            root.children[root.children.IndexOf(tnWhere)] = tncmn;
        }

        /// <summary>
        /// Returns expr in double quotes for use as a column alias. A repeat of the same text,
        /// counted in aliasCount for the life of the instance, gets the count appended: "a.x", then
        /// "a.x2", then "a.x3".
        /// </summary>
        private string GenerateAlias(string expr)
        {
            if (!aliasCount.ContainsKey(expr))
            {
                aliasCount.Add(expr, 1);
                return "\"" + expr + "\"";
            }
            else
            {
                aliasCount[expr]++;
                return "\"" + expr + aliasCount[expr] + "\"";
            }
        }
    }
}

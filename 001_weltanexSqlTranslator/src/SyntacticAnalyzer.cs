/*
 * Recursive-descent parser over the tokens of LexicalAnalyzer. Parse tokenizes, dispatches on the
 * first keyword and insists that every token is consumed. The fields tokens and pos form one
 * shared cursor: every helper reads from pos forward, and Take, Keyword and Comma advance it.
 * Helpers must therefore run in the order the grammar requires, and any speculative attempt must
 * restore pos itself. Nodes are fresh TreeNodes carrying a token's value, often retyped, such as
 * ident into colref, tableref, alias or funcname. Every failure is a FormatException built by
 * Error from the token at the cursor.
 */
using System;
using System.Collections.Generic;

namespace weltanex.Common
{
    /// <summary>
    /// Parses one SqlBase SELECT, INSERT, UPDATE or DELETE statement into the tree the translator
    /// rewrites. The root (repeat) holds the statement node:
    ///   select: keyword SELECT {[DISTINCT|ALL], item, comma, item...}, keyword FROM {tableref
    ///           {alias}, comma | jointype, tableref, keyword ON {condition}}, where WHERE
    ///           {condition}, keyword GROUP BY {items}, keyword HAVING {condition}, keyword ORDER BY
    ///           {items [ASC|DESC]}
    ///   insert: keyword INSERT INTO {tableref [lparen colref, comma ... rparen]}, then keyword
    ///           VALUES {lparen expression, comma ... rparen} or a select
    ///   update: keyword UPDATE {tableref {alias}}, keyword SET {colref flags expression, comma ...},
    ///           where WHERE {condition}
    ///   delete: keyword DELETE [FROM] {tableref {alias}}, where WHERE {condition}
    /// An expression or select item is a repeat of operands and operators side by side; a function
    /// is a funcname {lparen, argument, comma, argument, rparen}; a subquery is subquery {select}
    /// between its parentheses. A condition is a repeat of comparisons, AND/OR/NOT keywords and
    /// parentheses side by side. In the WHERE clause of a select, "column = column" is tagged as a
    /// join (NodeInfo INNER JOIN, LEFT OUTER JOIN or RIGHT OUTER JOIN) and holds an oj node: the
    /// "(+)" of the optional side, or an empty one for an inner join.
    /// </summary>
    public class SyntacticAnalyzer
    {
        static readonly HashSet<string> units = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "YEAR", "YEARS", "MONTH", "MONTHS", "DAY", "DAYS", "HOUR", "HOURS", "MINUTE", "MINUTES",
            "SECOND", "SECONDS", "MICROSECOND", "MICROSECONDS"
        };

        List<TreeNode> tokens;
        int pos;

        /// <summary>Parses the statement; the grammar is SqlBase's for every source brand.</summary>
        public Tree Parse(DatabaseBrand sourceDB, string sql)
        {
            // Both fields are reset here, so one instance can parse statement after statement.
            tokens = new LexicalAnalyzer().Analyze(sql);
            pos = 0;

            TreeNode root = new TreeNode(Tokens.repeat);
            if (IsKeyword("SELECT"))
                root.AddChild(Select());
            else if (IsKeyword("INSERT"))
                root.AddChild(Insert());
            else if (IsKeyword("UPDATE"))
                root.AddChild(Update());
            else if (IsKeyword("DELETE"))
                root.AddChild(Delete());
            else
                throw Error();

            // Leftover tokens, such as a second statement or a stray ")", are rejected rather than
            // ignored.
            if (pos < tokens.Count)
                throw Error();
            return new Tree(root);
        }

        TreeNode Select()
        {
            TreeNode select = new TreeNode(Tokens.select);
            TreeNode list = Keyword("SELECT");
            // Peek().NodeValue is already upper-cased by the lexer, so Keyword gets the exact word
            // it must match.
            if (IsKeyword("DISTINCT") || IsKeyword("ALL"))
                list.AddChild(Keyword(Peek().NodeValue));
            do
            {
                TreeNode item = Expression();
                if (IsKeyword("AS"))
                    item.AddChild(Keyword("AS"));
                // Looking one token back catches an alias after AS, where an identifier is then
                // required and Take throws otherwise. A bare identifier right after the item, as
                // in "a.x total", is an alias too.
                if (IsKeyword("AS", -1) || Is(Tokens.ident))
                    item.AddChild(Take(Tokens.ident, Tokens.alias));
                list.AddChild(item);
            } while (Comma(list));
            select.AddChild(list);

            TreeNode from = Keyword("FROM");
            do
            {
                from.AddChild(Table(true));
                // Explicit joins chain after a table. INNER, LEFT, RIGHT and OUTER are collected
                // in that fixed order, then JOIN is required, so "LEFT OUTER JOIN" becomes one
                // jointype node. The joined table and its ON condition follow as siblings inside
                // FROM. ON is parsed with joins off, so a "(+)" there is a syntax error.
                while (IsKeyword("JOIN") || IsKeyword("INNER") || IsKeyword("LEFT") || IsKeyword("RIGHT"))
                {
                    List<string> words = new List<string>();
                    foreach (string word in new[] { "INNER", "LEFT", "RIGHT", "OUTER" })
                    {
                        if (IsKeyword(word))
                            words.Add(Keyword(word).NodeValue);
                    }
                    words.Add(Keyword("JOIN").NodeValue);
                    from.AddChild(new TreeNode(Tokens.jointype, string.Join(" ", words)));
                    from.AddChild(Table(true));
                    TreeNode on = Keyword("ON");
                    on.AddChild(Condition(false));
                    from.AddChild(on);
                }
            } while (Comma(from));
            select.AddChild(from);

            // Clauses are accepted only in this order; one out of place is left unconsumed and
            // fails further up, at Parse's leftover check or at a subquery's closing parenthesis.
            if (IsKeyword("WHERE"))
                select.AddChild(Where(true));
            if (IsKeyword("GROUP"))
                select.AddChild(Items(Keyword("GROUP", "BY"), false));
            if (IsKeyword("HAVING"))
            {
                TreeNode having = Keyword("HAVING");
                having.AddChild(Condition(false));
                select.AddChild(having);
            }
            if (IsKeyword("ORDER"))
                select.AddChild(Items(Keyword("ORDER", "BY"), true));
            return select;
        }

        TreeNode Insert()
        {
            TreeNode insert = new TreeNode(Tokens.insert);
            TreeNode into = Keyword("INSERT", "INTO");
            // INSERT INTO takes no alias; the optional column list stays flat as lparen, colref,
            // comma ..., rparen children of the INTO node.
            into.AddChild(Table(false));
            if (Is(Tokens.lparen))
            {
                into.AddChild(Take(Tokens.lparen));
                do
                {
                    into.AddChild(Take(Tokens.ident, Tokens.colref));
                } while (Comma(into));
                into.AddChild(Take(Tokens.rparen));
            }
            insert.AddChild(into);

            if (IsKeyword("SELECT"))
            {
                insert.AddChild(Select());
                return insert;
            }

            // A literal's info is its position in the VALUES list; the translator looks the
            // column up by it.
            TreeNode values = Keyword("VALUES");
            values.AddChild(Take(Tokens.lparen));
            int index = 0;
            do
            {
                TreeNode value = Expression();
                // Only direct children of each value are tagged, so a string inside a function
                // argument or inner parentheses gets no position. index counts values, not commas:
                // VALUES (1, 'a', :h) tags 'a' with "1" and :h with "2".
                foreach (TreeNode n in value.children)
                {
                    if (n.NodeType == Tokens.@string || n.NodeType == Tokens.hostvariable)
                        n.NodeInfo = index.ToString();
                }
                values.AddChild(value);
                index++;
            } while (Comma(values));
            values.AddChild(Take(Tokens.rparen));
            insert.AddChild(values);
            return insert;
        }

        TreeNode Update()
        {
            TreeNode update = new TreeNode(Tokens.update);
            TreeNode table = Keyword("UPDATE");
            table.AddChild(Table(true));
            update.AddChild(table);

            TreeNode set = Keyword("SET");
            do
            {
                set.AddChild(Take(Tokens.ident, Tokens.colref));
                // Every comparison operator shares the flags type, so the value is checked to
                // require exactly "=".
                if (!Is(Tokens.flags) || Peek().NodeValue != "=")
                    throw Error();
                set.AddChild(Take(Tokens.flags));
                set.AddChild(Expression());
            } while (Comma(set));
            update.AddChild(set);

            if (IsKeyword("WHERE"))
                update.AddChild(Where(false));
            return update;
        }

        TreeNode Delete()
        {
            TreeNode delete = new TreeNode(Tokens.delete);
            TreeNode table = Keyword("DELETE");
            // The optional FROM is consumed by hand and folded into the node's value, giving
            // either "DELETE" or "DELETE FROM".
            if (IsKeyword("FROM"))
            {
                pos++;
                table.NodeValue = "DELETE FROM";
            }
            table.AddChild(Table(true));
            delete.AddChild(table);

            if (IsKeyword("WHERE"))
                delete.AddChild(Where(false));
            return delete;
        }

        /// <summary>A table name with its alias as child.</summary>
        TreeNode Table(bool withAlias)
        {
            TreeNode table = Take(Tokens.ident, Tokens.tableref);
            // The info holds the bare table name, which the translator matches column qualifiers against.
            table.NodeInfo = table.NodeValue.Substring(table.NodeValue.LastIndexOf('.') + 1);
            // Clause words such as WHERE or JOIN are keyword tokens, so they are never taken as an
            // alias.
            if (withAlias && Is(Tokens.ident))
                table.AddChild(Take(Tokens.ident, Tokens.alias));
            return table;
        }

        TreeNode Where(bool joins)
        {
            // Take accepts any keyword; both callers check for WHERE first.
            TreeNode where = new TreeNode(Tokens.where, Take(Tokens.keyword).NodeValue);
            where.AddChild(Condition(joins));
            return where;
        }

        /// <summary>GROUP BY and ORDER BY items; an item of one node stands without its container.</summary>
        TreeNode Items(TreeNode clause, bool sorted)
        {
            do
            {
                TreeNode item = Expression();
                // A lone column thus sits directly under GROUP BY or ORDER BY as a colref, while
                // "a + b" stays one repeat node.
                clause.AddChild(item.children.Count == 1 ? item.children[0] : item);
                if (sorted && (IsKeyword("ASC") || IsKeyword("DESC")))
                    clause.AddChild(Keyword(Peek().NodeValue));
            } while (Comma(clause));
            return clause;
        }

        TreeNode Condition(bool joins)
        {
            TreeNode condition = new TreeNode(Tokens.repeat);
            Terms(condition, joins);
            return condition;
        }

        void Terms(TreeNode condition, bool joins)
        {
            while (true)
            {
                // Any number of NOT keywords may prefix a term, each kept as its own node.
                while (IsKeyword("NOT"))
                    condition.AddChild(Keyword("NOT"));

                bool predicate = true;
                if (Is(Tokens.lparen))
                {
                    // "(" opens either an operand, as in "(a + b) > c", or a group of conditions.
                    int start = pos;
                    // The predicate is tried first; any FormatException inside it rewinds to the
                    // parenthesis and the term is read as a group instead. For "(a = 1 OR b = 2)",
                    // the predicate reads "(a" and fails because "=" is not ")". The failed
                    // attempt added nothing to condition, since the comparison is attached only on
                    // success.
                    try
                    {
                        condition.AddChild(Predicate(joins));
                    }
                    catch (FormatException)
                    {
                        pos = start;
                        predicate = false;
                    }
                }
                else
                {
                    condition.AddChild(Predicate(joins));
                }

                if (!predicate)
                {
                    // A group's terms go into this same condition node between lparen and rparen
                    // children, so nesting is shown only by those parenthesis nodes.
                    condition.AddChild(Take(Tokens.lparen));
                    Terms(condition, joins);
                    condition.AddChild(Take(Tokens.rparen));
                }

                if (!IsKeyword("AND") && !IsKeyword("OR"))
                    return;
                // AND or OR is kept as a node and the loop reads the next term; a missing term
                // after it throws.
                condition.AddChild(Keyword(Peek().NodeValue));
            }
        }

        TreeNode Predicate(bool joins)
        {
            TreeNode comparison = new TreeNode(Tokens.comparison);
            if (IsKeyword("EXISTS"))
            {
                comparison.AddChild(Keyword("EXISTS"));
                // EXISTS must be followed by a parenthesized subquery and takes no left operand.
                Subquery(comparison);
                return comparison;
            }

            TreeNode left = Expression();
            comparison.AddChild(left);
            if (Is(Tokens.flags))
            {
                TreeNode op = Take(Tokens.flags);
                comparison.AddChild(op);
                TreeNode right = Expression();
                comparison.AddChild(right);
                // Only column = column counts as a join, with neither side a wildcard nor an
                // expression; "(+)" on both sides is rejected.
                if (joins && op.NodeValue == "=" && IsColumn(left) && IsColumn(right))
                {
                    // IsColumn has already ensured that a second child can only be the oj node.
                    bool leftOuter = left.children.Count == 2;
                    bool rightOuter = right.children.Count == 2;
                    if (leftOuter && rightOuter)
                        throw Error();

                    // (+) marks the optional side: "a.x = b.x(+)" keeps every row of a.
                    comparison.NodeInfo = leftOuter ? "RIGHT OUTER JOIN" : rightOuter ? "LEFT OUTER JOIN" : "INNER JOIN";
                    // The existing (+) node stays in its operand and gets info LEFT or RIGHT, the
                    // first word of the join type. An inner join gets a new empty oj node with
                    // info INNER appended to the comparison. Returning here skips the (+) check
                    // below. Example: "a.x(+) = b.x" is a RIGHT OUTER JOIN whose oj info is RIGHT.
                    TreeNode oj = leftOuter ? left.children[1] : rightOuter ? right.children[1] : new TreeNode(Tokens.oj, "");
                    oj.NodeInfo = comparison.NodeInfo.Substring(0, comparison.NodeInfo.IndexOf(' '));
                    if (!leftOuter && !rightOuter)
                        comparison.AddChild(oj);
                    return comparison;
                }
            }
            else
            {
                // A NOT here serves "NOT LIKE", "NOT BETWEEN" and "NOT IN"; it is also accepted
                // before IS, giving "NOT IS".
                if (IsKeyword("NOT"))
                    comparison.AddChild(Keyword("NOT"));

                if (IsKeyword("IS"))
                {
                    comparison.AddChild(Keyword("IS"));
                    if (IsKeyword("NOT"))
                        comparison.AddChild(Keyword("NOT"));
                    // The lexer makes NULL a datetime token, so IS [NOT] must be followed by
                    // exactly that token.
                    if (!Is(Tokens.datetime) || Peek().NodeValue != "NULL")
                        throw Error();
                    comparison.AddChild(Take(Tokens.datetime));
                }
                else if (IsKeyword("LIKE"))
                {
                    comparison.AddChild(Keyword("LIKE"));
                    comparison.AddChild(Expression());
                }
                else if (IsKeyword("BETWEEN"))
                {
                    comparison.AddChild(Keyword("BETWEEN"));
                    comparison.AddChild(Expression());
                    comparison.AddChild(Keyword("AND"));
                    comparison.AddChild(Expression());
                }
                else if (IsKeyword("IN"))
                {
                    comparison.AddChild(Keyword("IN"));
                    // A "(" directly followed by SELECT is a subquery; anything else is a list of
                    // expressions.
                    if (IsKeyword("SELECT", 1))
                    {
                        Subquery(comparison);
                    }
                    else
                    {
                        comparison.AddChild(Take(Tokens.lparen));
                        do
                        {
                            comparison.AddChild(Expression());
                        } while (Comma(comparison));
                        comparison.AddChild(Take(Tokens.rparen));
                    }
                }
                else
                {
                    throw Error();
                }
            }

            // (+) stands only in a join condition.
            foreach (TreeNode part in comparison.children)
            {
                // Any (+) outside a recognized join, such as "a.x(+) = 1" or one in an ON or
                // HAVING condition, is rejected. Only the direct children of the comparison's
                // parts are searched.
                if (part.children.Exists(n => n.NodeType == Tokens.oj))
                    throw Error();
            }
            return comparison;
        }

        static bool IsColumn(TreeNode expression)
        {
            TreeNodeCollection c = expression.children;
            // "t.*" and "*" are excluded by the star check, and "a.x + 1" has too many children.
            return (c.Count == 1 || (c.Count == 2 && c[1].NodeType == Tokens.oj)) &&
                   c[0].NodeType == Tokens.colref && !c[0].NodeValue.Contains("*");
        }

        /// <summary>Operands and operators side by side.</summary>
        TreeNode Expression()
        {
            TreeNode expression = new TreeNode(Tokens.repeat);
            while (true)
            {
                // A leading + or - before any operand is its own arithop node, so "-a * -b" is
                // accepted.
                if (Is(Tokens.arithop) && (Peek().NodeValue == "-" || Peek().NodeValue == "+"))
                    expression.AddChild(Take(Tokens.arithop));
                Operand(expression);
                if (!Is(Tokens.arithop) && !Is(Tokens.concatenate))
                    return expression;
                // The operator keeps its own type, arithop or concatenate.
                expression.AddChild(Take(Peek().NodeType));
            }
        }

        void Operand(TreeNode expression)
        {
            TreeNode t = Peek();
            if (t == null)
                throw Error();

            switch (t.NodeType)
            {
                case Tokens.lparen:
                    // A parenthesis holds either a subquery or a nested expression, kept as its
                    // own repeat node between the lparen and rparen; an interval unit may follow,
                    // as in "(a + b) DAYS".
                    if (IsKeyword("SELECT", 1))
                    {
                        Subquery(expression);
                    }
                    else
                    {
                        expression.AddChild(Take(Tokens.lparen));
                        expression.AddChild(Expression());
                        expression.AddChild(Take(Tokens.rparen));
                    }
                    Unit(expression);
                    return;

                case Tokens.funcname:
                    expression.AddChild(Function(Take(Tokens.funcname)));
                    return;

                case Tokens.ident:
                    // An identifier directly followed by "(" is a function call such as COUNT(*);
                    // otherwise it is a column, optionally with its "(+)".
                    if (Is(Tokens.lparen, 1))
                    {
                        expression.AddChild(Function(Take(Tokens.ident, Tokens.funcname)));
                        return;
                    }
                    expression.AddChild(Take(Tokens.ident, Tokens.colref));
                    if (Is(Tokens.oj))
                        expression.AddChild(Take(Tokens.oj));
                    return;

                case Tokens.arithop:
                    // Only "*" can start an operand, becoming a colref as in SELECT * or COUNT(*);
                    // "/" fails, and signs were taken by Expression.
                    if (t.NodeValue != "*")
                        break;
                    expression.AddChild(Take(Tokens.arithop, Tokens.colref));
                    return;

                case Tokens.keyword:
                    // CURRENT DATE, CURRENT TIME, CURRENT TIMESTAMP, CURRENT DATETIME
                    TreeNode next = Peek(1);
                    // DATE, TIME and the like are plain identifiers to the lexer. The two tokens
                    // merge into one keyword node whose second word is upper-cased.
                    if (t.NodeValue != "CURRENT" || next == null || next.NodeType != Tokens.ident ||
                        Array.IndexOf(new[] { "DATE", "TIME", "TIMESTAMP", "DATETIME" }, next.NodeValue.ToUpper()) < 0)
                        break;
                    pos += 2;
                    expression.AddChild(new TreeNode(Tokens.keyword, "CURRENT " + next.NodeValue.ToUpper()));
                    return;

                case Tokens.@integer:
                case Tokens.@const:
                case Tokens.hostvariable:
                    expression.AddChild(Take(t.NodeType));
                    Unit(expression);
                    return;

                case Tokens.@string:
                // Strings and datetime tokens never take an interval unit.
                case Tokens.datetime:
                    expression.AddChild(Take(t.NodeType));
                    return;
            }
            throw Error();
        }

        /// <summary>The unit of an interval such as "5 DAYS", after a number, host variable or parenthesis.</summary>
        void Unit(TreeNode expression)
        {
            // A unit wins over an alias: in "SELECT 5 days FROM t" the word becomes a DAYS
            // datetime node, not an alias. An identifier outside the set is left for the caller.
            if (Is(Tokens.ident) && units.Contains(Peek().NodeValue))
                expression.AddChild(new TreeNode(Tokens.datetime, tokens[pos++].NodeValue.ToUpper()));
        }

        TreeNode Function(TreeNode function)
        {
            // A funcname without "(" stays a bare node, as in "@NOW".
            if (!Is(Tokens.lparen))
                return function;

            function.AddChild(Take(Tokens.lparen));
            // An empty argument list such as "@NOW()" is allowed.
            if (!Is(Tokens.rparen))
            {
                do
                {
                    // A DISTINCT or ALL at the start of an argument, as in COUNT(DISTINCT a), is
                    // kept as a keyword node inside that argument's node.
                    TreeNode quantifier = IsKeyword("DISTINCT") || IsKeyword("ALL") ? Keyword(Peek().NodeValue) : null;
                    TreeNode argument = Expression();
                    if (quantifier != null)
                        argument.children.Insert(quantifier, 0);
                    function.AddChild(argument);
                } while (Comma(function));
            }
            function.AddChild(Take(Tokens.rparen));
            return function;
        }

        /// <summary>"(" subquery {select} ")"</summary>
        void Subquery(TreeNode parent)
        {
            // The parentheses are siblings of the subquery node in the parent, not children of it.
            parent.AddChild(Take(Tokens.lparen));
            TreeNode subquery = new TreeNode(Tokens.subquery);
            subquery.AddChild(Select());
            parent.AddChild(subquery);
            parent.AddChild(Take(Tokens.rparen));
        }

        TreeNode Peek(int ahead = 0)
        {
            // Peek gives null past either end, so lookahead and the -1 lookback need no bounds
            // check.
            return pos + ahead >= 0 && pos + ahead < tokens.Count ? tokens[pos + ahead] : null;
        }

        bool Is(Tokens type, int ahead = 0)
        {
            TreeNode t = Peek(ahead);
            return t != null && t.NodeType == type;
        }

        bool IsKeyword(string word, int ahead = 0)
        {
            return Is(Tokens.keyword, ahead) && Peek(ahead).NodeValue == word;
        }

        /// <summary>A new node for the next token, which must be of the type; asType retypes it.</summary>
        TreeNode Take(Tokens type, Tokens? asType = null)
        {
            if (!Is(type))
                throw Error();
            // Only the token's value is copied; asType, when given, replaces the lexer's type.
            return new TreeNode(asType ?? type, tokens[pos++].NodeValue);
        }

        /// <summary>One keyword node for the words, which must come next.</summary>
        TreeNode Keyword(params string[] words)
        {
            // Every word must follow in order, and all of them become one node, such as "GROUP
            // BY".
            foreach (string word in words)
            {
                if (!IsKeyword(word))
                    throw Error();
                pos++;
            }
            return new TreeNode(Tokens.keyword, string.Join(" ", words));
        }

        bool Comma(TreeNode parent)
        {
            if (!Is(Tokens.comma))
                return false;
            parent.AddChild(Take(Tokens.comma));
            return true;
        }

        FormatException Error()
        {
            return new FormatException(pos < tokens.Count
                ? "Syntax error near '" + tokens[pos].NodeValue + "'"
                : "Unexpected end of statement");
        }
    }
}

namespace weltanex.Common
{
    /// <summary>
    /// Node types of the parse tree. Statements: select, insert, update, delete (create and the
    /// DDL kinds are only made by the rewriter). repeat is a plain container: the tree root, an
    /// expression, a select item, a condition list. comparison is one predicate of a condition;
    /// flags is its operator (=, &lt;&gt;, ...); oj marks a join condition ("(+)" or, for an inner
    /// join, an empty marker). datetime holds the system keywords (NULL, SYSDATE, USER, ...) and
    /// the interval units (DAYS, MONTHS, ...).
    /// </summary>
    public enum Tokens
    {
        repeat,
        select,
        insert,
        update,
        delete,
        create,
        subquery,
        where,
        values,
        keyword,
        ident,
        alias,
        name,
        colref,
        tableref,
        funcname,
        @integer,
        @const,
        @string,
        hostvariable,
        datetime,
        comparison,
        flags,
        arithop,
        concatenate,
        oj,
        jointype,
        comma,
        lparen,
        rparen,
        semicolon,
        comment,
        dataType,
        coltype,
        measureunit,
        pkeyname,
        constraintname
    }
}

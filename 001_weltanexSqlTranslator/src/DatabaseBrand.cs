namespace weltanex.Common
{
    /// <summary>
    /// SQL dialects. The order matters: SqlTranslator.TranslateSql accepts only a source at or
    /// below SqlBase. MSSQL and MySQL are the names the LISSY adapter uses for the SQL its
    /// database runs; MSSQL stands below SqlBase, so that source is accepted, and as the
    /// translator has no rewrite for MSSQL to MySQL, such a statement is parsed and printed back.
    /// </summary>
    public enum DatabaseBrand
    {
        Informix,
        MSSQL,
        SqlBase,
        SqlServer,
        Oracle,
        MySQL
    }
}

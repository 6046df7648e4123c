/*
 * Describes a named SQL query split into pre, main, post and order-by text, plus switches for how
 * it is run and how its errors are handled.
 */
namespace cyvivan.Connect.ServiceModel;

public interface IExtendedSqlQuery
{
    string Id { get; }
    string Name { get; }

    // Query
    string SqlPre { get; }
    string SqlMain { get; }
    string SqlPost { get; }
    string SqlOrderBy { get; }

    // Pipeline
    bool UseSqlTranslator { get; }
    bool UseExplicitDataRelations { get; }
    bool AllowEmpyResult { get; }
    bool ThrowOnPostscriptError { get; }
}

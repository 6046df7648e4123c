/*
 * Plain settable holder for one report query: pre, main and post SQL, an ORDER BY fragment, and
 * the flags DataProviderBase.Collect reads for translation, empty results and post-script errors.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Eine parametrisierte Abfrage an die DB
    /// </summary>
    public class DbQuery : IExtendedSqlQuery
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public string SqlPre { get; set; }
        public string SqlMain { get; set; }
        public string SqlPost { get; set; }
        public string SqlOrderBy { get; set; }

        public bool UseSqlTranslator { get; set; }
        public bool UseExplicitDataRelations { get; set; }
        public bool AllowEmpyResult { get; set; }
        public bool ThrowOnPostscriptError { get; set; }
    }
}

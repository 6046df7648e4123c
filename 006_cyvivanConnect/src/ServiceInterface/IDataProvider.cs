/*
 * Declares query runners that return either a DataSet or a list of dictionaries for an
 * IExtendedSqlQuery and its WhereClauseInfo. It also declares a factory method for a
 * WhereClauseSqlBuilder.
 */
using System.Collections.Generic;
using System.Data;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IDataProvider
    {
        DataSet CollectDataSet(IOrmLiteDbContext dbContext, IExtendedSqlQuery report, WhereClauseInfo whereClauseInfo);
        List<IDictionary<string, object>> CollectDynamicData(IOrmLiteDbContext dbContext, IExtendedSqlQuery query, WhereClauseInfo whereClauseInfo);
        WhereClauseSqlBuilder CreateWhereClauseBuilder();
    }
}

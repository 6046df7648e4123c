/*
 * Translates semicolon-separated SQL from MSSQL to MySQL one statement at a time, dropping
 * statements that are just "commit" in any case, and rejoins the results via ConcatStrings. Any
 * failure is rethrown with the full input SQL in its message.
 */
using System;
using System.Linq;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.LISSY
{
	public class SqlTranslator : ISqlTranslator
	{
		private readonly weltanex.SqlTranslator.SqlTranslator _sqlTrans = new weltanex.SqlTranslator.SqlTranslator();
		
		public string Translate(string sql)
		{
			try
			{
				return StringHelper.ConcatStrings(sql.Split(';').Where(x => x.ToLower().Trim() != "commit").Select(x => _sqlTrans.TranslateSql(weltanex.Common.DatabaseBrand.MSSQL, weltanex.Common.DatabaseBrand.MySQL, x.Trim())), ";" + Environment.NewLine, ";" + Environment.NewLine, "", "");
			}
			catch (Exception ex)
			{
				throw new Exception($"Could not translate sql statement: {sql}", ex);
			}
		}
	}
}

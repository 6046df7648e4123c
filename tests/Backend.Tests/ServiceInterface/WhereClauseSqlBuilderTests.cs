/*
 * Checks how WhereClauseSqlBuilder turns report filters into a WHERE clause that replaces @WHERE
 * in a statement. A parenthesized list expands to one parameter per item. notEqual also accepts
 * NULL, and startsWith and endsWith add the wildcard in SQL around the parameter. Values travel as
 * numbered arguments rather than inline, as the quote in the title value shows.
 */
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.ServiceInterface
{
    public class WhereClauseSqlBuilderTests
    {
        [Fact]
        public void FiltersBecomeParametersListsExpandAndNegationsAcceptNull()
        {
            var builder = new WhereClauseSqlBuilder(new MssqlSqlDialectHelper())
                .AddFilter(new ReportFilter { Name = "KNR", Value = "(4711, 4712)" })
                .AddFilter(new ReportFilter { Name = "STATUS", Operator = ReportFilterOperator.notEqual, Value = "X" })
                .AddFilter(new ReportFilter { Name = "TITLE", Operator = ReportFilterOperator.startsWith, Value = "Yoga'; drop" })
                .AddFilter(new ReportFilter { Name = "ORT", Operator = ReportFilterOperator.endsWith, Value = "stadt" });

            // The first eval argument is false for this call.
            var sql = builder.Build().Eval("select * from KURSE @WHERE", false);

            // The clause starts with where 1=1 so each filter can begin with and. Replace
            // normalizes line ends so the check ignores the platform newline.
            Assert.Equal("select * from KURSE where 1=1 and KNR  IN (@0,@1)\n and (STATUS is null or STATUS  != @2 )\n and TITLE  LIKE @3 + '%' \n and ORT  LIKE '%' + @4 \n", sql.Sql.Replace("\r\n", "\n"));
            Assert.Equal(new object[] { "4711", "4712", "X", "Yoga'; drop" }, new[] { sql.Args["0"], sql.Args["1"], sql.Args["2"], sql.Args["3"] });
        }
    }
}

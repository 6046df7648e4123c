/*
 * Sets each web login's tnr to the tnr of the zahlung row whose abw_nr equals it and whose art is
 * '99'.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(18, "Remove corrupted web login records.")]
    public class M18_CleanupWeblogins : Migration
    {
        public override void Up()
        {
            IfDatabase("sqlserver").Execute.Sql("update web_wblogins set tnr=z.tnr from zahlung z where web_wblogins.tnr=z.abw_nr and z.art='99'");
            
            // Oracle has no UPDATE ... FROM, so max picks a single tnr, and EXISTS stops logins
            // without a match from being set to null.
            IfDatabase("oracle").Execute.Sql(@"UPDATE web_wblogins SET web_wblogins.tnr = (SELECT max(zahlung.tnr) FROM zahlung WHERE web_wblogins.tnr=zahlung.abw_nr and zahlung.art='99')
                                                WHERE EXISTS (SELECT zahlung.tnr FROM zahlung WHERE web_wblogins.tnr=zahlung.abw_nr and zahlung.art='99')");
        }

        public override void Down()
        {

        }
    }
}

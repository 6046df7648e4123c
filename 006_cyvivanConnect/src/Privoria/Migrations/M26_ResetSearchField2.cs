using FluentMigrator;
using cyvivan.Connect.Privoria.Migrations;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Resets the teilnehm.Name_Vorname field with the user id appended and fills empty teilnehm.suchbegriff fields.
    /// </summary>
    [Migration(26, "Reset search field for user accounts (2nd version).")]
    public class M26_ResetSearchField2 : Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // Rebuilds the sort key as uppercased name, two spaces, first name (a space when
            // null), then underscore and number, cut to 80 characters; for example "MEIER
            // ANNA_42". Only rows whose info_intern mentions cyvivan.Connect are changed.
            this.IfDatabase("sqlserver").Execute.Sql("UPDATE teilnehm SET Name_Vorname=SUBSTRING(UPPER(RTRIM(name))+'  '+UPPER(ISNULL(RTRIM(vorname),' '))+'_'+CAST(nr AS VARCHAR(10)),1,80) where info_intern like '%cyvivan.Connect%'");

            // Fills only blank or null search terms, with the first 16 characters of the name
            // uppercased; filled values are kept.
            this.IfDatabase("sqlserver").Execute.Sql("UPDATE teilnehm SET suchbegriff=UPPER(SUBSTRING(name,1,16)) WHERE ISNULL(suchbegriff,' ')=' '");

            this.IfDatabase("oracle").Execute.Sql("UPDATE teilnehm SET Name_Vorname=SUBSTR(UPPER(TRIM(name))||'  '||UPPER(NVL(TRIM(vorname),' '))||'_'||to_char(nr),1,80) where info_intern like '%cyvivan.Connect%'");

            this.IfDatabase("oracle").Execute.Sql("UPDATE teilnehm SET suchbegriff=UPPER(SUBSTR(name,1,16)) WHERE NVL(suchbegriff,' ')=' '");
        }
 
        /// <inheritdoc />
        public override void Down()
        {
        }
     }
}

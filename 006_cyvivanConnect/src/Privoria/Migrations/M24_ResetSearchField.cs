using FluentMigrator;
using cyvivan.Connect.Privoria.Migrations;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Deprecated reset of the teilnehm.suchbegriff field, superseded by M26_ResetSearchField2.
    /// </summary>
    [Migration(24, "Reset search field for user accounts (deprecated)")]
    public class M24_ResetSearchField : Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // should not be executed since it creates the wrong search field
            // use the second version of this migration that fixes these errors
        }
 
        /// <inheritdoc />
        public override void Down()
        {
        }
     }
}

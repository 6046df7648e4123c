/*
 * Renames ITEM_DOI to ITEM_CONFIRMATIONS, adds nullable STATE and NOTE text columns and, on
 * Oracle, a sequence. Down drops the columns, renames the table back and removes the sequence.
 */
using FluentMigrator;
using FluentMigrator.Builders.IfDatabase;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    /// Changes ITEM_DOI to ITEM_CONFIRMATIONS and adds status and note
    /// </summary>
    public abstract class Mi105_RefactorItemDOIBase : FluentMigrator.Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // Both conditions must hold. If ITEM_CONFIRMATIONS already exists or ITEM_DOI is gone,
            // the whole block is skipped, including the sequence.
            if (!Schema.Table("ITEM_CONFIRMATIONS").Exists() && Schema.Table("ITEM_DOI").Exists())
            {
                Rename.Table("ITEM_DOI")
                    .To("ITEM_CONFIRMATIONS");

                // The columns are added after the rename, so this alter must use the new table
                // name.
                Alter.Table("ITEM_CONFIRMATIONS")
                    .AddColumn("STATE")
                    .AsString(25)
                    .Nullable()
                    .AddColumn("NOTE")
                    .AsString(500)
                    .Nullable();

                IfDatabase("oracle").Create.Sequence("ITEM_ITEM_CONFIRMATIONS_ID_GEN");
            }
        }

        /// <inheritdoc />
        public override void Down()
        {
            Delete.Column("STATE").Column("NOTE").FromTable("ITEM_CONFIRMATIONS");
            Rename.Table("ITEM_CONFIRMATIONS")
                .To("ITEM_DOI");

            IfDatabase("oracle").Delete.Sequence("ITEM_ITEM_CONFIRMATIONS_ID_GEN");
        }
    }

}

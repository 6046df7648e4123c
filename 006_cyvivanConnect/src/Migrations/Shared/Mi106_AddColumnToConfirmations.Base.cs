/*
 * Adds a nullable 50-character CONFIRMED_BY column to ITEM_CONFIRMATIONS if it is not there yet,
 * and drops it on Down.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    /// Adds CONFIRMED_BY to confirmations
    /// </summary>
    public abstract class Mi106_AddColumnToConfirmationsBase : FluentMigrator.Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            if (!Schema.Table("ITEM_CONFIRMATIONS").Column("CONFIRMED_BY").Exists())
            {
                Alter.Table("ITEM_CONFIRMATIONS")
                    .AddColumn("CONFIRMED_BY")
                    .AsString(50)
                    .Nullable();
            }
        }

        /// <inheritdoc />
        public override void Down()
        {
            // Down removes the column without the existence check that Up makes, so the column
            // must be present when it runs.
            Delete.Column("CONFIRMED_BY").FromTable("ITEM_CONFIRMATIONS");
        }
    }

}

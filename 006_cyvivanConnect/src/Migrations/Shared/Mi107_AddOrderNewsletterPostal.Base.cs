/*
 * Adds a nullable boolean NewsletterPostal column to ITEM_ORDERS and removes it on Down. Both
 * directions check the live schema first.
 */
using FluentMigrator;
using FluentMigrator.Builders.IfDatabase;
using FluentMigrator.Builders.Create.Table;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    /// Adds column to db
    /// </summary>
    public abstract class Mi107_AddOrderNewsletterPostalBase : FluentMigrator.Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            if (!Schema.Table("ITEM_ORDERS").Column("NewsletterPostal").Exists())
            {
                Alter.Table("ITEM_ORDERS")
                    .AddColumn("NewsletterPostal")
                    .AsBoolean()
                    .Nullable();
            }
        }

        /// <inheritdoc />
        public override void Down()
        {

            // This check makes Down do nothing when the column is absent, so a second rollback, or
            // one after Up skipped the add, leaves the table alone.
            if (Schema.Table("ITEM_ORDERS").Column("NewsletterPostal").Exists())
            {
                Delete.Column("NewsletterPostal")
                    .FromTable("ITEM_ORDERS");
            }
        }
    }

}

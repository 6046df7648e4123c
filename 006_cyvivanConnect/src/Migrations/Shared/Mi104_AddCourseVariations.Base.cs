/*
 * Adds a nullable Variations text column to ITEM_ATTS when it is missing, and drops it on Down.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    /// Adds column to db
    /// </summary>
    public abstract class Mi104_AddCourseVariationsBase : FluentMigrator.Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            if (!Schema.Table("ITEM_ATTS").Column("Variations").Exists())
            {
                // A length of int.MaxValue asks FluentMigrator for the database's unbounded string
                // type rather than a fixed width.
                Alter.Table("ITEM_ATTS")
                    .AddColumn("Variations")
                    .AsString(int.MaxValue)
                    .Nullable();
            }
        }

        /// <inheritdoc />
        public override void Down()
        {
            Delete.Column("Variations").FromTable("ITEM_ATTS");
        }
    }

}

/*
 * Adds a nullable boolean Readonly column to ITEM_ORDERDETAILS and drops it again on Down.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    /// Adds column to db
    /// </summary>
    public abstract class Mi103_AddOrderDetailsReadonlyBase : FluentMigrator.Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // No existence check comes before the add, so the column must not already be present
            // when Up runs.
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("Readonly")
                .AsBoolean()
                .Nullable();
        }

        /// <inheritdoc />
        public override void Down()
        {
            Delete.Column("Readonly").FromTable("ITEM_ORDERDETAILS");
        }
    }

}

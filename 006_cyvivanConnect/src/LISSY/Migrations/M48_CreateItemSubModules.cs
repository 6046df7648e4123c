/*
 * Moves submodule data out of ITEM_ORDERDETAILS columns into a separate ITEM_SUBMODULES table,
 * with each submodule row pointing at an order detail through main_module_id. Up drops the old
 * columns, creates the table on SQL Server, links it by foreign key, and adds submodule_id to
 * order details. Down re-adds legacy columns and removes the new table and column.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    /// <summary>
    /// adding DB table for storage of submodules. ALso migration of some existing columns from orderdetails table
    /// </summary>
    [Migration(48L, "Create table to store submodule infos.")]
    public class M48_CreateItemSubModules : Migration
    {

        /// <inheritdoc />
        public override void Up()
        {

            // Values stored in these four columns are discarded; nothing in this migration copies
            // them into ITEM_SUBMODULES first.
            Delete.Column("SUBMODULENAME").Column("SUBMODULEPICKMAX").Column("SUBMODULEPICKMIN").Column("MAINMODULEID").FromTable("ITEM_ORDERDETAILS");

            // main table
            IfDatabase("sqlserver").Create.Table("ITEM_SUBMODULES")
                .WithColumn("id").AsInt64().Identity().PrimaryKey().NotNullable()
                .WithColumn("main_module_id").AsInt64().NotNullable()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("pick_min").AsInt32().Nullable()
                .WithColumn("pick_max").AsInt32().Nullable()
                .WithColumn("fee_strategy").AsString(50).Nullable()
                ;

            // FluentMigrator runs expressions in the order they are declared, so this key must
            // follow the table creation it refers to.
            Create.ForeignKey("FK_ITEM_SUBMOD_MAINID")
                .FromTable("ITEM_SUBMODULES")
                .ForeignColumn("main_module_id")
                .ToTable("ITEM_ORDERDETAILS")
                .PrimaryColumn("Id")
                ;

            // add new id column to orderdetails
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("submodule_id").AsInt64().Nullable();
        }

        /// <inheritdoc />
        public override void Down()
        {

            // The re-added columns are nullable so existing rows accept them without defaults;
            // their former values are not restored.
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("SubModuleName").AsString(100).Nullable()
                .AddColumn("SubModulePickMax").AsInt32().Nullable()
                .AddColumn("SubModulePickMin").AsInt32().Nullable();

            // Dropping the table on SQL Server also drops its foreign key constraint.
            Delete.Table("ITEM_SUBMODULES");
            Delete.Column("submodule_id").FromTable("ITEM_ORDERDETAILS");
        }
    }
}

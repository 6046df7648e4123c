/*
 * Adds a non-nullable integer WS_InstanceId with default 0 to ITEM_ORDERS and ITEM_JOBS. The
 * default fills existing rows, which lets the column be created as NOT NULL on tables that already
 * hold data. Down drops it from both.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(29, "Add id fields to mark origin of sql job and order items.")]
    public class M29_ItemWebChanges_Config : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("WS_InstanceId")
                .AsInt32()
                .NotNullable()
                .WithDefaultValue(0);

            Alter.Table("ITEM_JOBS")
                .AddColumn("WS_InstanceId")
                .AsInt32()
                .NotNullable()
                .WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("WS_InstanceId")
                .FromTable("ITEM_ORDERS");

            Delete.Column("WS_InstanceId")
                .FromTable("ITEM_JOBS");
        }
     }
}

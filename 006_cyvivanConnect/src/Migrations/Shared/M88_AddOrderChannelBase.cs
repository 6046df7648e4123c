/*
 * Adds two nullable columns to ITEM_ORDERS, a 50-character SubmittedBy and an unbounded-length
 * Channel; Down drops the same two columns again.
 */
using FluentMigrator;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M88_AddOrderChannelBase : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ORDERS")
                .AddColumn("SubmittedBy")
                .AsString(50).Nullable()
                .AddColumn("Channel")
                .AsString(int.MaxValue).Nullable();
        }

        public override void Down()
        {
            Delete.Column("SubmittedBy")
                .Column("Channel")
                .FromTable("ITEM_ORDERS");
        }
    }
}

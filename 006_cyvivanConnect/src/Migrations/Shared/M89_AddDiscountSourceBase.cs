/*
 * Adds nullable DiscountSource (50 characters) and DiscountName (100 characters) columns to
 * ITEM_ATTS, and Down removes exactly those two, so Down undoes what Up adds.
 */
using FluentMigrator;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M89_AddDiscountSourceBase : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_ATTS")
                .AddColumn("DiscountSource")
                .AsString(50).Nullable()
                .AddColumn("DiscountName")
                .AsString(100).Nullable();
        }

        public override void Down()
        {
            Delete.Column("DiscountSource")
                .Column("DiscountName")
                .FromTable("ITEM_ATTS");
        }
    }
}

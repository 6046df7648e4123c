/*
 * Adds three nullable coupon columns to ITEM_ORDERDETAILS, each behind its own existence check,
 * and removes all three together on Down.
 */
using FluentMigrator;
using FluentMigrator.Builders.IfDatabase;
using FluentMigrator.Builders.Create.Table;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    ///     Add CouponRecipient, CouponMotif to order details
    /// </summary>
    public abstract class Mi108_AddCouponRecipientMotifBase : FluentMigrator.Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // The separate checks let a table that already has some of the columns gain only the
            // missing ones. For example, if CouponMotif is present, only CouponRecipient and
            // CouponDynamicData are added.
            if (!Schema.Table("ITEM_ORDERDETAILS").Column("CouponRecipient").Exists())
            {
                Alter.Table("ITEM_ORDERDETAILS")
                    .AddColumn("CouponRecipient")
                    .AsString(500)
                    .Nullable();
            }

            if (!Schema.Table("ITEM_ORDERDETAILS").Column("CouponMotif").Exists())
            {
                // AsAnsiString makes this a non-Unicode column, unlike the other two, which use
                // AsString.
                Alter.Table("ITEM_ORDERDETAILS")
                    .AddColumn("CouponMotif")
                    .AsAnsiString(100)
                    .Nullable();
            }

            if (!Schema.Table("ITEM_ORDERDETAILS").Column("CouponDynamicData").Exists())
            {
                Alter.Table("ITEM_ORDERDETAILS")
                    .AddColumn("CouponDynamicData")
                    .AsString(int.MaxValue)
                    .Nullable();
            }
        }

        /// <inheritdoc />
        public override void Down()
        {
            // Only CouponRecipient is checked, yet all three columns are dropped in one statement,
            // so they must all exist whenever it does.
            if (Schema.Table("ITEM_ORDERDETAILS").Column("CouponRecipient").Exists())
            {
                Delete.Column("CouponRecipient")
                    .Column("CouponMotif")
                    .Column("CouponDynamicData")
                    .FromTable("ITEM_ORDERDETAILS");
            }
        }
    }

}

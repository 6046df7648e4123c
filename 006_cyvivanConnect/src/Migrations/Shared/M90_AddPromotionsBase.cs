/*
 * Creates the promotion schema: a promotions table, a codes table tied to it, and a usage table
 * tied to the codes, then adds a RedeemedPromotions text column to ITEM_ORDERS. Each table is
 * built only when it does not already exist, and its sequence, indexes and foreign keys are
 * created inside that same branch. Table definitions are held in TableBuilder delegates and passed
 * to the base class's CreateTable once per database type, so both targets share one column list.
 */
using System;
using System.Data;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class M90_AddPromotionsBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!Schema.Table("ITEM_PROMOTIONS").Exists())
            {
                // The lambda only describes the table, and nothing is created until CreateTable
                // invokes it. ID gets auto-increment through WithOptional, depending on the
                // options the lambda receives. ACTIVE defaults to 0, so new promotions start
                // inactive.
                var tableBuilder = new TableBuilder(
                    (root, options) =>
                        root.Create.Table("ITEM_PROMOTIONS")
                            .WithColumn("ID").AsInt64().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                            .WithColumn("NAME").AsString(100).Nullable()
                            .WithColumn("DESCRIPTION").AsString(500).Nullable()
                            .WithColumn("ACTIVE").AsBoolean().NotNullable().WithDefaultValue(0)
                            .WithColumn("VALID_FROM").AsDateTime().Nullable()
                            .WithColumn("VALID_TO").AsDateTime().Nullable()
                            .WithColumn("DISCOUNT_TYPE").AsAnsiString(50).Nullable()
                            .WithColumn("DISCOUNT_RATE").AsDecimal().Nullable()
                            .WithColumn("DISCOUNT_FORCE").AsBoolean().Nullable()
                            .WithColumn("DISCOUNT_FEE_TEMPLATE_ID").AsInt32().Nullable()
                            .WithColumn("USAGE_LIMIT_PER_CODE").AsInt32().Nullable()
                            .WithColumn("USAGE_LIMIT_PER_CUSTOMER").AsInt32().Nullable()
                            .WithColumn("CREATED_AT").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                            .WithColumn("MODIFIED_AT").AsDateTime().Nullable()
                );

                // The same builder is passed for each database name, which keeps the columns
                // identical on SQL Server and Oracle.
                CreateTable("sqlserver", tableBuilder);
                CreateTable("oracle", tableBuilder);
                // Only Oracle receives a sequence for this table, and nothing in this file ties it
                // to the ID column.
                IfDatabase("oracle").Create.Sequence("ITEM_PM_ID_GEN");

                // A unique index on NAME means two promotions cannot share a name. On SQL Server
                // it also permits only one row with a NULL name.
                Create.Index("IX_PROMOTION_NAME")
                    .OnTable("ITEM_PROMOTIONS")
                    .OnColumn("NAME")
                    .Unique();
            }

            // If this table already exists the whole block is skipped, so its index, sequence and
            // foreign key are not created either.
            if (!Schema.Table("ITEM_PROMOTION_CODES").Exists())
            {
                var tableBuilder = new TableBuilder(
                    (root, options) =>
                        root.Create.Table("ITEM_PROMOTION_CODES")
                            .WithColumn("ID").AsInt64().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                            .WithColumn("PROMOTION_ID").AsInt64().NotNullable()
                            .WithColumn("CODE").AsString(50).Nullable()
                            .WithColumn("OWNER_TYPE").AsString(20).Nullable()
                            .WithColumn("OWNER_ID").AsInt64().Nullable()
                            .WithColumn("CREATED").AsDateTime().Nullable()
                            .WithColumn("VALID_FROM").AsDateTime().Nullable()
                            .WithColumn("VALID_TO").AsDateTime().Nullable()
                            .WithColumn("CREATED_AT").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                );

                CreateTable("sqlserver", tableBuilder);
                CreateTable("oracle", tableBuilder);
                IfDatabase("oracle").Create.Sequence("ITEM_PM_CODES_ID_GEN");

                // Codes must be unique across all promotions, not only within one promotion.
                Create.Index("IX_PM_CODE_CODE")
                    .OnTable("ITEM_PROMOTION_CODES")
                    .OnColumn("CODE")
                    .Unique();

                // With cascade, deleting a promotion removes its codes, and through
                // FK_PM_USAGE_CODE_ID below it also removes those codes' usage rows.
                Create.ForeignKey("FK_PM_CODE_PROMOTION_ID")
                    .FromTable("ITEM_PROMOTION_CODES").ForeignColumn("PROMOTION_ID")
                    .ToTable("ITEM_PROMOTIONS").PrimaryColumn("ID")
                    .OnDelete(Rule.Cascade);
            }

            // This block adds a foreign key to ITEM_PROMOTION_CODES, so it has to run after the
            // codes block.
            if (!Schema.Table("ITEM_PROMOTION_CODE_USAGE").Exists())
            {
                // Unlike in the codes table, OWNER_ID here is a required string of up to 50
                // characters, and every usage row must have an ORDER_ID.
                var tableBuilder = new TableBuilder(
                    (root, options) =>
                        root.Create.Table("ITEM_PROMOTION_CODE_USAGE")
                            .WithColumn("ID").AsInt64().PrimaryKey().WithOptional(ColumnOptions.AutoIncrement, options)
                            .WithColumn("CODE_ID").AsInt64().NotNullable()
                            .WithColumn("OWNER_TYPE").AsString(20).Nullable()
                            .WithColumn("OWNER_ID").AsString(50).NotNullable()
                            .WithColumn("ORDER_ID").AsInt64().NotNullable()
                            .WithColumn("REDEEMED_AMOUNT").AsDecimal().Nullable()
                            .WithColumn("REDEEMED_AT").AsDateTime().Nullable()
                            .WithColumn("NOTE").AsString(250).Nullable()
                );

                CreateTable("sqlserver", tableBuilder);
                CreateTable("oracle", tableBuilder);
                IfDatabase("oracle").Create.Sequence("ITEM_PM_USE_ID_GEN");

                Create.ForeignKey("FK_PM_USAGE_CODE_ID")
                    .FromTable("ITEM_PROMOTION_CODE_USAGE").ForeignColumn("CODE_ID")
                    .ToTable("ITEM_PROMOTION_CODES").PrimaryColumn("ID")
                    .OnDelete(Rule.Cascade);

                // This plain index on CODE_ID is created on SQL Server only. On Oracle the column
                // has just the foreign key.
                IfDatabase("sqlserver").Create.Index("IX_PM_USAGE_CODE_ID").OnTable("ITEM_PROMOTION_CODE_USAGE")
                    .OnColumn("CODE_ID");
            }

            // column in ITEM_ORDERS that contains all promotions
            Alter.Table("ITEM_ORDERS")
                .AddColumn("RedeemedPromotions")
                .AsString(int.MaxValue)
                .Nullable();
        }

        public override void Down()
        {
        }
    }
}

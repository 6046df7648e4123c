/*
 * Abstract migration step that creates ITEM_PORTAL_ORDERS with order, vendor and user account
 * columns, plus an Id key whose definition is passed through WithOptional with the builder's
 * options.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{
    public abstract class Mi111_AddPortalOrderTableBase : CyvivanConnectMigrationBase
    {
        public override void Up()
        {
            if (!base.Schema.Table("ITEM_PORTAL_ORDERS").Exists())
            {
                var createTable = new TableBuilder((root, options) =>
                    root.Create.Table("ITEM_PORTAL_ORDERS")
                        .WithOptional("Id", x => x.AsInt32().PrimaryKey(), ColumnOptions.AutoIncrement, options)
                        .WithColumn("OrderId").AsString(50).NotNullable()
                        .WithColumn("VendorId").AsString(4).NotNullable()
                        .WithColumn("UserAccountId").AsString(30)
                    );

                // The same builder is passed for each database name, and Oracle also gets its
                // ID_GEN sequence, created only when the migration runs there.
                CreateTable("sqlserver", createTable);
                CreateTable("oracle", createTable);
                IfDatabase("oracle").Create.Sequence("ITEM_PORTAL_ORDERS_ID_GEN");
            }
        }

        public override void Down()
        {}
    }
}

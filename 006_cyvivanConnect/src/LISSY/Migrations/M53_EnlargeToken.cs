/*
 * Widens ITEM_ORDERS.Token to a 2000-character string, using a separate statement per database
 * engine; Down leaves the widened column unchanged.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(53L, "Enlarge field item_orders.token from 50 to 2000 char.")]
    public class M53_EnlargeToken : Migration
    {
        /// <inheritdoc />
        public override void Up()
        {
            // Only the SQL Server statement states nullability explicitly.
            IfDatabase("sqlserver").Alter.Table("ITEM_ORDERS").AlterColumn("Token").AsString(2000).Nullable();
            IfDatabase("oracle").Alter.Table("ITEM_ORDERS").AlterColumn("Token").AsString(2000);
        }

        /// <inheritdoc />
        public override void Down()
        {
            
        }
    }
}

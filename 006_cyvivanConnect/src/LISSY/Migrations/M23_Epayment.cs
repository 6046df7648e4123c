/*
 * Schema migration 23 adds a nullable unbounded string column UserAccount to ITEM_ORDERS. It also
 * adds a nullable ten-character LAND column to ADRESSEN, but only when that column is absent.
 */
namespace cyvivan.Connect.LISSY.Migrations
{
    using FluentMigrator;

    [Migration( 23, "Add serialized user account to order. Add column <LAND> to table <ADRESSEN>." )]
    public class M23_Epayment : Migration
    {
        public override void Up()
        {
            Alter.Table( "ITEM_ORDERS" ).AddColumn( "UserAccount" ).AsString( int.MaxValue ).Nullable();

            // The existence check lets Up run on databases that already have LAND without failing
            // on a duplicate column.
            if( !Schema.Table( "ADRESSEN" ).Column( "LAND" ).Exists() )
                Create.Column( "LAND" ).OnTable( "ADRESSEN" ).AsString( 10 ).Nullable();
        }

        public override void Down()
        {
            Delete.Column( "UserAccount" ).FromTable( "ITEM_ORDERS" );
        }
    }
}

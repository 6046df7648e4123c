using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(94, "Alter guid columns in oracle")]
    public class M94_ChatAlterGuidColumnsOracle : Migration
    {
        /// <summary>
        /// Up changes
        /// </summary>
        public override void Up()
        {
            // Guarded so databases without the chat tables skip the whole step.
            if (Schema.Table("ITEM_CHAT_CHANNELS").Exists())
            {
                // Oracle doesn't know datatype UNIQUEIDENTIFIER, so the migration must create ANSI 36 columns.
                // This migration changes the columns so they can cope with the frr GUIDs.
                IfDatabase("oracle").Alter.Table("ITEM_CHAT_CHANNELS").AlterColumn("ID").AsAnsiString(37);
                // Each statement runs only on Oracle; other databases keep their own GUID type.
                IfDatabase("oracle").Alter.Table("ITEM_CHAT_POSTS").AlterColumn("ID").AsAnsiString(37);
                // Channel, root and parent references are widened together so keys and the columns
                // pointing to them keep matching lengths.
                IfDatabase("oracle").Alter.Table("ITEM_CHAT_POSTS").AlterColumn("CHANNEL_ID").AsAnsiString(37);
                IfDatabase("oracle").Alter.Table("ITEM_CHAT_POSTS").AlterColumn("ROOT_ID").AsAnsiString(37);
                IfDatabase("oracle").Alter.Table("ITEM_CHAT_POSTS").AlterColumn("PARENT_ID").AsAnsiString(37);
                // Down is intentionally empty, so rolling back leaves these Oracle columns at 37
                // characters.
                IfDatabase("oracle").Alter.Table("ITEM_CHAT_CHANNEL_MEMBERS").AlterColumn("CHANNEL_ID").AsAnsiString(37);
            }
        }

        /// <summary>
        /// Down changes
        /// </summary>
        public override void Down()
        {
            // no changes
        }
    }
}

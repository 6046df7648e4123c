/*
 * Adds a nullable integer EXPORTTARGET to ITEM_WEB_CHANGES, sets it to 0 on every existing row and
 * rebuilds IX_IWC_SID_TABLENAME over TABLENAME, EXPORTTARGET and SID. Down restores the index on
 * SID and TABLENAME without the column.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(28, "Add field EXPORTTARGET to ITEM_WEB_CHANGES to allow for multiple simultaneously running exports.")]
    public class M28_ItemWebChanges_Config : Migration
    {
        public override void Up()
        {
            Alter.Table("ITEM_WEB_CHANGES")
                .AddColumn("EXPORTTARGET")
                .AsInt32()
                .Nullable();

            Execute.Sql(@"UPDATE ITEM_WEB_CHANGES SET EXPORTTARGET=0");

            // The old index is dropped only if present, so the new one can reuse its name either
            // way.
            if (Schema.Table("ITEM_WEB_CHANGES").Index("IX_IWC_SID_TABLENAME").Exists())
            {
                Delete.Index("IX_IWC_SID_TABLENAME").OnTable("ITEM_WEB_CHANGES");
            }

            Create.Index("IX_IWC_SID_TABLENAME")
                .OnTable("ITEM_WEB_CHANGES")
                .OnColumn("TABLENAME").Ascending()
                .OnColumn("EXPORTTARGET").Ascending()
                .OnColumn("SID").Ascending();
        }

        public override void Down()
        {
            // The index goes first because it includes the column dropped next.
            Delete.Index("IX_IWC_SID_TABLENAME").OnTable("ITEM_WEB_CHANGES");

            Delete.Column("EXPORTTARGET")
                .FromTable("ITEM_WEB_CHANGES");

            Create.Index("IX_IWC_SID_TABLENAME")
                .OnTable("ITEM_WEB_CHANGES")
                .OnColumn("SID").Ascending()
                .OnColumn("TABLENAME").Ascending();
        }
     }
}

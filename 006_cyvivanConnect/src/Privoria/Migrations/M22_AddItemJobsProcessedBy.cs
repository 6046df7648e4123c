using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    [Migration(22, "Add processed by flag to item_jobs")]
    public class M22_AddItemJobsProcessedBy : Migration
    {
        public override void Up()
        {
            // SQL Server stores the processor as a native GUID, while Oracle gets a 37-byte
            // string, so code must read both forms.
            this.IfDatabase("sqlserver").Alter.Table("ITEM_JOBS")
                .AddColumn("ProcessedBy")
                .AsGuid()
                .Nullable();

            this.IfDatabase("oracle").Alter.Table("ITEM_JOBS")
                .AddColumn("ProcessedBy")
                .AsCustom("VARCHAR2(37 BYTE)")
                .Nullable();

            // The index is created on both databases after the column exists; Down drops the
            // index before the column, since SQL Server cannot drop a column an index depends on.
            Execute.Sql(@"CREATE INDEX IX_ITEMJOBS_ProcessedBy ON ITEM_JOBS ( ProcessedBy ASC)");
        }

        public override void Down()
        {
            this.IfDatabase("sqlserver").Execute.Sql(@"DROP INDEX IX_ITEMJOBS_ProcessedBy ON ITEM_JOBS");
            this.IfDatabase("oracle").Execute.Sql(@"DROP INDEX IX_ITEMJOBS_ProcessedBy");

            Delete.Column("ProcessedBy")
                .FromTable("ITEM_JOBS");
        }
    }
}

/*
 * Drops the IX_ITEM_UID trigger on SQL Server and Oracle and, on Oracle only, creates the
 * ITEM_TEMP_EXPORT temporary table with an index on CourseId, as version 14. Down does nothing, so
 * a rollback neither restores the trigger nor removes the table.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(14, "Course export changes: Remove trigger")]
	public class M14_CourseExportChanges : Migration
	{
		public override void Up()
		{
			// The existence check keeps the drop from failing when the trigger is absent.
			IfDatabase("sqlserver").Execute.Sql(@"IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[IX_ITEM_UID]'))
                                                    DROP TRIGGER [dbo].[IX_ITEM_UID]
                                                    GO");
			// Any error other than SQLCODE -4080 is re-raised, so only that one failure is
			// tolerated while dropping the trigger.
			IfDatabase("oracle").Execute.Sql(@"begin
                                                    EXECUTE IMMEDIATE 'DROP TRIGGER IX_ITEM_UID';
                                                EXCEPTION
                                                    WHEN OTHERS THEN
                                                        IF SQLCODE != -4080 THEN
                                                            RAISE;
                                                        END IF;
                                                END;");
			// Rows in this global temporary table are visible only to the inserting session and,
			// with PRESERVE ROWS, survive commits until that session ends.
			IfDatabase("oracle").Execute.Sql(@"CREATE GLOBAL TEMPORARY TABLE ITEM_TEMP_EXPORT
                                                (CourseId VARCHAR2(20))  ON COMMIT PRESERVE ROWS");
			IfDatabase("oracle").Execute.Sql(@"CREATE INDEX IX_ITEM_TEMP_EXPORT_ID ON ITEM_TEMP_EXPORT (CourseId)");
		}

		public override void Down()
		{
		}
	}
}

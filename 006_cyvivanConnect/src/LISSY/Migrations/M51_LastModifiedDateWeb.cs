/*
 * Installs, as migration 51, a SQL Server trigger on WEB that sets KURS.ModifiedDate to the
 * current time for each KURS row whose KURS_ID matches the SID of an inserted or updated WEB row,
 * and Down removes that trigger. Up first drops any trigger of the same name, so running it again
 * replaces the old trigger instead of failing.
 */
using FluentMigrator;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(51, "Add trigger to propagate changes in web table to course table.")]
    public class M51_LastModifiedDateWeb : Migration
    {
        public override void Up()
        {
            Execute.Sql(
@"

IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[TR_WEB_SET_KURS_MODIFIEDDATE]'))
DROP TRIGGER [dbo].[TR_WEB_SET_KURS_MODIFIEDDATE]
GO

SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO

CREATE TRIGGER [dbo].[TR_WEB_SET_KURS_MODIFIEDDATE]
    ON [dbo].[WEB]
    AFTER INSERT,UPDATE
AS 
BEGIN
    -- SET NOCOUNT ON added to prevent extra result sets from
    -- interfering with SELECT statements.
    SET NOCOUNT ON;
    UPDATE dbo.KURS
    SET ModifiedDate = GETDATE()
    FROM Inserted
    WHERE KURS.KURS_ID = Inserted.SID
END
GO
");
        }

        public override void Down()
        {
            Execute.Sql(
@"IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[TR_WEB_SET_KURS_MODIFIEDDATE]'))
DROP TRIGGER [dbo].[TR_WEB_SET_KURS_MODIFIEDDATE]
GO");
        }
    }
}

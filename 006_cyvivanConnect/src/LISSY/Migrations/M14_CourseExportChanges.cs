/*
 * Adds a nullable ModifiedDate column to KURS when it is missing, then runs one SQL script that
 * drops the IX_ITEM_UID and TR_KURS_SET_MODIFIEDDATE triggers if they exist. The script then
 * recreates TR_KURS_SET_MODIFIEDDATE so that every insert or update on KURS stamps the touched
 * rows with GETDATE(). Down is empty.
 */
using System;
using System.Linq;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(14, "Course export changes: Remove trigger")]
    public class M14_CourseExportChanges : Migration
    {

        public override void Up()
        {
            // The existence check lets Up run on a database that already has the column without
            // failing on a duplicate column.
            if (!Schema.Table("KURS").Column("ModifiedDate").Exists()) {
                this.Create.Column("ModifiedDate").OnTable("KURS").AsDateTime().Nullable();
            }

            // The GO separators split the script into batches because CREATE TRIGGER must start
            // its own batch. The trigger joins Inserted on KURS_ID, so updating one course
            // restamps only that row.
            this.Execute.Sql(@"

                            IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[IX_ITEM_UID]'))
                                DROP TRIGGER [dbo].[IX_ITEM_UID]
                            GO
                            


                            IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[TR_KURS_SET_MODIFIEDDATE]'))
                                DROP TRIGGER [dbo].[TR_KURS_SET_MODIFIEDDATE]
                            GO


                            SET ANSI_NULLS ON
                            GO

                            SET QUOTED_IDENTIFIER ON
                            GO

                            CREATE TRIGGER [dbo].[TR_KURS_SET_MODIFIEDDATE]
                                ON [dbo].[KURS]
                                AFTER INSERT,UPDATE
                            AS 
                            BEGIN
	                            -- SET NOCOUNT ON added to prevent extra result sets from
	                            -- interfering with SELECT statements.
	                            SET NOCOUNT ON;

                                UPDATE dbo.KURS
                                SET ModifiedDate = GETDATE()
                                FROM Inserted
                                WHERE KURS.KURS_ID = Inserted.KURS_ID

                            END

                            GO");
        }

        /// <summary>
        /// Rolling back leaves both the column and the trigger in place.
        /// </summary>
        public override void Down()
        {
        }
    }

}

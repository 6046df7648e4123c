/*
 * Adds a non-null ModifiedDate column that defaults to GETDATE() to TEILNEHMER and DOZENTEN when
 * those tables exist, and to ADRESSEN, in each case only if the column is missing. When there is
 * no TEILNEHMER_DATA table, it also creates triggers that restamp ModifiedDate on all three tables
 * after each insert or update. Down is empty, so columns and triggers stay after a rollback.
 */
using System.Linq;

using FluentMigrator;
using FluentMigrator.Expressions;

namespace cyvivan.Connect.LISSY.Migrations
{
    [Migration(44, "Add colum LastModified to TN, DOZ, ADR")]
    public class M44_LastModifiedDate : Migration
    {

        public override void Up()
        {
            // Both the table and the column are checked, so a database without TEILNEHMER, or one
            // that already has the column, skips this step. The default lets a NOT NULL column be
            // added to a table that already holds rows.
            if (Schema.Table("TEILNEHMER").Exists() && !Schema.Table("TEILNEHMER").Column("ModifiedDate").Exists())
            {
                Create.Column("ModifiedDate")
                    .OnTable("TEILNEHMER")
                    .AsDateTime()
                    .NotNullable()
                    .WithDefaultValue("GETDATE()");
            }

            // Same two checks as above, applied to DOZENTEN.
            if (Schema.Table("DOZENTEN").Exists() && !Schema.Table("DOZENTEN").Column("ModifiedDate").Exists())
            {
                Create.Column("ModifiedDate")
                    .OnTable("DOZENTEN")
                    .AsDateTime()
                    .NotNullable()
                    .WithDefaultValue("GETDATE()");
            }

            // Unlike the two steps above, this assumes ADRESSEN exists and checks only for the
            // column.
            if (!Schema.Table("ADRESSEN").Column("ModifiedDate").Exists()) {
                Create.Column("ModifiedDate")
                    .OnTable("ADRESSEN")
                    .AsDateTime()
                    .NotNullable()
                    .WithDefaultValue("GETDATE()");
            }

            // Each trigger is dropped if present and then recreated, so the script can run again.
            // The GO lines are needed because CREATE TRIGGER must start its own batch. Each
            // trigger joins Inserted on the table's key: updating one ADRESSEN row sets
            // ModifiedDate on that row alone, and inserting three TEILNEHMER rows stamps exactly
            // those three.
            if (!Schema.Table("TEILNEHMER_DATA").Exists())
            {
                // Triggers erstellen


                Execute.Sql(@"
SET ANSI_NULLS ON
GO

SET QUOTED_IDENTIFIER ON
GO

-- TEILNEHMER

IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[TR_TEILNEHMER_SET_MODIFIEDDATE]'))
    DROP TRIGGER [dbo].[TR_TEILNEHMER_SET_MODIFIEDDATE]
GO

CREATE TRIGGER [dbo].[TR_TEILNEHMER_SET_MODIFIEDDATE]
    ON [dbo].[TEILNEHMER]
    AFTER INSERT,UPDATE
AS 
BEGIN
    -- SET NOCOUNT ON added to prevent extra result sets from
    -- interfering with SELECT statements.
    SET NOCOUNT ON;

    UPDATE dbo.TEILNEHMER
    SET ModifiedDate = GETDATE()
    FROM Inserted
    WHERE TEILNEHMER.TEILN_ID = Inserted.TEILN_ID

END

GO


-- DOZENTEN

IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[TR_DOZENTEN_SET_MODIFIEDDATE]'))
    DROP TRIGGER [dbo].[TR_DOZENTEN_SET_MODIFIEDDATE]
GO


CREATE TRIGGER [dbo].[TR_DOZENTEN_SET_MODIFIEDDATE]
    ON [dbo].[DOZENTEN]
    AFTER INSERT,UPDATE
AS 
BEGIN
    -- SET NOCOUNT ON added to prevent extra result sets from
    -- interfering with SELECT statements.
    SET NOCOUNT ON;

    UPDATE dbo.DOZENTEN
    SET ModifiedDate = GETDATE()
    FROM Inserted
    WHERE DOZENTEN.DOZENT_ID = Inserted.DOZENT_ID

END

GO

-- ADRESSEN

IF  EXISTS (SELECT * FROM sys.triggers WHERE object_id = OBJECT_ID(N'[dbo].[TR_ADRESSEN_SET_MODIFIEDDATE]'))
    DROP TRIGGER [dbo].[TR_ADRESSEN_SET_MODIFIEDDATE]
GO

CREATE TRIGGER [dbo].[TR_ADRESSEN_SET_MODIFIEDDATE]
    ON [dbo].[ADRESSEN]
    AFTER INSERT,UPDATE
AS 
BEGIN
    -- SET NOCOUNT ON added to prevent extra result sets from
    -- interfering with SELECT statements.
    SET NOCOUNT ON;

    UPDATE dbo.ADRESSEN
    SET ModifiedDate = GETDATE()
    FROM Inserted
    WHERE ADRESSEN.ADRESSEN_ID = Inserted.ADRESSEN_ID

END
GO

");
            }

        }

        
        /// <summary>
        /// Nothing is undone, so the ModifiedDate columns and the three triggers remain after
        /// rolling back.
        /// </summary>
        public override void Down()
        {
        }

    }
}

/*
 * Runs the shared base steps for migration 104. Then, on SQL Server only, it executes a script
 * that creates the ERTRAG2KURS_ABW and KURS_VARIANTE tables and adds KURS_VARIANTE_NAME and
 * KURS_VARIANTE_TYP to ANMELDUNG. Each part checks INFORMATION_SCHEMA first and is skipped if its
 * table or column already exists, so the script can be run again. Both new tables reference KURS
 * with cascading delete and update, and GO lines split the script into separate batches.
 */
using FluentMigrator;
using cyvivan.Connect.Migrations.Shared;

namespace cyvivan.Connect.LISSY.Migrations
{
    /// <summary>
    /// Registered under number 104; other database types receive only the base steps.
    /// </summary>
    [Migration(104, "Adds variations to ITEM_ATTENDANT")]
    public class Mi104_AddCourseVariations : Mi104_AddCourseVariationsBase
    {
        /// <summary>
        /// Adds to the base Up rather than replacing it. Down is not overridden, so rolling back
        /// uses the base class's Down alone.
        /// </summary>
        public override void Up()
        {
            // Called first, so the inherited steps are queued before the SQL Server script below.
            base.Up();

            // ist das ERP db, also feste sql variante
            IfDatabase("sqlserver").Execute.Sql(@"
if not exists (
    select 1 from INFORMATION_SCHEMA.TABLES ist
    where ist.TABLE_NAME='ERTRAG2KURS_ABW' 
)
begin
    CREATE TABLE [dbo].[ERTRAG2KURS_ABW](
	[ERTRAG2KURS_ID] [int] NOT NULL, /*mit sq_NextId füllen*/
	[KURS_ID] [int] NOT NULL,
	[ERTRAG_ID] [int] NULL,
	[PREIS] [decimal](14, 2) NULL,
	[MWST] [decimal](5, 2) NULL,
	[DATUM] [datetime] NULL,
	[STATUS] [varchar](30) NULL,
	[INFO] [varchar](50) NULL,
	[TYP] [varchar](1) NULL,
	[ZAHLUNGSPLAN] [varchar](30) NULL,
	[EBAS] [decimal](11, 6) NULL,
	[ROWID] [uniqueidentifier] NOT NULL default newid(),
	[AUTO] [char](1) NULL,
	[LFD] [int] NULL,
	[ABW_GRUPPE] varchar(100) not null,
	CONSTRAINT PK_ERTRAG2KURS_ABW PRIMARY KEY CLUSTERED ([ERTRAG2KURS_ID] ASC)
	 , CONSTRAINT FK_ERTRAG2KURS_KURS_ID  FOREIGN KEY (KURS_ID)
        REFERENCES dbo.KURS(KURS_ID)
        ON DELETE CASCADE
        ON UPDATE CASCADE
	, CONSTRAINT FK_ERTRAG2KURS_ERTRAG_ID  FOREIGN KEY (ERTRAG_ID) REFERENCES dbo.ERTRAG(ERTRAG_ID)
)

    CREATE INDEX [IX_E2KABW_KID_ABWGRUPPE]
    ON [dbo].[ERTRAG2KURS_ABW]([KURS_ID], [ABW_GRUPPE])

end
GO

GO

if not exists (
    select 1 from INFORMATION_SCHEMA.TABLES ist
    where ist.TABLE_NAME='KURS_VARIANTE' 
)
begin
    CREATE TABLE [dbo].[KURS_VARIANTE](
    ID int not null identity(1,1)
    ,[KURS_ID] int not null
    ,[TYP] varchar(100) not null
    ,[NAME] varchar(100) not null
    ,[WEB_ANZEIGE] bit default 0
    ,[E2K_ABW_GRUPPE] varchar(100) null
    ,[TN_MIN]         INT NULL
    ,[TN_MAX]         INT NULL
    ,[TN_PLAN]        INT NULL
    ,[TN_IST]         INT NULL
    ,[TN_WL]          INT NULL
    ,[TN_INTERESSENT] INT NULL
    ,CONSTRAINT PK_KURS_VARIANTE PRIMARY KEY CLUSTERED ([ID] ASC)
    ,CONSTRAINT FK_KURS_VARIANTE_KURS_ID  FOREIGN KEY (KURS_ID)
        REFERENCES dbo.KURS(KURS_ID)
        ON DELETE CASCADE
        ON UPDATE CASCADE
)

    CREATE NONCLUSTERED INDEX IX_KURS_VARIANTE_KURS_ID ON KURS_VARIANTE (KURS_ID)

end
GO

if not exists (
    select 1 from INFORMATION_SCHEMA.COLUMNS isc
    where isc.TABLE_NAME='ANMELDUNG' and isc.COLUMN_NAME = 'KURS_VARIANTE_NAME'
)
	ALTER TABLE ANMELDUNG add 
    [KURS_VARIANTE_NAME]                  VARCHAR(100)     NULL
GO

if not exists (
    select 1 from INFORMATION_SCHEMA.COLUMNS isc
    where isc.TABLE_NAME='ANMELDUNG' and isc.COLUMN_NAME = 'KURS_VARIANTE_TYP'
)
	ALTER TABLE ANMELDUNG add 
    [KURS_VARIANTE_TYP]                   VARCHAR(100)     NULL
GO
");
        } // Up
    } // Mi104_AddCourseVariations
}

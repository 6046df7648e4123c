/*
 * Creates the ITEM_JOBS_GENERIC table, which holds a request type and request XML together with a
 * creation time, a success flag, response XML and a processing time. Up runs only when the table
 * is absent, so repeating it leaves an existing table untouched; Down does nothing.
 */
using cyvivan.Connect.ServiceInterface.DbMigrations;
using FluentMigrator;
using FluentMigrator.Builders.Create.Table;

namespace cyvivan.Connect.Migrations.Shared
{
    /// <summary>
    ///     Adds table ITEM_JOBS_GENERIC
    /// </summary>
    public abstract class M91_AddGenericSqlMessageBase : CyvivanConnectMigrationBase
    {
        /// <inheritdoc />
        public override void Up()
        {
            if (!Schema.Table("ITEM_JOBS_GENERIC").Exists())
            {
                // The columns are defined as a delegate rather than run at once, so one column
                // list can be handed to CreateTable for each database name; root and options are
                // supplied by whoever invokes it.
                TableBuilder table = (root, options) =>
                    root.Create.Table("ITEM_JOBS_GENERIC")
                        .WithColumn("ID")
                        .AsInt32()
                        .PrimaryKey()
                        .WithOptional(ColumnOptions.AutoIncrement, options)
                        .WithColumn("REQUEST_TYPE")
                        .AsString(255)
                        .NotNullable()
                        .WithColumn("REQUEST_XML")
                        .AsXml()
                        .NotNullable()
                        .WithColumn("CREATED_AT")
                        .AsDateTime()
                        .NotNullable()
                        .WithDefault(SystemMethods.CurrentDateTime)
                        .WithColumn("SUCCESS")
                        .AsBoolean()
                        .NotNullable()
                        .WithDefaultValue(0) // BIT needs (0 or 1) should not be default but is within for MS_SQL
                        .WithColumn("RESPONSE_XML")
                        .AsXml()
                        .Nullable()
                        .WithColumn("PROCESSED_AT")
                        .AsDateTime()
                        .Nullable(); ;
                CreateTable("sqlserver", table);
                CreateTable("oracle", table);
                // Only on Oracle, a separate sequence named after the table is created alongside
                // the table.
                IfDatabase("oracle").Create.Sequence("ITEM_JOBS_GENERIC_ID_GEN");
            }
        }

        /// <inheritdoc />
        public override void Down() { }
    }
}

/*
 * Creates three tables, ITEM_V2G_COURSES, ITEM_V2G_ATTS and ITEM_V2G_VENDORS, each only when it
 * does not yet exist, so a partly applied run fills in just the missing ones. Each definition is a
 * delegate passed to CreateTable once for "sqlserver" and once for "oracle". The two tables whose
 * key uses ColumnOptions.AutoIncrement also get an Oracle sequence. The Migration attribute
 * numbers this class 109 directly, and Down does nothing.
 */
using FluentMigrator;
using cyvivan.Connect.ServiceInterface.DbMigrations;

namespace cyvivan.Connect.Migrations.Shared
{


    /// <summary>
    ///     Tables list add 
    /// </summary>
    [Migration(109, "Add Tables for v2g cooperations")]
    public class Mi109_AddCooperationCoursesTableBase : CyvivanConnectMigrationBase
    {
        /// <inheritdoc />
        public override void Up()
        {
            if (!Schema.Table("ITEM_V2G_COURSES").Exists())
            {
                // Besides the key, MasterCourseId and MasterVendorId are required, while
                // LastRegistrationImportAt is explicitly nullable.
                TableBuilder table = (root, options) =>
                    root.Create.Table("ITEM_V2G_COURSES")
                        .WithColumn("Id")
                        .AsInt32()
                        .PrimaryKey()
                        .WithOptional(ColumnOptions.AutoIncrement, options)
                        .WithColumn("MasterCourseId")
                        .AsString(50)
                        .NotNullable()
                        .WithColumn("MasterVendorId")
                        .AsInt32()
                        .NotNullable()
                        .WithColumn("CourseId")
                        .AsString(50)
                        .WithColumn("LastRegistrationImportAt")
                        .AsDateTime()
                        .Nullable();
                CreateTable("sqlserver", table);
                CreateTable("oracle", table);
                // The sequence name follows the same table-name-plus-ID_GEN pattern as the other
                // tables, and the sequence is created only on Oracle.
                IfDatabase("oracle").Create.Sequence("ITEM_V2G_COURSES_ID_GEN");
            }
               
            if (!Schema.Table("ITEM_V2G_ATTS").Exists())
            {
                // PersonId, RegistrationId, RegistrationLevel and CourseId are mandatory, while
                // the external person and registration ids may be null. CourseId here is a
                // 50-character string, like the column of the same name in ITEM_V2G_COURSES.
                TableBuilder table = (root, options) =>
                root.Create.Table("ITEM_V2G_ATTS")
                    .WithColumn("Id")
                    .AsInt32()
                    .PrimaryKey()
                    .WithOptional(ColumnOptions.AutoIncrement, options)
                    .WithColumn("ExternalPersonId")
                    .AsString(50)
                    .Nullable()
                    .WithColumn("ExternalRegistrationId")
                    .AsString(50)
                    .Nullable()
                    .WithColumn("PersonId")
                    .AsInt32()
                    .NotNullable()
                    .WithColumn("RegistrationId")
                    .AsInt32()
                    .NotNullable()
                    .WithColumn("RegistrationLevel")
                    .AsString(50)
                    .NotNullable()
                    .WithColumn("CourseId")
                    .AsString(50)
                    .NotNullable();
                CreateTable("sqlserver", table);
                CreateTable("oracle", table);
                IfDatabase("oracle").Create.Sequence("ITEM_V2G_ATTS_ID_GEN");
            }

            if (!Schema.Table("ITEM_V2G_VENDORS").Exists())
            {
                // VendorId is a primary key with no AutoIncrement option, so inserts must supply
                // its value.
                TableBuilder table = (root, options) =>
                    root.Create.Table("ITEM_V2G_VENDORS")
                        .WithColumn("VendorId")
                        .AsInt32()
                        .PrimaryKey()
                        .WithColumn("VendorName")
                        .AsString(100)
                        .Nullable()
                        .WithColumn("PersonId")
                        .AsInt32()
                        .Nullable();

                // No sequence follows this table, which matches its key having no generator.
                CreateTable("sqlserver", table);
                CreateTable("oracle", table);
            }
        }

        /// <inheritdoc />
        public override void Down() { }
    }
}

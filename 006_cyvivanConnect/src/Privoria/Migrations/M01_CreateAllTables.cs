/*
 * Defines FluentMigrator schema migrations for the item tables, each tagged with a Migration
 * number from 35 to 69. The runner applies them in order of that number, not in the order the
 * classes appear here. Each Up builds schema expressions that the runner then executes, and Down,
 * where it has a body, removes or restores columns when a version is rolled back. Several steps
 * use IfDatabase so that SQL Server and Oracle get different statements for the same change.
 * Version 48 builds on 35 and 46: it drops the columns they added and links a new submodule table
 * to ITEM_ORDERDETAILS.
 */
using System;
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
    /// <summary>
    /// Version 69 widens three id columns to 50 characters and rebuilds the UserAccountId index
    /// around that change.
    /// </summary>
    [Migration(69, "Enlarge item id fields from x to 50 char.")]
    public class M69_AlterItemIdsColumns : Migration
    {
        private const String Table = "ITEM_ORDERS";
        private const String Index = "IX_ITEMORDERS_USERACCOUNTID";
        public override void Up()
        {
            // SQL Server will not alter a column that an index depends on, so the index is dropped
            // first if it exists. The check runs when Up builds its expressions.
            if (Schema.Table(Table).Index(Index).Exists())
            {
                this.Delete.Index(Index).OnTable(Table);
            }
            
            // The SQL Server statements restate Nullable, because ALTER COLUMN there redefines the
            // whole column.
            this.IfDatabase("sqlserver").Alter.Table("ITEM_ATTS").AlterColumn("PersonId").AsString(50).Nullable();
            this.IfDatabase("sqlserver").Alter.Table("ITEM_ORDERS").AlterColumn("UserAccountId").AsString(50).Nullable().AlterColumn("BillToAddressId").AsString(50).Nullable();

            // Oracle's MODIFY keeps the existing nullability when none is given, and it raises an
            // error if NULL is restated on a column that is already nullable. That is why the
            // Oracle branch sets only the length.
            this.IfDatabase("oracle").Alter.Table("ITEM_ATTS").AlterColumn("PersonId").AsString(50);
            this.IfDatabase("oracle").Alter.Table("ITEM_ORDERS").AlterColumn("UserAccountId").AsString(50).AlterColumn("BillToAddressId").AsString(50);
            
            // The index is recreated on both databases once the columns are wide. Because any old
            // copy was dropped above, this create does not hit a name clash.
            this.Create.Index(Index).OnTable(Table).OnColumn("UserAccountId").Ascending();            
        }

        /// <summary>
        /// The body is empty, so rolling back past 69 keeps the wider columns and the rebuilt
        /// index.
        /// </summary>
        public override void Down()
        {
            
        }
    }
    
    [Migration(54, "Add index to ITEM_ORDERDETAILS.COURSE_ID.")]
    public class M54_AddOrderDetailCourseIdIndex : Migration
    {
        public override void Up()
        {
            const string tableName = "ITEM_ORDERDETAILS";
            const string courseIdIndex = "IX_ITEM_ORDERDETAILS_COURSEID";
            // Each index is created only if it is missing, so Up also runs without a
            // duplicate-name error where the index already exists.
            if (!Schema.Table(tableName).Index(courseIdIndex).Exists())
            {
                Create.Index(courseIdIndex).OnTable(tableName).OnColumn("CourseId");
            }
            
            const string jobsTableName = "ITEM_JOBS_MAIL";
            const string dtxIdIndex = "IX_ITEMJOBSMAIL_DTXID";
            if (!Schema.Table(jobsTableName).Index(dtxIdIndex).Exists())
            {
                Create.Index(dtxIdIndex).OnTable(jobsTableName).OnColumn("DataContextId");
            }
        }

        public override void Down()
        {
            
        }
    }

    [Migration(53, "Enlarge field item_orders.token from 50 to 2000 char.")]
    public class M53_EnlargeToken : Migration
    {
        private const String Table = "ITEM_ORDERS";
        private const String Column = "Token";

        public override void Up()
        {
            // This raises Token from 50 to 2000 characters. Oracle again gets no nullability
            // clause, for the same reason as in version 69.
            this.IfDatabase("sqlserver").Alter.Table(Table).AlterColumn(Column).AsString(2000).Nullable();
            this.IfDatabase("oracle").Alter.Table(Table).AlterColumn(Column).AsString(2000);            
        }

        public override void Down()
        {
            
        }
    }
    
    [Migration(48, "Create table to store submodule infos.")]
    public class M48_CreateItemSubModules : Migration
    {
        private const String Table = "ITEM_SUBMODULES";

        public override void Up()
        {
            //Entfernen der alten Spalten aus der ITEM_ORDERDETAILS             
            this.IfDatabase("sqlserver").Delete.Column("SUBMODULENAME").Column("SUBMODULEPICKMAX").Column("SUBMODULEPICKMIN").Column("MAINMODULEID").FromTable("ITEM_ORDERDETAILS");
            // Oracle drops all four columns in one raw ALTER TABLE with a parenthesised list. Two
            // of these columns come from version 46, one from 35 and one from 46's group.
            this.IfDatabase("oracle").Execute.Sql("alter table ITEM_ORDERDETAILS drop (MAINMODULEID,SUBMODULENAME,SUBMODULEPICKMAX,SUBMODULEPICKMIN)");
            /* Sollte Unterangebote für Stunden, Lessons oder andere Submodule geben.
             * ... und in den Orderdetails, wird dann in submodule_id die Id des Submodules stehen.
             */
            this.IfDatabase("sqlserver").Create.Table(Table)
                .WithColumn("id").AsInt64().Identity().PrimaryKey().NotNullable()
                .WithColumn("main_module_id").AsInt64().NotNullable()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("pick_min").AsInt32().Nullable()
                .WithColumn("pick_max").AsInt32().Nullable()
                .WithColumn("fee_strategy").AsString(50).Nullable();
            // Unlike the SQL Server table, the Oracle id column has no Identity, and the sequence
            // created below sits beside it.
            this.IfDatabase("oracle").Create.Table(Table)
                .WithColumn("id").AsInt64().PrimaryKey().NotNullable()
                .WithColumn("main_module_id").AsInt64().NotNullable()
                .WithColumn("name").AsString(50).NotNullable()
                .WithColumn("pick_min").AsInt32().Nullable()
                .WithColumn("pick_max").AsInt32().Nullable()
                .WithColumn("fee_strategy").AsString(50).Nullable();


            this.IfDatabase("oracle").Create.Sequence(Table + "_ID_GEN");
            // Each submodule row points at an ITEM_ORDERDETAILS row through main_module_id.
            // Inserts therefore need an existing order detail Id.
            this.Create.ForeignKey("FK_ITEM_SUBMOD_MAINID")
                .FromTable(Table)
                .ForeignColumn("main_module_id")
                .ToTable("ITEM_ORDERDETAILS")
                .PrimaryColumn("Id");

            // Order details now refer to their submodule through this nullable column. Existing
            // rows get null.
            this.Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("submodule_id").AsInt64().Nullable();
        }

        public override void Down()
        {
            // Only the three columns from version 46 are re-added. MainModuleId from version 35 is
            // not restored here.
            this.Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("SubModuleName").AsString(100).Nullable()
                .AddColumn("SubModulePickMax").AsInt32().Nullable()
                .AddColumn("SubModulePickMin").AsInt32().Nullable();

            // Dropping the table also removes the FK_ITEM_SUBMOD_MAINID constraint defined on it.
            this.Delete.Table(Table);
            this.IfDatabase("oracle").Delete.Sequence(Table + "_ID_GEN");
            
            this.Delete.Column("submodule_id").FromTable("ITEM_ORDERDETAILS");            
        }
    }
    
    [Migration(46, "Add additional sub module  infos to order details table.")]
    public class M46_AddSubModulInfos : Migration
    {
        public override void Up()
        {
            this.Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("SubModuleName").AsString(100).Nullable()
                .AddColumn("SubModulePickMax").AsInt32().Nullable()
                .AddColumn("SubModulePickMin").AsInt32().Nullable();
        }

        public override void Down()
        {
            this.Delete.Column("SubModuleName").Column("SubModulePickMax").Column("SubModulePickMin").FromTable("ITEM_ORDERDETAILS");
        }
    }


    [Migration(35, "Add main module id to order details table.")]
    public class M35_AddMainModuleId : Migration
    {
        public override void Up()
        {
            // NotNullable needs the default of 0 so that rows already in the table get a value
            // when the column is added.
            Alter.Table("ITEM_ORDERDETAILS")
                .AddColumn("MainModuleId").AsInt64().NotNullable().WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("MainModuleId").FromTable("ITEM_ORDERDETAILS");
        }
    }


    [Migration(36, "Add main module id to order details table.")]
    public class M36_AddHashCode : Migration
    {
        public override void Up()
        {
            // Existing rows in ITEM_WEB_CHANGES start with HashCode 0, which the default fills in.
            Alter.Table("ITEM_WEB_CHANGES")
                .AddColumn("HashCode").AsInt32().NotNullable().WithDefaultValue(0);
        }

        public override void Down()
        {
            Delete.Column("HashCode").FromTable("ITEM_WEB_CHANGES");
        }
    }

    [Migration(37, "Add condition to mail jobs")]
    public class M37_AddItemJobsMailCondition : Migration
    {
        public override void Up()
        {
            // The column is nullable, so mail jobs that were stored before this version simply
            // have no Condition.
            Alter.Table("ITEM_JOBS_MAIL")
                .AddColumn("Condition").AsString(30).Nullable();
        }

        public override void Down()
        {
            Delete.Column("Condition").FromTable("ITEM_JOBS_MAIL");
        }
    }

    [Migration(38, "Add Branch Id to internal logins")]
    public class M38_AddBranchId : Migration
    {
        public override void Up()
        {
            // A nullable branch_id leaves existing internal logins without a branch.
            Alter.Table("ITEM_LOGINS_INTERNAL")
                .AddColumn("branch_id").AsInt32().Nullable();
        }

        public override void Down()
        {
            Delete.Column("branch_id").FromTable("ITEM_LOGINS_INTERNAL");
        }
    }
    
     [Migration(39, "Add survey field to order.")]
    public class M39_AddSurvey : Migration
    {
        public override void Up()
        {
            // Survey holds at most 25 characters, and orders placed before this version keep null.
            Alter.Table("ITEM_ORDERS")
                .AddColumn("Survey").AsString(25).Nullable();
        }

        public override void Down()
        {
            Delete.Column("Survey").FromTable("ITEM_ORDERS");
        }
    }
    
}

/*
 * Creates the schema for item feedback: question sets, their questions, each question's options,
 * responses to a set, and the individual answer values. Up works through the five tables in
 * dependency order, so each foreign key's target table is built first. Each table's columns are
 * described once as a TableBuilder lambda, and CreateTable runs it twice, scoped to SQL Server and
 * to Oracle. The two runs differ only in the primary-key options chosen. Oracle also gets a named
 * sequence per table, while foreign keys and indexes are declared once for every database.
 */
namespace cyvivan.Connect.Migrations.Shared
{
    using System;
    using FluentMigrator;
    using FluentMigrator.Builders.Create.Table;
    using FluentMigrator.Builders.IfDatabase;
    using System.Data;
    using cyvivan.Connect.ServiceInterface.DbMigrations;

    public abstract class M81_AddFeedbackTablesBase : Migration
    {
        /// <summary>
        /// Primary-key options for engines other than Oracle: one entry that applies Identity() to
        /// the column.
        /// </summary>
        private static readonly Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax>[] s_identityOptions =
        {
            e => e.Identity()
        };

        /// <summary>
        /// Empty option set used for Oracle, where the table gets no identity column and a separate
        /// sequence is created beside it.
        /// </summary>
        private static readonly Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax>[] s_no_identityOptions =
        {};

        /// <summary>
        /// Builds one table's definition from a database-scoped expression root and the primary-key
        /// options CreateTable picked for that database.
        /// </summary>
        protected delegate ICreateTableColumnOptionOrWithColumnSyntax TableBuilder(IIfDatabaseExpressionRoot root, Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax>[] options);

        /// <summary>
        /// Case-insensitive substring test, so "oracle" or "Oracle" yields isOracle true and the
        /// empty option set; "sqlserver" yields the Identity() option. Wrapping the builder in
        /// IfDatabase(dbType) means only the expressions for the database actually being migrated
        /// take effect.
        /// </summary>
        protected ICreateTableColumnOptionOrWithColumnSyntax CreateTable(string dbType, TableBuilder tableBuilder)
        {
            var isOracle = dbType.ToLower().Contains("orac");

            var root = IfDatabase(dbType);

            return tableBuilder(root, isOracle ? s_no_identityOptions : s_identityOptions);
        }

        /// <summary>
        /// Each block is guarded by an existence check, so a table that already exists is skipped
        /// along with its sequence, foreign keys and indexes. The block order matters:
        /// ITEM_FEEDBACK_QN_SETS must precede ITEM_FEEDBACK_QNS and ITEM_FEEDBACK_RESPS, and
        /// ITEM_FEEDBACK_RESP_VALUES comes last because it references three earlier tables.
        /// </summary>
        public override void Up()
        {
            if(!Schema.Table("ITEM_FEEDBACK_QN_SETS").Exists())
            {
                // The same lambda is passed to CreateTable once per database, so the column list
                // is written a single time.
                TableBuilder table = (root, pkOptions) =>
                    root.Create.Table("ITEM_FEEDBACK_QN_SETS")

                        .WithColumn("ID").AsInt64().PrimaryKey().AddPkOptions(pkOptions)
                        .WithColumn("EXTERNAL_ID").AsString(50).Nullable()
                        .WithColumn("NAME").AsString(255).NotNullable()
                        .WithColumn("DESCRIPTION").AsString(int.MaxValue).Nullable()
                        .WithColumn("CREATED").AsDateTime().Nullable()
                        .WithColumn("MODIFIED").AsDateTime().Nullable();

                CreateTable("sqlserver", table);
                CreateTable("oracle", table);

                // Created only for Oracle, which got no identity column above.
                IfDatabase("oracle").Create.Sequence("ITEM_FB_QNSETS_ID_GEN");

                // Unique index on EXTERNAL_ID; the column is nullable, and it is not scoped by
                // IfDatabase, so it applies to every database.
                Create.Index("IX_ITEMFBQNSETS_EXTERNAL_ID")
                    .OnTable("ITEM_FEEDBACK_QN_SETS").OnColumn("EXTERNAL_ID").Unique();
            }

            if(!Schema.Table("ITEM_FEEDBACK_QNS").Exists())
            {
                TableBuilder table = (root, pkOptions) =>
                    root.Create.Table("ITEM_FEEDBACK_QNS")

                        .WithColumn("ID").AsInt64().PrimaryKey().AddPkOptions(pkOptions)
                        .WithColumn("EXTERNAL_ID").AsString(50).Nullable()
                        .WithColumn("QN_SET_ID").AsInt64().NotNullable()
                        .WithColumn("POSITION").AsInt32().Nullable()
                        .WithColumn("NAME").AsString(255).NotNullable()
                        .WithColumn("TYPE").AsString(100).NotNullable()
                        .WithColumn("CREATED").AsDateTime().Nullable()
                        .WithColumn("MODIFIED").AsDateTime().Nullable();

                CreateTable("sqlserver", table);
                CreateTable("oracle", table);

                IfDatabase("oracle").Create.Sequence("ITEM_FB_QNS_ID_GEN");

                // Cascade rule: deleting a question set deletes its questions.
                Create.ForeignKey("FK_ITEM_FBQN_QN_SET_ID")
                    .FromTable("ITEM_FEEDBACK_QNS").ForeignColumn("QN_SET_ID")
                    .ToTable("ITEM_FEEDBACK_QN_SETS").PrimaryColumn("ID").OnDelete(Rule.Cascade);

                Create.Index("IX_ITEM_FBQN_EXTERNAL_ID")
                    .OnTable("ITEM_FEEDBACK_QNS").OnColumn("EXTERNAL_ID").Unique();
            }

            if(!Schema.Table("ITEM_FEEDBACK_QN_OPTIONS").Exists())
            {
                // Unlike the other tables, options carry no EXTERNAL_ID column and get no index.
                TableBuilder table = (root, pkOptions) =>
                    root.Create.Table("ITEM_FEEDBACK_QN_OPTIONS")

                        .WithColumn("ID").AsInt64().PrimaryKey().AddPkOptions(pkOptions)
                        .WithColumn("QUESTION_ID").AsInt64().NotNullable()
                        .WithColumn("VALUE").AsString(255).NotNullable()
                        .WithColumn("DESCRIPTION").AsString(255).NotNullable()
                        .WithColumn("CREATED").AsDateTime().Nullable()
                        .WithColumn("MODIFIED").AsDateTime().Nullable();

                CreateTable("sqlserver", table);
                CreateTable("oracle", table);

                IfDatabase("oracle").Create.Sequence("ITEM_FB_QNOPTS_ID_GEN");

                // Cascade rule: deleting a question deletes its options.
                Create.ForeignKey("FK_ITEM_FBQNO_QUESTION_ID")
                    .FromTable("ITEM_FEEDBACK_QN_OPTIONS").ForeignColumn("QUESTION_ID")
                    .ToTable("ITEM_FEEDBACK_QNS").PrimaryColumn("ID").OnDelete(Rule.Cascade);
            }

            if(!Schema.Table("ITEM_FEEDBACK_RESPS").Exists())
            {
                TableBuilder table = (root, pkOptions) =>
                    root.Create.Table("ITEM_FEEDBACK_RESPS")

                        .WithColumn("ID").AsInt64().PrimaryKey().AddPkOptions(pkOptions)
                        .WithColumn("EXTERNAL_ID").AsString(50).Nullable()
                        .WithColumn("TARGET_ID").AsAnsiString(50).NotNullable()
                        .WithColumn("SENDER_ID").AsAnsiString(50).NotNullable()
                        .WithColumn("QN_SET_ID").AsInt64().NotNullable()
                        .WithColumn("CREATED").AsDateTime().Nullable()
                        .WithColumn("MODIFIED").AsDateTime().Nullable();

                CreateTable("sqlserver", table);
                CreateTable("oracle", table);

                IfDatabase("oracle").Create.Sequence("ITEM_FEEDBACK_ID_GEN");

                // Cascade rule: deleting a question set also deletes its responses.
                Create.ForeignKey("FK_ITEM_FBRSP_QN_SET_ID")
                    .FromTable("ITEM_FEEDBACK_RESPS").ForeignColumn("QN_SET_ID")
                    .ToTable("ITEM_FEEDBACK_QN_SETS").PrimaryColumn("ID").OnDelete(Rule.Cascade);

                Create.Index("IX_ITEM_FBRSP_EXTERNAL_ID")
                    .OnTable("ITEM_FEEDBACK_RESPS").OnColumn("EXTERNAL_ID").Unique();
            }

            if(!Schema.Table("ITEM_FEEDBACK_RESP_VALUES").Exists())
            {
                TableBuilder table = (root, pkOptions) =>
                    root.Create.Table("ITEM_FEEDBACK_RESP_VALUES")

                        .WithColumn("ID").AsInt64().PrimaryKey().AddPkOptions(pkOptions)
                        .WithColumn("EXTERNAL_ID").AsString(50).Nullable()
                        .WithColumn("QUESTION_ID").AsInt64().NotNullable()
                        .WithColumn("RESPONSE_ID").AsInt64().NotNullable()
                        .WithColumn("OPTION_ID").AsInt64().Nullable()
                        .WithColumn("VALUE").AsString(int.MaxValue).NotNullable()
                        .WithColumn("CREATED").AsDateTime().Nullable()
                        .WithColumn("MODIFIED").AsDateTime().Nullable();

                CreateTable("sqlserver", table);
                CreateTable("oracle", table);

                IfDatabase("oracle").Create.Sequence("ITEM_FB_RSPVAL_ID_GEN");

                // These three foreign keys declare no OnDelete rule, unlike the cascading keys on
                // the earlier tables.
                Create.ForeignKey("FK_ITEM_FB_RSPVAL_RESPONSE_ID")
                    .FromTable("ITEM_FEEDBACK_RESP_VALUES").ForeignColumn("RESPONSE_ID")
                    .ToTable("ITEM_FEEDBACK_RESPS").PrimaryColumn("ID");

                Create.ForeignKey("FK_ITEM_FB_RSPVAL_QUESTION_ID")
                    .FromTable("ITEM_FEEDBACK_RESP_VALUES").ForeignColumn("QUESTION_ID")
                    .ToTable("ITEM_FEEDBACK_QNS").PrimaryColumn("ID");

                Create.ForeignKey("FK_ITEM_FB_RSPVAL_LABEL_ID")
                    .FromTable("ITEM_FEEDBACK_RESP_VALUES").ForeignColumn("OPTION_ID")
                    .ToTable("ITEM_FEEDBACK_QN_OPTIONS").PrimaryColumn("ID");

                // This EXTERNAL_ID index omits Unique(), unlike the indexes on the question-set,
                // question and response tables.
                Create.Index("IX_ITEM_FB_RSPVAL_EXTERNAL_ID")
                    .OnTable("ITEM_FEEDBACK_RESP_VALUES").OnColumn("EXTERNAL_ID");
            }
        }

        public override void Down()
        {
        }
    }
}

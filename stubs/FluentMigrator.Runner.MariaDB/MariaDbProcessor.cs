// Stand-in for FluentMigrator's SQL Server and Oracle processors and generators. The course database here is a
// MariaDB (see stubs/ServiceStack/OrmLite): the processors open MySqlConnector connections through the OrmLite
// stand-in's dialect providers (session sql_mode MSSQL or ORACLE) and report the database type "SqlServer" or
// "Oracle", so the migrations' IfDatabase("sqlserver"/"oracle") steps run. DDL comes from FluentMigrator's MySQL
// generator with what MariaDB needs besides (sequences, custom column types, expression index columns); the SQL texts
// of Execute.Sql steps pass MigrationSqlAdapter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FluentMigrator.Expressions;
using FluentMigrator.Model;
using FluentMigrator.Runner.Generators;
using FluentMigrator.Runner.Generators.MySql;
using FluentMigrator.Runner.Helpers;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors.MySql;
using log4net;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ServiceStack.OrmLite;
using ServiceStack.OrmLite.Oracle;
using ServiceStack.OrmLite.SqlServer;

namespace FluentMigrator.Runner.Processors.MariaDB
{
    public abstract class MariaDbProcessor : MySqlProcessor
    {
        private readonly IOrmLiteDialectProvider _dialect;

        protected MariaDbProcessor(IOrmLiteDialectProvider dialect, MySqlDbFactory factory, MariaDbGenerator generator,
            ILogger<MySqlProcessor> logger, IOptionsSnapshot<ProcessorOptions> options, IConnectionStringAccessor connectionStringAccessor)
            : base(factory, generator, logger, options, connectionStringAccessor)
        {
            _dialect = dialect;
            Connection = dialect.CreateConnection(connectionStringAccessor.ConnectionString);
            Adapter = new MigrationSqlAdapter(ReadScalar, dialect.RewriteSql);
        }

        protected MigrationSqlAdapter Adapter { get; }

        public override IList<string> DatabaseTypeAliases { get; } = new List<string>();

        /// <summary>The SQL text of an Execute.Sql step, as MariaDB statements.</summary>
        protected abstract IEnumerable<string> Adapt(string sql);

        protected override void EnsureConnectionIsOpen()
        {
            if (Connection.State == ConnectionState.Open) return;
            Connection.Open();
            _dialect.InitConnection(Connection);
        }

        public override void Execute(string template, params object[] args)
        {
            foreach (var statement in Adapt(string.Format(template, args)))
                Process(statement);
        }

        public override bool SequenceExists(string schemaName, string sequenceName) =>
            Exists("select 1 from information_schema.tables where table_schema = DATABASE() and table_type = 'SEQUENCE' and table_name = '{0}'",
                FormatHelper.FormatSqlEscape(sequenceName));

        /// <summary>
        /// RENAME COLUMN (MariaDB 10.5): the old name without trailing blanks, which SQL Server ignores (M19 names
        /// "InternalOrderId "); the MySQL processor would look the column type up in every database of the server.
        /// </summary>
        public override void Process(RenameColumnExpression expression)
        {
            var quoter = new MySqlQuoter();
            Process($"ALTER TABLE {quoter.QuoteTableName(expression.TableName)} RENAME COLUMN " +
                    $"{quoter.QuoteColumnName(expression.OldName.TrimEnd())} TO {quoter.QuoteColumnName(expression.NewName)}");
        }

        /// <summary>
        /// InnoDB keeps a foreign key's columns indexed: where the index to drop is the only one on them (InnoDB drops
        /// its own when another is created), an index named after the foreign key takes its place first.
        /// </summary>
        public override void Process(DeleteIndexExpression expression)
        {
            var fk = ReadScalar(string.Format(
                "select k.constraint_name from information_schema.key_column_usage k join information_schema.statistics s " +
                "on s.table_schema = k.table_schema and s.table_name = k.table_name and s.column_name = k.column_name and s.seq_in_index = 1 " +
                "where k.table_schema = DATABASE() and k.table_name = '{0}' and s.index_name = '{1}' and k.referenced_table_name is not null " +
                "and not exists (select 1 from information_schema.statistics o where o.table_schema = k.table_schema and o.table_name = k.table_name " +
                "and o.column_name = k.column_name and o.seq_in_index = 1 and o.index_name <> s.index_name)",
                FormatHelper.FormatSqlEscape(expression.Index.TableName), FormatHelper.FormatSqlEscape(expression.Index.Name))) as string;
            if (fk != null)
            {
                var quoter = new MySqlQuoter();
                var columns = Read("select column_name from information_schema.statistics where table_schema = DATABASE() and table_name = '{0}' and index_name = '{1}' order by seq_in_index",
                    FormatHelper.FormatSqlEscape(expression.Index.TableName), FormatHelper.FormatSqlEscape(expression.Index.Name)).Tables[0].Rows
                    .Cast<DataRow>().Select(row => quoter.QuoteColumnName((string)row[0]));
                Process($"CREATE INDEX {quoter.QuoteIndexName(fk, null)} ON {quoter.QuoteTableName(expression.Index.TableName)} ({string.Join(", ", columns)})");
            }
            base.Process(expression);
        }

        /// <summary>The first value the query returns, or null.</summary>
        protected object ReadScalar(string sql)
        {
            EnsureConnectionIsOpen();
            using (var command = CreateCommand(sql))
            {
                var value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }
    }

    public class MariaDbSqlServerProcessor : MariaDbProcessor
    {
        public MariaDbSqlServerProcessor(MySqlDbFactory factory, MariaDbGenerator generator, ILogger<MySqlProcessor> logger,
            IOptionsSnapshot<ProcessorOptions> options, IConnectionStringAccessor connectionStringAccessor)
            : base(new SqlServerOrmLiteDialectProvider(), factory, generator, logger, options, connectionStringAccessor)
        {
        }

        public override string DatabaseType => "SqlServer";

        protected override IEnumerable<string> Adapt(string sql) => Adapter.ForSqlServer(sql);
    }

    public class MariaDbOracleProcessor : MariaDbProcessor
    {
        public MariaDbOracleProcessor(MySqlDbFactory factory, MariaDbGenerator generator, ILogger<MySqlProcessor> logger,
            IOptionsSnapshot<ProcessorOptions> options, IConnectionStringAccessor connectionStringAccessor)
            : base(new OracleOrmLiteDialectProvider(false, true), factory, generator, logger, options, connectionStringAccessor)
        {
        }

        public override string DatabaseType => "Oracle";

        protected override IEnumerable<string> Adapt(string sql) => Adapter.ForOracle(sql);

        /// <summary>Oracle's MODIFY keeps the nullability of the column where the step names none.</summary>
        public override void Process(AlterColumnExpression expression)
        {
            if (expression.Column.IsNullable == null)
            {
                var nullable = ReadScalar(string.Format(
                    "select is_nullable from information_schema.columns where table_schema = DATABASE() and table_name = '{0}' and column_name = '{1}'",
                    FormatHelper.FormatSqlEscape(expression.TableName), FormatHelper.FormatSqlEscape(expression.Column.Name)));
                expression.Column.IsNullable = "YES".Equals(nullable as string, StringComparison.OrdinalIgnoreCase);
            }
            base.Process(expression);
        }

        /// <summary>
        /// A sequence named after a table (&lt;table&gt;_ID_GEN or ITEM_&lt;table&gt;_ID_GEN) gives that table's key on insert,
        /// as the Oracle database's insert triggers do: a key left NULL or 0 takes the next value, which CURRVAL then reads.
        /// </summary>
        public override void Process(CreateSequenceExpression expression)
        {
            base.Process(expression);
            var name = expression.Sequence.Name;
            if (!name.EndsWith("_ID_GEN", StringComparison.OrdinalIgnoreCase)) return;
            var table = name.Substring(0, name.Length - "_ID_GEN".Length);
            if (!TableExists(null, table) && table.StartsWith("ITEM_", StringComparison.OrdinalIgnoreCase)) table = table.Substring("ITEM_".Length);
            if (TableExists(null, table)) KeyTrigger(table, name);
        }

        public override void Process(CreateTableExpression expression)
        {
            base.Process(expression);
            foreach (var sequence in new[] { expression.TableName + "_ID_GEN", "ITEM_" + expression.TableName + "_ID_GEN" })
                if (SequenceExists(null, sequence)) KeyTrigger(expression.TableName, sequence);
        }

        /// <summary>The table's insert trigger for its one-column primary key (a renamed table's earlier one is replaced).</summary>
        private void KeyTrigger(string table, string sequence)
        {
            var keys = Read("select column_name from information_schema.key_column_usage where table_schema = DATABASE() and table_name = '{0}' and constraint_name = 'PRIMARY'",
                FormatHelper.FormatSqlEscape(table)).Tables[0].Rows;
            if (keys.Count != 1) return;
            var key = (string)keys[0][0];
            foreach (DataRow trigger in Read("select trigger_name from information_schema.triggers where trigger_schema = DATABASE() and event_object_table = '{0}' " +
                "and action_timing = 'BEFORE' and event_manipulation = 'INSERT'", FormatHelper.FormatSqlEscape(table)).Tables[0].Rows)
                Process($"DROP TRIGGER {trigger[0]}");
            Process($"CREATE TRIGGER TR_{table}_ID BEFORE INSERT ON {table} FOR EACH ROW " +
                $"SET NEW.{key} = CASE WHEN NEW.{key} IS NULL OR NEW.{key} = 0 THEN NEXT VALUE FOR {sequence} ELSE NEW.{key} END");
        }
    }

    /// <summary>
    /// FluentMigrator's MySQL 5 DDL, plus what the SQL Server and Oracle steps need on MariaDB: sequences, the custom
    /// column types of the migrations (MigrationSqlAdapter.ColumnType) and indexes on lower(column).
    /// </summary>
    public class MariaDbGenerator : MySql5Generator
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(MariaDbGenerator));
        private static readonly Regex ExpressionColumn = new Regex(@"^\s*(lower|upper)\s*\(\s*(\w+)\s*\)\s*$", RegexOptions.IgnoreCase);

        public MariaDbGenerator(IOptions<GeneratorOptions> options)
            : base(new MySqlQuoter(), new MariaDbTypeMap(), options)
        {
        }

        public override string Generate(CreateSequenceExpression expression)
        {
            var seq = expression.Sequence;
            var sql = new StringBuilder("CREATE SEQUENCE " + Quoter.QuoteSequenceName(seq.Name, null));
            if (seq.StartWith != null) sql.Append(" START WITH " + seq.StartWith);
            if (seq.Increment != null) sql.Append(" INCREMENT BY " + seq.Increment);
            if (seq.MinValue != null) sql.Append(" MINVALUE " + seq.MinValue);
            if (seq.MaxValue != null) sql.Append(" MAXVALUE " + seq.MaxValue);
            if (seq.Cache != null) sql.Append(" CACHE " + seq.Cache);
            if (seq.Cycle) sql.Append(" CYCLE");
            return sql.ToString();
        }

        public override string Generate(DeleteSequenceExpression expression) =>
            "DROP SEQUENCE " + Quoter.QuoteSequenceName(expression.SequenceName, null);

        public override string Generate(CreateTableExpression expression)
        {
            MapCustomTypes(expression.Columns);
            return base.Generate(expression);
        }

        public override string Generate(CreateColumnExpression expression)
        {
            MapCustomTypes(new[] { expression.Column });
            return base.Generate(expression);
        }

        public override string Generate(AlterColumnExpression expression)
        {
            MapCustomTypes(new[] { expression.Column });
            return base.Generate(expression);
        }

        /// <summary>MariaDB indexes no expression; lower(x)/upper(x) index x, which compares case-insensitively here.</summary>
        public override string Generate(CreateIndexExpression expression)
        {
            foreach (var column in expression.Index.Columns)
            {
                var m = ExpressionColumn.Match(column.Name);
                if (!m.Success) continue;
                s_log.InfoFormat("Index {0}: column {1} instead of {2}", expression.Index.Name, m.Groups[2].Value, column.Name);
                column.Name = m.Groups[2].Value;
            }
            return base.Generate(expression);
        }

        private static void MapCustomTypes(IEnumerable<ColumnDefinition> columns)
        {
            foreach (var column in columns.Where(c => c.Type == null && c.CustomType != null))
                column.CustomType = MigrationSqlAdapter.ColumnType(column.CustomType);
        }
    }

    /// <summary>
    /// MySQL 5 types; strings in the database's character set, those longer than SQL Server's NVARCHAR(4000) as LONGTEXT
    /// (NVARCHAR(MAX), NCLOB), and XML as LONGTEXT.
    /// </summary>
    public class MariaDbTypeMap : MySql5TypeMap
    {
        protected override void SetupMySqlTypeMaps()
        {
            base.SetupMySqlTypeMaps();
            SetTypeMap(DbType.String, "VARCHAR(255)");
            SetTypeMap(DbType.String, "VARCHAR($size)", 4000);
            SetTypeMap(DbType.StringFixedLength, "CHAR(255)");
            SetTypeMap(DbType.StringFixedLength, "CHAR($size)", StringCapacity);
            foreach (var size in new[] { VarcharCapacity, TextCapacity, MediumTextCapacity, LongTextCapacity })
            {
                SetTypeMap(DbType.String, "LONGTEXT", size);
                SetTypeMap(DbType.StringFixedLength, "LONGTEXT", size);
            }
            SetTypeMap(DbType.Xml, "LONGTEXT");
        }
    }
}

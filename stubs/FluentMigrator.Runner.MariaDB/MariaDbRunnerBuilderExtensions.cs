// Stand-in for FluentMigrator.Runner.SqlServer and FluentMigrator.Runner.Oracle: AddSqlServer() and AddOracleManaged()
// register a processor for the MariaDB that stands in for the course database (see MariaDbProcessor.cs).
using FluentMigrator.Runner.Generators.MySql;
using FluentMigrator.Runner.Processors.MariaDB;
using FluentMigrator.Runner.Processors.MySql;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FluentMigrator.Runner
{
    public static class MariaDbRunnerBuilderExtensions
    {
        /// <summary>SQL Server: the processor reports "SqlServer" and runs its sessions in the sql_mode MSSQL.</summary>
        public static IMigrationRunnerBuilder AddSqlServer(this IMigrationRunnerBuilder builder) =>
            Add<MariaDbSqlServerProcessor>(builder);

        /// <summary>Oracle: the processor reports "Oracle" and runs its sessions in the sql_mode ORACLE.</summary>
        public static IMigrationRunnerBuilder AddOracleManaged(this IMigrationRunnerBuilder builder) =>
            Add<MariaDbOracleProcessor>(builder);

        private static IMigrationRunnerBuilder Add<TProcessor>(IMigrationRunnerBuilder builder)
            where TProcessor : MariaDbProcessor
        {
            builder.Services.TryAddScoped<MySqlDbFactory>();
            builder.Services
                .AddScoped<MariaDbGenerator>()
                .AddScoped<IMigrationGenerator>(sp => sp.GetRequiredService<MariaDbGenerator>())
                .AddScoped<TProcessor>()
                .AddScoped<IMigrationProcessor>(sp => sp.GetRequiredService<TProcessor>());
            return builder;
        }
    }
}

/*
 * Helps FluentMigrator migrations build tables whose column options differ between Oracle and SQL
 * Server. CreateTable picks an option dictionary from the database type and passes it, together
 * with an IfDatabase root, to the caller's TableBuilder; inside it, the WithOptional extensions
 * apply an option only where that dictionary maps it.
 */
using FluentMigrator.Builders;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Builders.IfDatabase;
using ServiceStack.OrmLite;

namespace cyvivan.Connect.ServiceInterface.DbMigrations;

public static class MigrationExtensions
{
	/// <summary>
	/// Applies each option function to the builder in the order given; an empty options array
	/// leaves the builder untouched.
	/// </summary>
	public static ICreateTableColumnOptionOrWithColumnSyntax AddPkOptions(this ICreateTableColumnOptionOrWithColumnSyntax expr, params Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax>[] options)
	{
		ICreateTableColumnOptionOrWithColumnSyntax syntax = expr;
		foreach (Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax> option in options)
		{
			syntax = option(syntax);
		}

		return expr;
	}

	public static ICreateTableColumnOptionOrWithColumnSyntax WithOptional(this ICreateTableColumnOptionOrWithColumnSyntax expr, ColumnOptions option, Dictionary<ColumnOptions, Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax>> optionsDic)
	{
		var syntax = expr;
		// A missing key leaves the column as it is: AutoIncrement adds Identity() with the SQL
		// Server dictionary but nothing with the empty Oracle one.
		if (optionsDic.TryGetValue(option, out var syntaxFunc))
		{
			syntax = syntaxFunc(syntax);
		}

		return syntax;
	}

	/// <summary>
	/// Adds the column with its type, then the option where the dictionary maps it.
	/// </summary>
	public static ICreateTableColumnOptionOrWithColumnSyntax WithOptional(this ICreateTableWithColumnSyntax expr, string name, Func<ICreateTableColumnAsTypeSyntax, ICreateTableColumnOptionOrWithColumnSyntax> columnType, ColumnOptions option, Dictionary<ColumnOptions, Func<ICreateTableColumnOptionOrWithColumnSyntax, ICreateTableColumnOptionOrWithColumnSyntax>> optionsDic)
	{
		return columnType(expr.WithColumn(name)).WithOptional(option, optionsDic);
	}
}

public abstract class CyvivanConnectMigrationBase : FluentMigrator.Migration
{
	protected delegate ICreateTableColumnOptionOrWithColumnSyntax TableBuilder(IIfDatabaseExpressionRoot root, Dictionary<ColumnOptions, Func<FluentMigrator.Builders.Create.Table.ICreateTableColumnOptionOrWithColumnSyntax, FluentMigrator.Builders.Create.Table.ICreateTableColumnOptionOrWithColumnSyntax>> options);

	private static readonly Dictionary<ColumnOptions, Func<FluentMigrator.Builders.Create.Table.ICreateTableColumnOptionOrWithColumnSyntax, FluentMigrator.Builders.Create.Table.ICreateTableColumnOptionOrWithColumnSyntax>> s_oracleOptions = new() {};

	private static readonly Dictionary<ColumnOptions, Func<FluentMigrator.Builders.Create.Table.ICreateTableColumnOptionOrWithColumnSyntax, FluentMigrator.Builders.Create.Table.ICreateTableColumnOptionOrWithColumnSyntax>> s_mssqlOptions = new()
	{
		{ ColumnOptions.AutoIncrement, e => e.Identity() }
	};

	protected ICreateTableColumnOptionOrWithColumnSyntax CreateTable(string dbType, TableBuilder tableBuilder)
	{
		// IfDatabase limits the expressions built from this root to runs against dbType.
		var root = IfDatabase(dbType);
		// Any dbType containing orac in any letter case picks the Oracle options, so Oracle lands
		// there while every other type, such as SqlServer, gets the SQL Server options.
		var optDic = dbType.ToLower().Contains("orac") ? s_oracleOptions : s_mssqlOptions;

		return tableBuilder(root, optDic);
	}
}

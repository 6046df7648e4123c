/*
 * Copies TITEL into NAME_TITEL in teilnehm as version 11 wherever NAME_TITEL is null or empty and
 * TITEL has text, so a row with a null NAME_TITEL and a TITEL of "Dr." ends with "Dr." in both
 * columns.
 */
using FluentMigrator;

namespace cyvivan.Connect.Privoria.Migrations
{
	[Migration(11, "Mapping of title changed")]
	public class M11_MapTitel : Migration
	{
		public override void Up()
		{
			IfDatabase("sqlserver").Execute.Sql("update teilnehm set NAME_TITEL=TITEL where (NAME_TITEL is null or len(NAME_TITEL)=0) and len(TITEL)>0");
			IfDatabase("oracle").Execute.Sql("update teilnehm set NAME_TITEL=TITEL where (NAME_TITEL is null or length(NAME_TITEL)=0) and length(TITEL)>0");
		}

		/// <summary>
		/// Down does nothing, so copied titles stay after a rollback.
		/// </summary>
		public override void Down()
		{
		}
	}
}

namespace cyvivan.Connect.ServiceInterface
{
	/// <summary>
	/// SQL translator for databases whose SQL templates are written in the target dialect already:
	/// returns the SQL unchanged.
	/// </summary>
	public class DummySqlTranslator : ISqlTranslator
	{
		public string Translate(string sql) => sql;
	}
}

/*
 * Translates one SQL string into another SQL string.
 */
namespace cyvivan.Connect.ServiceInterface
{
    public interface ISqlTranslator
    {
        string Translate(string sql);
    }
}

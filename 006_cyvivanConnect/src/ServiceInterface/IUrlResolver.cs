/*
 * Turns a relative URL into a resolved URL string.
 */
namespace cyvivan.Connect.ServiceInterface
{
    public interface IUrlResolver
    {
        string Resolve(string relativeUrl);
    }
}

/*
 * Builds a path from a file name, a PathStrategy, a type string and optional subdirectories.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IPathProvider
    {
        string GetPath(string filename, PathStrategy strategy, string type, params string[] subDirectories);
    }
}

/*
 * Fetches a script's compiled object by name from the configuration manager's script repository.
 * Returns null when the script is absent, did not compile, or is not a T.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public static class ScriptRepositoryExtensions
    {
        public static T GetCompiledScript<T>(this IConfigurationManager configManager, string scriptName) where T : class
        {
            if (configManager.ScriptRepository.TryGet(scriptName, out ScriptContainer scriptContainer))
            {
                if (scriptContainer.CompiledObject is T processor)
                    return processor;
            }
            return null;
        }
    }
}

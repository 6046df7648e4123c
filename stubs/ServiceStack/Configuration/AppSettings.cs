// Stand-in for ServiceStack (ServiceStack.Configuration): the <appSettings> of the program's
// config file; values that aren't strings are read as JSV (ServiceStack.Text).
using ServiceStack.Text;

namespace ServiceStack.Configuration
{
    public class AppSettings
    {
        public T Get<T>(string name, T defaultValue)
        {
            var value = System.Configuration.ConfigurationManager.AppSettings[name];
            if (value == null)
                return defaultValue;
            return typeof(T) == typeof(string) ? (T)(object)value : TypeSerializer.DeserializeFromString<T>(value);
        }
    }
}

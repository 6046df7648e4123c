// Stand-in for ServiceStack (ServiceStack.Configuration): the <appSettings> of the program's
// config file; values are read as JSV (ServiceStack.Text), strings with or without the quotes
// that the settings editor writes.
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
            return TypeSerializer.DeserializeFromString<T>(value);
        }
    }
}

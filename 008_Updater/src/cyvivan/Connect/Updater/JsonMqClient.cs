/*
 * Message-queue client that plugs ServiceStack JSON into MqClient: objects are sent as JSON
 * strings and read back by deserializing to the requested type.
 */
using cyvivan.Connect.MQ;
using ServiceStack.Text;
using cyvivan.Connect.ServiceInterface;

namespace cyvivan.Connect.Updater
{
    public class JsonMqClient : MqClient
    {
        public JsonMqClient(MqChannelFactory factory, string defaultExchange) : 
            base(factory, 
                defaultExchange,
                obj => JsonSerializer.SerializeToString(obj),
                (s, t) => JsonSerializer.DeserializeFromString(s, t))
        {
        }
    }
}

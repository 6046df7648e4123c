/*
 * Builds the metadata that native-type generation uses. Config lookup is left to ServiceStack's
 * stock NativeTypesMetadata, but the type list is built here, and the push-notification request,
 * response and message types are appended on every call.
 */
using ServiceStack;
using ServiceStack.Host;
using ServiceStack.NativeTypes;
using ServiceStack.Web;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.NativeTypes
{
    public class CustomNativeTypesMetadataWrapper : INativeTypesMetadata {
        private readonly NativeTypesMetadata _wrapee;
        private readonly ServiceMetadata _meta;
        private readonly MetadataTypesConfig _defaults;

        public CustomNativeTypesMetadataWrapper(ServiceMetadata meta, MetadataTypesConfig defaults) {
            _wrapee = new NativeTypesMetadata(meta, defaults);
            _meta = meta;
            _defaults = defaults;
        }

        public MetadataTypesConfig GetConfig(NativeTypesBase req) => _wrapee.GetConfig(req);

        /// <summary>
        /// Uses the caller's config when one is passed, otherwise the plugin defaults, and makes a
        /// new generator on each call.
        /// </summary>
        public MetadataTypes GetMetadataTypes(IRequest req, MetadataTypesConfig config = null) {
            var gen = new MetadataTypesGenerator(_meta, config ?? _defaults);
            var m = gen.GetMetadataTypes(req);
            m.Types.Add(gen.ToType(typeof(SendPushNotificationsApiRequest)));
            // This is the open generic definition, not a closed form.
            m.Types.Add(gen.ToType(typeof(ApiRpcRequestBase<>)));
            m.Types.Add(gen.ToType(typeof(SendPushNotificationsApiResponse)));
            m.Types.Add(gen.ToType(typeof(PushNotificationMessage)));
            m.Types.Add(gen.ToType(typeof(PushNotificationPayload)));
            m.Types.Add(gen.ToType(typeof(PushNotificationOptions)));
            m.Types.Add(gen.ToType(typeof(PushNotificationAction)));
            m.Types.Add(gen.ToType(typeof(PushNotificationIds)));
            m.Types.Add(gen.ToType(typeof(PushNotificationResult)));
            return m;
        }
    }
}

/*
 * Configures ServiceStack's native-types generation. It sets which attributes are copied into
 * generated DTO code, which types and namespaces are left out, and which namespaces are imported
 * by default. When the app host loads this plugin, Register puts a metadata wrapper built from
 * this configuration into the container and adds a service beside it, so any changes to the
 * configuration must be made before registration.
 */
using ServiceStack;
using ServiceStack.NativeTypes;
using cyvivan.Connect.ServiceModel;
using System;
using ServiceStack.DataAnnotations;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cyvivan.Connect.NativeTypes
{
    public class CustomNativeTypesFeature : IPlugin {
        /// <summary>
        /// Register passes this same object to the wrapper as its defaults, so assigning a new
        /// instance after Register leaves the wrapper on the old one.
        /// </summary>
        public MetadataTypesConfig MetadataTypesConfig { get; set; }

        /// <summary>
        /// The listed attributes are exported onto generated types. SendPushNotification and every
        /// type in the listed ServiceStack namespaces are omitted. The default namespaces become
        /// imports in generated source.
        /// </summary>
        public CustomNativeTypesFeature() => this.MetadataTypesConfig = new MetadataTypesConfig {
                AddDefaultXmlNamespace = "http://schemas.servicestack.net/types",
                ExportAttributes = new HashSet<Type> {
                    typeof(FlagsAttribute),
                    typeof(ApiAttribute),
                    typeof(ApiResponseAttribute),
                    typeof(ApiMemberAttribute),
                    typeof(ServiceStack.DataAnnotations.StringLengthAttribute),
                    typeof(DefaultAttribute),
                    typeof(ServiceStack.DataAnnotations.IgnoreAttribute),
                    typeof(System.Runtime.Serialization.IgnoreDataMemberAttribute),
                    typeof(MetaAttribute),
                    typeof(ServiceStack.DataAnnotations.RequiredAttribute),
                    typeof(ReferencesAttribute),
                    typeof(StringLengthAttribute),
                    typeof(AutoQueryViewerAttribute),
                    typeof(AutoQueryViewerFieldAttribute)
                },
                IgnoreTypes = new HashSet<Type> {
                    typeof(SendPushNotification),
                },
                IgnoreTypesInNamespaces = new List<string> {
                    "ServiceStack",
                      "ServiceStack.Auth",
                      "ServiceStack.Caching",
                      "ServiceStack.Configuration",
                      "ServiceStack.Data",
                      "ServiceStack.IO",
                      "ServiceStack.Logging",
                      "ServiceStack.Messaging",
                      "ServiceStack.Model",
                      "ServiceStack.Redis",
                      "ServiceStack.Web",
                      "ServiceStack.Admin",
                      "ServiceStack.NativeTypes",
                      "ServiceStack.Api.Swagger"
                },
                DefaultNamespaces = new List<string> {
                    "System",
                    "System.Collections",
                    "System.Collections.Generic",
                    "System.Runtime.Serialization",
                    "ServiceStack",
                    "ServiceStack.DataAnnotations"
                }
            };

        public void Register(IAppHost appHost) {
            // Any code that resolves INativeTypesMetadata from the container gets this wrapper
            // instead of a stock instance.
            appHost.Register<INativeTypesMetadata>(
                new CustomNativeTypesMetadataWrapper(appHost.Metadata, MetadataTypesConfig));
            appHost.RegisterService<CustomNativeTypesService>();
        }
    }
}

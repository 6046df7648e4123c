// Stand-in for ServiceStack namespaces that the project imports but uses no type from (v3
// leftovers and the like): one placeholder each, so the using directives resolve.
namespace ServiceStack.DesignPatterns.Model { internal static class NamespacePlaceholder { } }
namespace ServiceStack.ServiceInterface { internal static class NamespacePlaceholder { } }
namespace ServiceStack.ServiceInterface.ServiceModel { internal static class NamespacePlaceholder { } }
namespace ServiceStack.ServiceModel { internal static class NamespacePlaceholder { } }
namespace ServiceStack.Common.Extensions { internal static class NamespacePlaceholder { } }
namespace ServiceStack.Serialization { internal static class NamespacePlaceholder { } }
namespace ServiceStack.Host.Handlers { internal static class NamespacePlaceholder { } }
namespace ServiceStack.NativeTypes.TypeScript { internal static class NamespacePlaceholder { } }

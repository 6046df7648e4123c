// Namespaces that the DTO files import and that hold nothing of this program.
namespace cyvivan.Platform.ServiceModel { internal static class NamespaceAnchor { } }
namespace cyvivan.Courses { internal static class NamespaceAnchor { } }
namespace cyvivan.ESP.ServiceModel { internal static class NamespaceAnchor { } }
namespace cyvivan.Connect.Model { internal static class NamespaceAnchor { } }
namespace cyvivan.Connect.ServiceModel.DataContracts { internal static class NamespaceAnchor { } }
namespace cyvivan.Connect.ServiceModel.Types { internal static class NamespaceAnchor { } }
namespace cyvivan.Connect.ServiceModel.Extensions { internal static class NamespaceAnchor { } }
namespace MessageQueue { internal static class NamespaceAnchor { } }

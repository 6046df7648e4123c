// Namespaces that files of this part import and that hold nothing of this part.
namespace cyvivan.Connect.LISSY.Entities { internal static class NamespaceAnchor { } }

// Stand-in for ServiceStack namespaces that the project's files import without using a type of them
// (Exceptions.cs of the ServiceInterface part): an internal placeholder in each.
namespace ServiceStack.FluentValidation { internal static class ImportedNamespace { } }
namespace ServiceStack.Host.Handlers { internal static class ImportedNamespace { } }
namespace ServiceStack.Serialization { internal static class ImportedNamespace { } }

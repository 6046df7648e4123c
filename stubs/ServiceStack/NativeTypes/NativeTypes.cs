// Stand-in for ServiceStack's NativeTypes (ServiceStack.NativeTypes, .CSharp): the metadata of the
// host's operations and the types they use, and C# DTO source generated from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using ServiceStack.Host;
using ServiceStack.Web;

namespace ServiceStack
{
    /// <summary>
    /// Only a few options are kept in this stub, while ServiceStack's MetadataTypesConfig has many
    /// more, such as MakePartial and AddResponseStatus, that shape the generated code.
    /// </summary>
    public class MetadataTypesConfig
    {
        public string BaseUrl { get; set; }
        public string AddDefaultXmlNamespace { get; set; }
        public bool AddServiceStackTypes { get; set; }
        public HashSet<Type> ExportAttributes { get; set; } = new HashSet<Type>();
        public HashSet<Type> IgnoreTypes { get; set; } = new HashSet<Type>();
        public List<string> IgnoreTypesInNamespaces { get; set; } = new List<string>();
        public List<string> DefaultNamespaces { get; set; } = new List<string>();
    }

    public class MetadataTypes
    {
        public List<MetadataType> Types { get; set; } = new List<MetadataType>();
        public List<MetadataOperationType> Operations { get; set; } = new List<MetadataOperationType>();
    }

    public class MetadataOperationType
    {
        public MetadataType Request { get; set; }
        public MetadataType Response { get; set; }
    }

    public class MetadataTypeName
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public string[] GenericArgs { get; set; }
    }

    public class MetadataType
    {
        /// <summary>The CLR name, e.g. ApiRpcRequestBase`1.</summary>
        public string Name { get; set; }
        public string Namespace { get; set; }
        public string[] GenericArgs { get; set; }
        public MetadataTypeName Inherits { get; set; }
        public bool IsEnum { get; set; }
        public List<string> EnumNames { get; set; }
        public List<MetadataPropertyType> Properties { get; set; }
    }

    public class MetadataPropertyType
    {
        public string Name { get; set; }
        /// <summary>The CLR name of the type, e.g. List`1 (its arguments are in GenericArgs).</summary>
        public string Type { get; set; }
        public string Namespace { get; set; }
        public string[] GenericArgs { get; set; }
    }
}

namespace ServiceStack.NativeTypes
{
    public interface INativeTypesMetadata
    {
        MetadataTypesConfig GetConfig(NativeTypesBase req);
        MetadataTypes GetMetadataTypes(IRequest req, MetadataTypesConfig config = null);
    }

    public class NativeTypesBase
    {
        public string BaseUrl { get; set; }
        public bool? AddServiceStackTypes { get; set; }
    }

    [Route("/types/metadata")]
    public class TypesMetadata : NativeTypesBase { }

    [Route("/types/csharp")]
    public class TypesCSharp : NativeTypesBase { }

    [Route("/types/java")]
    public class TypesJava : NativeTypesBase { }

    public class NativeTypesMetadata : INativeTypesMetadata
    {
        private readonly ServiceMetadata _meta;
        private readonly MetadataTypesConfig _defaults;

        public NativeTypesMetadata(ServiceMetadata meta, MetadataTypesConfig defaults)
        {
            _meta = meta;
            _defaults = defaults;
        }

        /// <summary>A copy of the defaults with the request's options.</summary>
        public MetadataTypesConfig GetConfig(NativeTypesBase req) => new MetadataTypesConfig
        {
            BaseUrl = req.BaseUrl,
            AddDefaultXmlNamespace = _defaults.AddDefaultXmlNamespace,
            AddServiceStackTypes = req.AddServiceStackTypes ?? _defaults.AddServiceStackTypes,
            ExportAttributes = new HashSet<Type>(_defaults.ExportAttributes),
            IgnoreTypes = new HashSet<Type>(_defaults.IgnoreTypes),
            IgnoreTypesInNamespaces = new List<string>(_defaults.IgnoreTypesInNamespaces),
            DefaultNamespaces = new List<string>(_defaults.DefaultNamespaces),
        };

        public MetadataTypes GetMetadataTypes(IRequest req, MetadataTypesConfig config = null)
            => new MetadataTypesGenerator(_meta, config ?? _defaults).GetMetadataTypes(req);
    }

    public class MetadataTypesGenerator
    {
        private readonly ServiceMetadata _meta;
        private readonly MetadataTypesConfig _config;

        public MetadataTypesGenerator(ServiceMetadata meta, MetadataTypesConfig config)
        {
            _meta = meta;
            _config = config;
        }

        /// <summary>
        /// The operations of the services not restricted to RequestAttributes.None, and in Types the
        /// other types that their DTOs use (properties, base classes), less the ignored ones.
        /// </summary>
        public MetadataTypes GetMetadataTypes(IRequest req)
        {
            var result = new MetadataTypes();
            var seen = new HashSet<Type>();
            var pending = new Queue<Type>();
            // A batch (an array of a request DTO, e.g. Ping[]) is no type of its own.
            foreach (var op in _meta.Operations.Where(o => !o.RequestType.IsArray && IsVisible(o.ServiceType) && IsExported(o.RequestType)))
            {
                var response = op.ResponseType != null && IsExported(op.ResponseType) ? op.ResponseType : null;
                result.Operations.Add(new MetadataOperationType { Request = ToType(op.RequestType), Response = response == null ? null : ToType(response) });
                foreach (var type in new[] { op.RequestType, response }.Where(t => t != null && seen.Add(t)))
                    pending.Enqueue(type);
            }
            var operationTypes = new HashSet<Type>(seen);
            while (pending.Count > 0)
            {
                var type = pending.Dequeue();
                if (!operationTypes.Contains(type))
                    result.Types.Add(ToType(type));
                var used = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(p => p.PropertyType);
                if (type.BaseType != null)
                    used = used.Concat(new[] { type.BaseType });
                foreach (var usedType in used.SelectMany(Unwrap).Where(t => IsExported(t) && seen.Add(t)))
                    pending.Enqueue(usedType);
            }
            return result;
        }

        private static IEnumerable<Type> Unwrap(Type type)
        {
            if (type.IsArray)
                return Unwrap(type.GetElementType());
            if (!type.IsGenericType)
                return new[] { type };
            return new[] { type.GetGenericTypeDefinition() }.Concat(type.GetGenericArguments().SelectMany(Unwrap));
        }

        private static bool IsVisible(Type serviceType)
            => !serviceType.GetCustomAttributes(typeof(RestrictAttribute), true).Cast<RestrictAttribute>().Any(r => r.VisibilityTo == RequestAttributes.None);

        private bool IsExported(Type type)
            => !type.IsPrimitive && !type.IsGenericParameter && type.Namespace != null && !type.Namespace.StartsWith("System")
               && !_config.IgnoreTypes.Contains(type) && !_config.IgnoreTypesInNamespaces.Contains(type.Namespace);

        public MetadataType ToType(Type type) => new MetadataType
        {
            Name = type.Name,
            Namespace = type.Namespace,
            GenericArgs = type.IsGenericTypeDefinition ? type.GetGenericArguments().Select(a => a.Name).ToArray() : null,
            Inherits = type.BaseType == null || type.BaseType == typeof(object) || type.IsEnum || type.IsValueType ? null : ToTypeName(type.BaseType),
            IsEnum = type.IsEnum,
            EnumNames = type.IsEnum ? Enum.GetNames(type).ToList() : null,
            Properties = type.IsEnum ? null : type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new MetadataPropertyType
                {
                    Name = p.Name,
                    Type = p.PropertyType.Name,
                    Namespace = p.PropertyType.Namespace,
                    GenericArgs = p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments().Select(TypeName).ToArray() : null,
                }).ToList(),
        };

        private static MetadataTypeName ToTypeName(Type type) => new MetadataTypeName
        {
            Name = type.Name,
            Namespace = type.Namespace,
            GenericArgs = type.IsGenericType ? type.GetGenericArguments().Select(TypeName).ToArray() : null,
        };

        /// <summary>C# spelling of a type argument, e.g. List&lt;Lecturer&gt;.</summary>
        internal static string TypeName(Type type)
            => type.IsGenericType
                ? $"{type.Name.Split('`')[0]}<{string.Join(",", type.GetGenericArguments().Select(TypeName))}>"
                : type.Name;
    }
}

namespace ServiceStack.NativeTypes.CSharp
{
    public class CSharpGenerator
    {
        private readonly MetadataTypesConfig _config;

        public CSharpGenerator(MetadataTypesConfig config)
        {
            _config = config;
        }

        /// <summary>C# source of the DTOs: the usings, then per namespace the enums and classes.</summary>
        public string GetCode(MetadataTypes metadata, IRequest request)
        {
            var returns = metadata.Operations.Where(o => o.Response != null)
                .GroupBy(o => o.Request.Name).ToDictionary(g => g.Key, g => g.First().Response.Name);
            var types = metadata.Operations.SelectMany(o => new[] { o.Request, o.Response }).Concat(metadata.Types)
                .Where(t => t != null).GroupBy(t => t.Namespace + "." + t.Name).Select(g => g.First());

            var sb = new StringBuilder();
            // The header of this stub lists only BaseUrl, while ServiceStack's generator lists its
            // other options there as well.
            sb.AppendLine("/* Options:").AppendLine($"BaseUrl: {_config.BaseUrl}").AppendLine("*/").AppendLine();
            foreach (var ns in _config.DefaultNamespaces)
                sb.AppendLine($"using {ns};");
            foreach (var group in types.GroupBy(t => t.Namespace))
            {
                sb.AppendLine().AppendLine($"namespace {group.Key}").AppendLine("{");
                foreach (var type in group)
                {
                    if (type.IsEnum)
                    {
                        sb.AppendLine($"    public enum {type.Name}").AppendLine("    {");
                        type.EnumNames.ForEach(n => sb.AppendLine($"        {n},"));
                        sb.AppendLine("    }").AppendLine();
                        continue;
                    }
                    var bases = new List<string>();
                    if (type.Inherits != null)
                        bases.Add(Spell(type.Inherits.Name, type.Inherits.GenericArgs));
                    if (returns.TryGetValue(type.Name, out var response))
                        bases.Add($"IReturn<{response}>");
                    sb.AppendLine($"    public class {Spell(type.Name, type.GenericArgs)}{(bases.Count > 0 ? " : " + string.Join(", ", bases) : "")}").AppendLine("    {");
                    foreach (var prop in type.Properties ?? new List<MetadataPropertyType>())
                        sb.AppendLine($"        public {Spell(prop.Type, prop.GenericArgs)} {prop.Name} {{ get; set; }}");
                    sb.AppendLine("    }").AppendLine();
                }
                sb.AppendLine("}");
            }
            return sb.ToString();
        }

        private static string Spell(string name, string[] genericArgs)
        {
            var plain = name.Split('`')[0];
            if (genericArgs == null || genericArgs.Length == 0)
                return plain;
            return plain == "Nullable" ? genericArgs[0] + "?" : $"{plain}<{string.Join(",", genericArgs)}>";
        }
    }
}

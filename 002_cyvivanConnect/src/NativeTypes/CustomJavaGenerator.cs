/*
 * Builds Java source text for the service's request, response and other metadata types in one
 * pass. GetCode first maps each request name to its response name. It then collects every type
 * once by name and writes each as an enum or a static class, and a request class with a response
 * implements IReturn of it. Spell turns a .NET type name and its generic arguments into the Java
 * spelling. It recurses through arguments and array element types and falls back to the name
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ServiceStack;
using ServiceStack.NativeTypes;
using ServiceStack.Web;

namespace cyvivan.Connect.NativeTypes
{
    /// <summary>
    /// Java source of the DTOs: one class "dtos" holding a static class per DTO and an enum per enum type,
    /// with public fields of the mapped Java types.
    /// </summary>
    public class CustomJavaGenerator
    {
        /// <summary>
        /// .NET primitive names mapped to Java boxed types; Byte widens to Short, and UInt16 and
        /// UInt32 widen to the next larger signed type.
        /// </summary>
        private static readonly Dictionary<string, string> s_javaTypes = new Dictionary<string, string>
        {
            { "String", "String" }, { "Boolean", "Boolean" }, { "Char", "String" }, { "Guid", "UUID" },
            { "Byte", "Short" }, { "Int16", "Short" }, { "Int32", "Integer" }, { "Int64", "Long" },
            { "UInt16", "Integer" }, { "UInt32", "Long" }, { "UInt64", "Long" },
            { "Single", "Float" }, { "Double", "Double" }, { "Decimal", "BigDecimal" },
            { "DateTime", "Date" }, { "DateTimeOffset", "Date" }, { "TimeSpan", "TimeSpan" },
            { "Object", "Object" }, { "Type", "String" }, { "Byte[]", "byte[]" },
        };

        private readonly MetadataTypesConfig _config;

        public CustomJavaGenerator(MetadataTypesConfig config)
        {
            _config = config;
        }

        public string GetCode(MetadataTypes metadata, IRequest request, INativeTypesMetadata nativeTypes)
        {
            // When several operations share a request name, the first one's response wins;
            // operations without a response give no IReturn.
            var returns = metadata.Operations.Where(o => o.Response != null)
                .GroupBy(o => o.Request.Name).ToDictionary(g => g.Key, g => g.First().Response.Name);
            // Requests and responses come before metadata.Types and GroupBy keeps the first of
            // each name, so a name seen twice is written once, from its first occurrence.
            var types = metadata.Operations.SelectMany(o => new[] { o.Request, o.Response }).Concat(metadata.Types)
                .Where(t => t != null).GroupBy(t => t.Name).Select(g => g.First());

            var sb = new StringBuilder();
            sb.AppendLine("/* Options:").AppendLine($"BaseUrl: {_config.BaseUrl}").AppendLine("*/").AppendLine();
            sb.AppendLine("import java.math.*;").AppendLine("import java.util.*;").AppendLine("import net.servicestack.client.*;").AppendLine();
            sb.AppendLine("public class dtos").AppendLine("{");
            foreach (var type in types)
            {
                sb.AppendLine();
                if (type.IsEnum)
                {
                    sb.AppendLine($"    public static enum {type.Name}").AppendLine("    {");
                    // Constants are joined by a newline and indentation; an enum without names
                    // yields a lone ";".
                    sb.AppendLine("        " + string.Join(",\n        ", type.EnumNames ?? new List<string>()) + ";");
                    sb.AppendLine("    }");
                    continue;
                }
                var extends = type.Inherits != null ? $" extends {Spell(type.Inherits.Name, type.Inherits.GenericArgs)}" : "";
                var implements = returns.TryGetValue(type.Name, out var response) ? $" implements IReturn<{response}>" : "";
                sb.AppendLine($"    public static class {Spell(type.Name, type.GenericArgs)}{extends}{implements}").AppendLine("    {");
                // Each field gets its camel-cased name and a null initializer; a type without
                // properties gives an empty class body.
                foreach (var prop in type.Properties ?? new List<MetadataPropertyType>())
                    sb.AppendLine($"        public {Spell(prop.Type, prop.GenericArgs)} {prop.Name.ToCamelCase()} = null;");
                sb.AppendLine("    }");
            }
            sb.AppendLine("}");
            return sb.ToString();
        }

        private static string Spell(string name, string[] genericArgs)
        {
            // The backtick suffix of a generic name is cut, so "List`1" becomes "List".
            var plain = name.Split('`')[0];
            var args = (genericArgs ?? new string[0]).Select(a => Spell(a, null)).ToArray();
            switch (plain)
            {
                // Nullable becomes its argument's Java type, already boxed, so Nullable with Int32
                // gives Integer.
                case "Nullable": return args[0];
                case "List": case "IList": case "IEnumerable": case "ICollection": return $"ArrayList<{args.FirstOrDefault() ?? "Object"}>";
                case "Dictionary": case "IDictionary": return $"HashMap<{string.Join(",", args)}>";
            }
            // Arrays other than Byte[] become lists of the element type, so "String[]" gives
            // ArrayList<String>.
            if (plain.EndsWith("[]"))
                return plain == "Byte[]" ? "byte[]" : $"ArrayList<{Spell(plain.Substring(0, plain.Length - 2), null)}>";
            if (s_javaTypes.TryGetValue(plain, out var java))
                return java;
            // Unknown names pass through with their spelled arguments, so a DTO Page with argument
            // Int32 becomes Page<Integer>.
            return args.Length == 0 ? plain : $"{plain}<{string.Join(",", args)}>";
        }
    }
}

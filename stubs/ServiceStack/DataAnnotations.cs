// Stand-in for ServiceStack (ServiceStack.Interfaces): the OrmLite mapping attributes.
using System;

namespace ServiceStack.DataAnnotations
{
    /// <summary>The table (on a class) or column (on a property) name.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field)]
    public class AliasAttribute : Attribute
    {
        public AliasAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class SchemaAttribute : Attribute
    {
        public SchemaAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class AutoIncrementAttribute : Attribute { }

    /// <summary>The database sequence that fills the column on insert.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class SequenceAttribute : Attribute
    {
        public SequenceAttribute() { }
        public SequenceAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    /// <summary>Not mapped to a column.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class IgnoreAttribute : Attribute { }

    /// <summary>Computed by the database: read, never written.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ComputeAttribute : Attribute
    {
        public ComputeAttribute() { }
        public ComputeAttribute(string expression) { Expression = expression; }
        public string Expression { get; set; }
    }

    /// <summary>A child row or list loaded by LoadSelect and saved by Save(obj, references: true).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReferenceAttribute : Attribute { }

    /// <summary>A foreign key to the table of the given type.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public class ReferencesAttribute : Attribute
    {
        public ReferencesAttribute(Type type) { Type = type; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RequiredAttribute : Attribute { }

    /// <summary>The column's SQL type.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CustomFieldAttribute : Attribute
    {
        public CustomFieldAttribute(string sql) { Sql = sql; }
        public string Sql { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description) { Description = description; }
        public string Description { get; set; }
    }

    /// <summary>Column length (named by the native-types export list).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class StringLengthAttribute : Attribute
    {
        public StringLengthAttribute(int maximumLength) { MaximumLength = maximumLength; }
        public int MaximumLength { get; set; }
    }

    /// <summary>Column default (named by the native-types export list).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(object value) { Value = value; }
        public object Value { get; set; }
    }

    /// <summary>A name/value note on a type or member (named by the native-types export list).</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class MetaAttribute : Attribute
    {
        public MetaAttribute(string name, string value) { Name = name; Value = value; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

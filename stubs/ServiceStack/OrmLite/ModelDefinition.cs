// Stand-in for ServiceStack.OrmLite: table and column metadata read from the DataAnnotations attributes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ServiceStack.DataAnnotations;

namespace ServiceStack.OrmLite
{
    public delegate void PropertySetterDelegate(object instance, object value);
    public delegate object PropertyGetterDelegate(object instance);

    /// <summary>One mapped column: a public read/write property of the model.</summary>
    public class FieldDefinition
    {
        /// <summary>The property name.</summary>
        public string Name { get; set; }
        /// <summary>The column name from [Alias], or null.</summary>
        public string Alias { get; set; }
        /// <summary>The column name.</summary>
        public string FieldName => Alias ?? Name;
        public Type FieldType { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }
        public bool IsComputed { get; set; }
        public bool IsNullable { get; set; }
        /// <summary>The database sequence from [Sequence], or null.</summary>
        public string Sequence { get; set; }
        public string CustomFieldDefinition { get; set; }
        /// <summary>The table type from [References], or null.</summary>
        public Type ReferencesType { get; set; }
        public PropertySetterDelegate SetValueFn { get; set; }
        public PropertyGetterDelegate GetValueFn { get; set; }

        public object GetValue(object instance) => GetValueFn(instance);
        public void SetValue(object instance, object value) => SetValueFn(instance, value);
        public override string ToString() => Name;
    }

    /// <summary>A mapped table: the model type with its [Alias]/[Schema] and columns.</summary>
    public class ModelDefinition
    {
        private static readonly ConcurrentDictionary<Type, ModelDefinition> Cache = new ConcurrentDictionary<Type, ModelDefinition>();

        public Type ModelType { get; set; }
        /// <summary>The type name.</summary>
        public string Name { get; set; }
        /// <summary>The table name from [Alias], or null.</summary>
        public string Alias { get; set; }
        public string Schema { get; set; }
        /// <summary>The table name.</summary>
        public string ModelName => Alias ?? Name;
        /// <summary>The columns, in property order.</summary>
        public List<FieldDefinition> FieldDefinitions { get; set; } = new List<FieldDefinition>();
        /// <summary>The [Reference] child lists (no columns).</summary>
        public List<FieldDefinition> ReferenceFieldDefinitions { get; set; } = new List<FieldDefinition>();
        public FieldDefinition PrimaryKey { get; set; }

        /// <summary>The column with this property or column name (case-insensitive), or null.</summary>
        public FieldDefinition GetFieldDefinition(string name) =>
            FieldDefinitions.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? FieldDefinitions.FirstOrDefault(f => string.Equals(f.FieldName, name, StringComparison.OrdinalIgnoreCase));

        public static ModelDefinition For(Type modelType) => Cache.GetOrAdd(modelType, Build);

        private static ModelDefinition Build(Type type)
        {
            var def = new ModelDefinition
            {
                ModelType = type,
                Name = type.Name,
                Alias = type.GetCustomAttribute<AliasAttribute>(true)?.Name,
                Schema = type.GetCustomAttribute<SchemaAttribute>(true)?.Name,
            };
            foreach (var pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!pi.CanRead || !pi.CanWrite || pi.GetIndexParameters().Length > 0 || pi.GetSetMethod() == null
                    || pi.IsDefined(typeof(IgnoreAttribute), true))
                    continue;
                var prop = pi;
                var field = new FieldDefinition
                {
                    Name = pi.Name,
                    Alias = pi.GetCustomAttribute<AliasAttribute>(true)?.Name,
                    FieldType = pi.PropertyType,
                    PropertyInfo = pi,
                    IsPrimaryKey = pi.IsDefined(typeof(PrimaryKeyAttribute), true),
                    AutoIncrement = pi.IsDefined(typeof(AutoIncrementAttribute), true),
                    IsComputed = pi.IsDefined(typeof(ComputeAttribute), true),
                    IsNullable = !pi.IsDefined(typeof(RequiredAttribute), true)
                                 && (!pi.PropertyType.IsValueType || Nullable.GetUnderlyingType(pi.PropertyType) != null),
                    Sequence = pi.GetCustomAttribute<SequenceAttribute>(true)?.Name,
                    CustomFieldDefinition = pi.GetCustomAttribute<CustomFieldAttribute>(true)?.Sql,
                    ReferencesType = pi.GetCustomAttribute<ReferencesAttribute>(true)?.Type,
                    GetValueFn = instance => prop.GetValue(instance, null),
                    SetValueFn = (instance, value) => prop.SetValue(instance, value, null),
                };
                if (pi.IsDefined(typeof(ReferenceAttribute), true))
                    def.ReferenceFieldDefinitions.Add(field);
                else
                    def.FieldDefinitions.Add(field);
            }
            def.PrimaryKey = def.FieldDefinitions.FirstOrDefault(f => f.IsPrimaryKey)
                ?? def.FieldDefinitions.FirstOrDefault(f => string.Equals(f.Name, "Id", StringComparison.OrdinalIgnoreCase))
                ?? def.FieldDefinitions.FirstOrDefault();
            if (def.PrimaryKey != null) def.PrimaryKey.IsPrimaryKey = true;
            return def;
        }

        /// <summary>The child's column that points at the parent: [References(parent)] or named {Parent}Id.</summary>
        internal FieldDefinition GetForeignKeyTo(ModelDefinition parent) =>
            FieldDefinitions.FirstOrDefault(f => f.ReferencesType != null && f.ReferencesType.IsAssignableFrom(parent.ModelType))
            ?? GetFieldDefinition(parent.Name + "Id") ?? GetFieldDefinition(parent.ModelName + "Id");
    }

    public static class ModelDefinition<T>
    {
        public static ModelDefinition Definition => ModelDefinition.For(typeof(T));
    }
}

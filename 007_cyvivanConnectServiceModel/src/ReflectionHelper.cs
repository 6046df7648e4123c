using System;
using System.Linq.Expressions;
using System.Reflection;

namespace cyvivan.Connect.ServiceModel
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// A compiled setter of the property; the value is converted to the property's type.
        /// </summary>
        public static Action<T, object> MakeSetterDelegate<T>(PropertyInfo property)
        {
            var instance = Expression.Parameter(typeof(T), "instance");
            var value = Expression.Parameter(typeof(object), "value");
            var assign = Expression.Assign(Expression.Property(instance, property), Expression.Convert(value, property.PropertyType));
            return Expression.Lambda<Action<T, object>>(assign, instance, value).Compile();
        }
    }
}

// Stand-in for the Quantum web framework: the extension methods on Exception and Type that the
// library calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text;

namespace Quantum.Framework
{
    public static class Extensions
    {
        private static readonly ConcurrentDictionary<Type, Func<object>> _constructors = new ConcurrentDictionary<Type, Func<object>>();

        /// <summary>The messages of the exception and its inner exceptions, then its stack trace.</summary>
        public static string FullMessageAndStackTrace(this Exception ex)
        {
            var text = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                text.AppendLine(e.Message);
            }
            return text.Append(ex.StackTrace).ToString();
        }

        public static bool IsList(this Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>A new instance through a compiled constructor call, cached per type.</summary>
        public static object CreateInstanceWithCachedExpression(this Type type)
        {
            return _constructors.GetOrAdd(type, t => Expression.Lambda<Func<object>>(Expression.Convert(Expression.New(t), typeof(object))).Compile())();
        }

        public static bool IsDateTime(this Type type)
        {
            return (Nullable.GetUnderlyingType(type) ?? type) == typeof(DateTime);
        }

        public static bool IsNumberDataType(this Type type)
        {
            var code = Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type);
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }

        public static bool IsDecimalDataType(this Type type)
        {
            var code = Type.GetTypeCode(Nullable.GetUnderlyingType(type) ?? type);
            return code == TypeCode.Single || code == TypeCode.Double || code == TypeCode.Decimal;
        }
    }
}

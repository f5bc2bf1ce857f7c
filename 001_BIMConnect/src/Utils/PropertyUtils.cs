using System;
using System.Linq.Expressions;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Names of properties taken from expressions, so that parameter names follow the properties they stand for.
    /// </summary>
    public static class PropertyUtils
    {
        public static string GetPropertyName<T>(this T obj, Expression<Func<T, object>> property)
        {
            Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}

/*
 * Renders an object as ‹name: value⌐name: value›, with each value formatted by repr.to_string. One
 * overload takes names and values from object_2_dictionary_registry.Convert; the other reads the
 * fields named in a lambda.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;

namespace torrirex.utils
{
    public static class repr_extensions
    {
        /// <summary>
        /// generic representation
        /// </summary>
        public static string repr(this object o)
        {
            IDictionary<string, object> dict = object_2_dictionary_registry.Convert(o);
            StringBuilder sb = new StringBuilder();
            sb.Append(torrirex.utils.repr.begin);
            bool first_time = true;
            foreach (var key in dict.Keys)
            {
                if (first_time)
                    first_time = false;
                else
                    sb.Append(torrirex.utils.repr.comma);
                sb.Append(key);
                sb.Append(": ");
                sb.Append(torrirex.utils.repr.to_string(dict[key]));
            }
            sb.Append(torrirex.utils.repr.end);
            return sb.ToString();
        }
        /// <summary>
        /// representation of the fields listed in the array expression
        /// </summary>
        public static string repr<T>(this T o, Expression<Func<T,object>> f)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(torrirex.utils.repr.begin);
            bool first_time = true;
            // The lambda body must be an array creation such as x => new object[] { x.a, x.b };
            // any other body throws InvalidCastException here.
            NewArrayExpression lexpr = (NewArrayExpression)f.Body;
            foreach (System.Linq.Expressions.Expression item in lexpr.Expressions)
            {
                if (first_time)
                    first_time = false;
                else
                    sb.Append(torrirex.utils.repr.comma);
                // A value-type field comes boxed, inside a Convert node.
                var x = (MemberExpression)(item is UnaryExpression ? ((UnaryExpression)item).Operand : item);
                string name = x.Member.Name;
                sb.Append(name);
                sb.Append(": ");
                // Each element must name a field, because a property makes the FieldInfo cast
                // throw. The value is read from o by reflection, so only the member named in the
                // expression matters.
                sb.Append(torrirex.utils.repr.to_string(((FieldInfo)x.Member).GetValue(o)));
            }
            sb.Append(torrirex.utils.repr.end);
            return sb.ToString();
        }

    }
}

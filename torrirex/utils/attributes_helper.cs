/*
 * Reflection helpers that answer whether a type, object, member or enum value carries an
 * attribute, and return the first match. Every lookup except the enum one includes inherited
 * attributes. A null object counts as having no attribute, and an empty match gives null or
 * default(T) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace torrirex.utils
{
    public class attributes_helper
    {
        public static bool have<T>(object o)
        {
            if (o == null)
                return false;
            // Checks the object's runtime type, not the static type that T was declared with.
            return have(o.GetType(), typeof(T));
        }

        public static bool have(Type object_type, Type attribute_type)
        {
            object[] attributes = object_type.GetCustomAttributes(attribute_type, true);
            return attributes.Length > 0;
        }

        /// <summary>
        /// Returns the attributes on the type whose type name is attribute_type_name, inherited
        /// ones included.
        /// </summary>
        public static object[] find(Type object_type, string attribute_type_name)
        {
            List<object> list = new List<object>();
            var objects = object_type.GetCustomAttributes(true);
            foreach (var o in objects)
            {
                // Compares only the short type name with no namespace, so attribute_type_name must
                // include any "Attribute" suffix, such as "SerializableAttribute", and same-named
                // attributes from different namespaces all match.
                if (o.GetType().Name == attribute_type_name)
                    list.Add(o);
            }
            return list.ToArray();
        }

        public static bool have(MemberInfo member, Type attribute_type)
        {
            object[] attributes = member.GetCustomAttributes(attribute_type, true);
            return attributes.Length > 0;
        }

        public static object first(MemberInfo member, Type attribute_type)
        {
            object[] attributes = member.GetCustomAttributes(attribute_type, true);
            // No matching attribute gives null; otherwise the first element returned by reflection
            // is used.
            if (attributes.Length <= 0)
                return null;
            return attributes[0];
        }

        public static object first(Type type, Type attribute_type)
        {
            object[] attributes = type.GetCustomAttributes(attribute_type, true);
            if (attributes.Length <= 0)
                return null;
            return attributes[0];
        }
        public static T first<T>(object o)
            where T : Attribute
        {
            // Goes through the Type overload of first<T>, because Type derives from MemberInfo, so
            // the object's runtime type is searched with inheritance.
            return first<T>(o.GetType());
        }
        public static T first<T>(MemberInfo member)
            where T : Attribute
        {
            object[] attributes = member.GetCustomAttributes(typeof(T), true);
            if (attributes.Length <= 0)
                return default(T);
            // The cast can't fail because GetCustomAttributes was filtered by typeof(T).
            return (T) attributes[0];
        }

        /// <summary>
        /// Looks up the enum member's field by name; a value that is not a named member, such as
        /// a combined flags value, has no attribute.
        /// </summary>
        public static T first<T>(Enum enum_value)
            where T : Attribute
        {
            FieldInfo fi = enum_value.GetType().GetField(enum_value.ToString());
            if (fi == null)
                return default(T);
            // Here inherit is false; enum fields have no base members to inherit from.
            object[] attributes = fi.GetCustomAttributes(typeof(T), false);
            if (attributes.Length <= 0)
                return default(T);
            return (T)attributes[0];

        }
    }
}

/*
 * Reads and writes fields and properties of arbitrary objects by name or dotted path, calls
 * methods by name, and creates instances, all through reflection. The static helpers on
 * untyped_object delegate to details, which first asks an accessor registered in the shared
 * accessors factory for the object's type and otherwise searches the type and its base classes. An
 * untyped_object instance wraps one object, or a Type for its static members, and exposes its data
 * members as a dictionary that is also its own enumerator. Passing a Type instead of an instance
 * switches lookups to static members.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web.UI;
using System;

namespace torrirex.utils
{
    public class untyped_object
        :
        IDictionary<string, object>, IEnumerator<KeyValuePair<string, object>>
    {
        public static readonly accessors_factory accessors = new accessors_factory();

        /// <summary>
        /// Binding-flag presets. k_all_access reaches public and non-public, instance and static
        /// members, and is the default for the name-based helpers below; k_all_access_nonstatic
        /// drops static and is used when creating instances.
        /// </summary>
        public static readonly BindingFlags k_all_access = BindingFlags.Public |
            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static readonly BindingFlags k_public_access =
            BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        public static readonly BindingFlags k_all_access_nonstatic = BindingFlags.Public |
            BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// "Data" means fields and properties; methods, events and nested types are excluded.
        /// </summary>
        public static readonly MemberTypes k_all_data = MemberTypes.Field | MemberTypes.Property;

        /// <summary>
        /// Name-to-member table over DictionaryBase's Hashtable. Add throws on a duplicate key, the
        /// indexer setter overwrites, and a missing key reads as null.
        /// </summary>
        public class string2MemberDictionary:System.Collections.DictionaryBase
        {
            public MemberInfo Add(string key, MemberInfo m)
            {
                InnerHashtable.Add(key, m);
                return m;
            }

            public bool ContainsKey(string key)
            {
                return InnerHashtable.ContainsKey(key);
            }

            public MemberInfo this[string key]
            {
                get
                {
                    return (MemberInfo)InnerHashtable[key];
                }
                set
                {
                    InnerHashtable[key] = value;
                }
            }
        }
        static public object eval(object data, string expression)
        {
            return eval(data, expression, k_all_access);
        }

        /// <summary>
        /// Walks a dotted path one segment at a time, e.g. "order.customer.name". For each segment
        /// it tries, in order, a dictionary key, then a field or property through get_data, then
        /// DataBinder.Eval, whose failures are swallowed. Once a segment yields null the loop stops
        /// and null is returned, so a missing member and a member that holds null look the same.
        /// </summary>
        static public object eval(object data, string expression, BindingFlags binding_flags)
        {
            string[] parts = expression.Trim().Split('.');

            object cur_data = data;
            for (int i = 0; i < parts.Length && cur_data != null; ++i)
            {
                object tmp = null;

                string part = parts[i];

                if (cur_data is System.Collections.IDictionary)
                {
                    // A dictionary entry that is present but null falls through to member lookup,
                    // exactly like an absent key.
                    tmp = (cur_data as System.Collections.IDictionary)[part];
                }

                if (tmp == null)
                {
                    tmp = get_data(cur_data, binding_flags, part);
                }

                if (tmp == null)
                {
                    try
                    {
                        tmp = System.Web.UI.DataBinder.Eval(cur_data, part);
                    }
                    catch
                    {
                    }
                }

                cur_data = tmp;
            }

            return cur_data;
        }

        static public void set_(object data, object value, string expression, property_converter_interface prop_converter)
        {
            set_(data, value, expression, prop_converter, k_all_access);
        }

        /// <summary>
        /// Sets the member named by the last segment of a dotted path, on the object reached
        /// through the earlier segments. Members are found by reflection first, then through
        /// TypeDescriptor properties. The value is converted to the member's declared type before
        /// it is stored. A path that cannot be resolved, or a null along the way, leaves everything
        /// unchanged.
        /// </summary>
        static public void set_(object data, object value, string expression, property_converter_interface prop_converter, BindingFlags binding_flags)
        {
            // If a dictionary already holds the whole expression as a key, that entry is written
            // directly, before any splitting. So a key such as "a.b" takes priority over the path
            // a then b, and an absent key is never added here.
            if (data is System.Collections.IDictionary && ((System.Collections.IDictionary)data).Contains(expression))
            {
                ((System.Collections.IDictionary)data)[expression] = value;
                return;
            }

            string[] parts = expression.Trim().Split('.');

            object cur_data = data;
            MemberInfo cur_info = null;
            PropertyDescriptor p = null;
            for (int i = 0; i < parts.Length && cur_data != null; ++i)
            {
                string part = parts[i];

                // Each iteration first steps into the value of the member found in the previous
                // iteration, then looks up the current segment on it. The member found for the
                // last segment is therefore left unread for the final write.
                if (cur_info != null)
                {
                    cur_data = details.retrieve(cur_data, cur_info);
                }
                else if (p != null)
                {
                    cur_data = p.GetValue(cur_data);
                }

                if (cur_data != null)
                {
                    // Reflection is tried before TypeDescriptor. When reflection finds the member,
                    // p may still hold a descriptor from an earlier segment, but cur_info is
                    // checked first both here and after the loop, so that descriptor is not used.
                    cur_info = details.find_member(cur_data, part, k_all_data, binding_flags);
                    if (cur_info == null)
                    {
                        try
                        {
                            p = TypeDescriptor.GetProperties(cur_data).Find(part, true);
                        }
                        catch
                        {
                        }
                        // A part that names nothing ends the walk.
                        if (p == null)
                        {
                            cur_data = null;
                        }
                    }
                }
            }

            // For a reflected member, details.put writes fields and only writable properties, so a
            // read-only property is silently left as it was.
            if (cur_info != null && cur_data != null)
            {
                details.put(cur_data, cur_info, convert(details.get_type(cur_info), value, prop_converter));
            }
            else if (p != null && cur_data != null)
            {
                p.SetValue(cur_data, convert(p.PropertyType, value, prop_converter));
            }
        }

        /// <summary>
        /// With a property converter, its from result is then passed through converter.to for the
        /// target type; without one, converter.to gets the raw value.
        /// </summary>
        static private object convert(Type type, object value, property_converter_interface prop_converter)
        {
            if (prop_converter == null)
            {
                return converter.to(type, value);
            }
            else
            {
                return converter.to(type, prop_converter.from(type, value));
            }
        }

        static public object get_property(object obj, string name)
        {
            return get_property(obj, k_all_access, name);
        }

        /// <summary>
        /// Each of the single-name getters and setters below goes through details, which first asks
        /// a property accessor registered for the object's type and only then uses reflection.
        /// </summary>
        static public object get_property(object obj, BindingFlags binding_flags, string name)
        {
            return details.retrieve(obj, search_type.property, name, binding_flags);
        }

        static public void set_property(object obj, string name, object value)
        {
            set_property(obj, k_all_access, name, value);
        }

        static public void set_property(object obj, BindingFlags binding_flags, string name, object value)
        {
            details.put(obj, search_type.property, name, binding_flags, value);
        }

        static public object get_field(object obj, string name)
        {
            return get_field(obj, k_all_access, name);
        }

        static public object get_field(object obj, BindingFlags binding_flags, string name)
        {
            return details.retrieve(obj, search_type.field, name, binding_flags);
        }

        static public void set_field(object obj, string name, object value)
        {
            set_field(obj, k_all_access, name, value);
        }

        static public void set_field(object obj, BindingFlags binding_flags, string name, object value)
        {
            details.put(obj, search_type.field, name, binding_flags, value);
        }

        static public object get_data(object obj, string name)
        {
            return details.retrieve(obj, search_type.data, name, k_all_access);
        }

        static public object get_data(object obj, BindingFlags binding_flags, string name)
        {
            return details.retrieve(obj, search_type.data, name, binding_flags);
        }

        /// <summary>
        /// type_name is resolved by full name in the assembly that defines
        /// known_type_from_same_assembly.
        /// </summary>
        static public object get_static_data(string type_name, Type known_type_from_same_assembly, string name)
        {
            return get_static_data(known_type_from_same_assembly.Assembly.GetType(type_name), name);
        }

        static public object get_static_data(Type t, string name)
        {
            // Passing a Type as the target makes details read the static member with a null
            // instance.
            return details.retrieve(t, search_type.data, name, k_all_access);
        }

        static public void set_static_data(Type t, string name, object value)
        {
            details.put(t, search_type.data, name, k_all_access, value);
        }

        static public void set_data(object obj, string name, object value)
        {
            set_data(obj, k_all_access, name, value);
        }

        static public void set_data(object obj, BindingFlags binding_flags, string name, object value)
        {
            details.put(obj, search_type.data, name, binding_flags, value);
        }

        /// <summary>
        /// Matches the method whose parameter types equal signature exactly and in order; derived
        /// argument types do not count as a match.
        /// </summary>
        static public object call_method_with_signature(object obj, string name, Type[] signature, params object[] argv)
        {
            MethodInfo mi = details.find_member(obj, name, signature, MemberTypes.Method, k_all_access) as MethodInfo;
            return mi.Invoke(obj, argv);
        }

        static public object call_method(object obj, string name, params object[] argv)
        {
            // FlattenHierarchy is added so that public and protected static methods of base types
            // are found as well.
            return call_method(obj, k_all_access | BindingFlags.FlattenHierarchy, name, argv);
        }

        static public object call_method(object obj, BindingFlags binding_flags, string name, params object[] argv)
        {
            // details.find_method picks the first method whose parameter count equals argv.Length;
            // argument types are not compared. Example: with overloads f(int) and f(string),
            // call_method(o, "f", 5) binds whichever one FindMembers lists first.
            return details.find_method(obj, binding_flags, name, argv).Invoke(obj, argv);
        }

        static public object call_static_method(string type_name, Type known_type_from_same_assembly, string name, params object[] argv)
        {
            return call_static_method(known_type_from_same_assembly.Assembly.GetType(type_name), name, argv);
        }

        static public object call_static_method(string type_name, Type known_type_from_same_assembly, string name, Type[] signature, params object[] argv)
        {
            return call_static_method(known_type_from_same_assembly.Assembly.GetType(type_name), name, signature, argv);
        }

        static public object call_static_method(System.Type t, string name, params object[] argv)
        {
            return call_static_method(t, name, null, argv);
        }

        /// <summary>
        /// With a null signature, the first method of that name is taken, static or instance,
        /// whatever its parameters; otherwise the parameter types must match exactly. The call uses
        /// a null target, so only static methods can succeed.
        /// </summary>
        static public object call_static_method(System.Type t, string name, Type[] signature, params object[] argv)
        {
            try
            {
                MethodInfo mi = null;

                if (signature != null)
                {
                    mi = details.find_member(t, name, signature, MemberTypes.Method, k_all_access)
                      as MethodInfo;
                }
                else
                {
                    mi = details.find_member(t, name, MemberTypes.Method, k_all_access)
                      as MethodInfo;
                }

                return mi.Invoke(null, argv);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Requires identical runtime types, then compares each named property with object.Equals,
        /// so two nulls match. An empty property_names array makes any two objects of the same type
        /// equal.
        /// </summary>
        static public bool is_equal_by_properties(object obj1, object obj2, string[] property_names)
        {
            System.Type type = obj1.GetType();
            if (type != obj2.GetType())
            {
                return false;
            }

            foreach (string property_name in property_names)
            {
                if (!object.Equals(untyped_object.get_property(obj1, property_name),
                  untyped_object.get_property(obj2, property_name)))
                {
                    return false;
                }
            }

            return true;
        }

        public untyped_object(object obj)
            : this(obj, false)
        {
        }

        public untyped_object(object obj, bool wrapNonPrimitiveTypes)
            : this(obj, wrapNonPrimitiveTypes, k_all_access)
        {
        }

        int enumeratorPosition_ = -1;
        int endPosition_ = -1;

        /// <summary>
        /// A Type argument exposes its static members, as there is no instance; otherwise
        /// members are read from obj.
        /// </summary>
        public untyped_object(object obj, bool wrapNonPrimitiveTypes, BindingFlags flags)
        {
            // wrapNonPrimitiveTypes controls whether the indexer and enumeration return nested
            // non-primitive values as untyped_object instances.
            wrapNonPrimitiveTypes_ = wrapNonPrimitiveTypes;
            if (obj is Type)
            {
                type_ = (Type)obj;
                obj_ = null;
                // Instance is removed so that only static fields and properties are listed. The
                // "*" pattern matches every name, and the search stops at the first type in the
                // base chain that yields any member.
                members_ = details.find_members(type_, "*", k_all_data, flags & ~BindingFlags.Instance);
            }
            else
            {
                obj_ = obj;
                type_ = null;
                members_ = details.find_members(obj_, "*", k_all_data, flags);
            }
            // endPosition_ serves only as a flag: 0 when there is at least one member and -1
            // otherwise, which MoveNext checks.
            if (members_.Length > 0)
            {
                endPosition_ = 0;
            }
            foreach (var member in members_)
            {
                // If a name occurs more than once in members_, the last one listed wins in map_,
                // while Keys, Values and enumeration still show every entry.
                map_[member.Name] = member;
            }
        }

        /// <summary>
        /// Checks that each segment of a dotted path names a field or property, stepping into each
        /// member's value before looking up the next segment. Static members are searched only at
        /// the root, and only when this wraps a Type. Example: "a.b" gives false when the object
        /// has no member a, or when a's value has no member b.
        /// </summary>
        public bool has(string name)
        {
            string[] parts = name.Trim().Split('.');

            object cur_data = obj_ ?? type_;
            MemberInfo cur_info = null;

            for (int i = 0; i < parts.Length && cur_data != null; ++i)
            {
                string part = parts[i];

                if (cur_info != null)
                {
                    cur_data = details.retrieve(cur_data, cur_info);
                    if (cur_data == null)
                    {
                        break;
                    }
                }
                cur_info = cur_data == type_
                    ? details.find_member(type_, part, MemberTypes.Field | MemberTypes.Property, k_all_access & ~BindingFlags.Instance)
                    : details.find_member(cur_data, part, MemberTypes.Field | MemberTypes.Property, k_all_access);

                if (cur_info == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Loads the assembly by name, resolves the type by full name, and calls a constructor that
        /// matches args; non-public constructors are allowed through k_all_access_nonstatic.
        /// </summary>
        static public object create(string assembly_name, string type_name, params object[] args)
        {
            Assembly assembly = Assembly.Load(assembly_name);

            return create(assembly, type_name, args);
        }

        static public object create(Assembly assembly, string type_name, params object[] args)
        {
            Type type = assembly.GetType(type_name);
            return Activator.CreateInstance(type, k_all_access_nonstatic, null, args, null);
        }

        /// <summary>
        /// Returns the declared type of the first field or property named target_prop, or null when
        /// there is none; the runtime type of the stored value is not consulted.
        /// </summary>
        static public Type GetDataType(object obj, string target_prop)
        {
            MemberInfo member = details.find_member(obj, target_prop, k_all_data, k_all_access);
            if (member == null)
            {
                return null;
            }
            else if (member is PropertyInfo)
            {
                return (member as PropertyInfo).PropertyType;
            }
            else if (member is FieldInfo)
            {
                return (member as FieldInfo).FieldType;
            }
            else
            {
                return null;
            }
        }
        #region IDictionary Members

        /// <summary>
        /// Add, Remove and Clear throw and IsReadOnly reports true, yet the indexer setter still
        /// writes through to the wrapped object.
        /// </summary>
        public void Add(string key, object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ContainsKey(string key)
        {
            return map_.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get {
                return Array.ConvertAll(members_,
                delegate(MemberInfo member)
                {
                    return member.Name;
                });
            }
        }

        /// <summary>
        /// Values are read raw through details.retrieve, without the wrapping the indexer applies.
        /// When this wraps a Type, obj_ is null and the reads are static.
        /// </summary>
        public ICollection<object> Values
        {
            get
            { 
                object context = obj_;
                return Array.ConvertAll(members_,
                delegate(MemberInfo member)
                {
                    return details.retrieve(context, member);
                });
            }
        }

        public bool Remove(string key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The indexer reads a missing name as null rather than throwing, so the return value comes
        /// from ContainsKey. A getter that throws makes the result false, with value set to null.
        /// </summary>
        public bool TryGetValue(string key, out object value)
        {
            try
            {
                value = this[key];
                return ContainsKey(key);
            }
            catch
            {
                value = null;
                return false;
            }
        }

        public object this[string name]
        {
            get
            {
                // A name not in map_ yields a null member, which details.retrieve turns into a
                // null value. The result passes through wrap_if_need, and only its Value is kept.
                return wrap_if_need(name, details.retrieve(obj_, map_[name])).Value;
            }
            set
            {
                // Writes go through set_, so name may be a dotted path that reaches nested
                // members; no property converter is applied.
                set_(obj_, value, name, null);
            }
        }

        public void Add(KeyValuePair<string, object> item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Compares the value the indexer returns, which may be wrapped, with item.Value using
        /// object.Equals.
        /// </summary>
        public bool Contains(KeyValuePair<string, object> item)
        {
            return map_.ContainsKey(item.Key) && object.Equals(this[item.Key], item.Value);
        }

        /// <summary>
        /// Like Values, this copies unwrapped values. The array needs room for Count entries from
        /// arrayIndex on, otherwise Array.CopyTo throws.
        /// </summary>
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            object context = obj_;
            Array.ConvertAll(members_,
                delegate(MemberInfo member)
                {
                    return new KeyValuePair<string,object>(member.Name,
                        details.retrieve(context, member));
                }).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Reflects the member list captured at construction, including any names that repeat.
        /// </summary>
        public int Count
        {
            get
            {
                return members_.Length;
            }
        }

        public object SyncRoot
        {
            get {
                throw new NotImplementedException();
            }
        }

        public bool IsSynchronized
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The object is its own enumerator, so enumerations share one position; each one starts
        /// from the first member.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            Reset();
            return (this as IEnumerator<KeyValuePair<string, object>>);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            Reset();
            return (this as IEnumerator);
        }

        #endregion
        #region IEnumerator Members

        public KeyValuePair<string, object> Current
        {
            get
            {
                // Reads through the indexer, so each enumerated value is wrapped the same way as
                // an indexed read. Reading before the first MoveNext leaves the position at -1,
                // and indexing members_ throws.
                return new KeyValuePair<string, object>(members_[enumeratorPosition_].Name, this[members_[enumeratorPosition_].Name]);
            }
        }

        private KeyValuePair<string, object> wrap_if_need(string key, object res)
        {
            // Wraps only when wrapping is on and the value is non-null, not primitive, not a
            // string or DateTime, and of a different runtime type than the wrapped object (or than
            // the wrapped Type). Example: an int stays as it is, a decimal is wrapped because
            // decimal is not primitive, and a value of obj_'s own type is returned unwrapped.
            // Nested wrappers have wrapping turned on as well.
            if (wrapNonPrimitiveTypes_ && res != null && !res.GetType().IsPrimitive && !(res is string)
                && !(res is DateTime) && (obj_ != null ? obj_.GetType() != res.GetType() : type_ != res.GetType()))
            {
                res = new untyped_object(res, true);
            }
            return new KeyValuePair<string, object>(key, res);
        }

        public void Dispose()
        {
        }

        object IEnumerator.Current
        {
            get
            {
                return Current;
            }
        }

        public bool MoveNext()
        {
            // The position advances up to the last index and stops there. Example: with three
            // members, MoveNext returns true three times, leaving positions 0, 1 and 2, then
            // returns false until Reset sets the position back to -1.
            if (endPosition_ == -1 || enumeratorPosition_ >= members_.Length - 1)
            {
                return false;
            }
            ++enumeratorPosition_;
            return true;
        }

        public void Reset()
        {
            enumeratorPosition_ = -1;
        }

        #endregion

        public object inner_obj
        {
            get
            {
                return obj_;
            }
        }

        private object obj_;

        private bool wrapNonPrimitiveTypes_;

        /// <summary>
        /// Captured once at construction, in the order FindMembers returned; that order fixes the
        /// order of Keys, Values and enumeration.
        /// </summary>
        private MemberInfo[] members_;

        private Type type_;

        /// <summary>
        /// Filled from members_ in the constructor and used for name lookups by the indexer and
        /// ContainsKey.
        /// </summary>
        private string2MemberDictionary map_ = new string2MemberDictionary();
    }

    /// <summary>
    /// Static reflection helpers shared by untyped_object. Each name lookup goes through
    /// find_members, which climbs the base-type chain.
    /// </summary>
    class details
    {
        static public object retrieve(object obj, search_type type, string name, BindingFlags binding_flags)
        {
            // A registered accessor that supports the name takes over completely. The accessor is
            // looked up by obj.GetType(), so for a Type argument it is keyed on the runtime type
            // of the Type object, not on the type it describes.
            property_accessor_interface accessor = get_accessor(obj);
            if (accessor != null && accessor.support(name))
            {
                return accessor.get_value(name, obj);
            }

            // A Type argument means static access: the member is looked up on that type and read
            // with a null instance.
            if (obj is Type)
            {
                return retrieve(null, find(type, (Type)obj, name, binding_flags));
            }
            else
            {
                return retrieve(obj, find(type, obj, name, binding_flags));
            }
        }

        static public object retrieve(object obj, MemberInfo mi)
        {
            if (mi == null)
            {
                return null;
            }

            // Only fields and properties are read; any other kind of member, and a null member,
            // give null.
            switch (mi.MemberType)
            {
                case MemberTypes.Field:
                    return retrieve(obj, mi as FieldInfo);
                case MemberTypes.Property:
                    return retrieve(obj, mi as PropertyInfo);
                default:
                    return null;
            }
        }

        static public object retrieve(object obj, FieldInfo fi)
        {
            return fi.GetValue(obj);
        }

        static public object retrieve(object obj, PropertyInfo pi)
        {
            // can't read (just .NET 2.0 WinMO class without get accessors for properties)
            if (pi.CanRead == false)
            {
                return null;
            }

            return pi.GetValue(obj, null);
        }

        static public void put(object obj, search_type type, string name, BindingFlags binding_flags, object value)
        {
            // Mirrors retrieve: a supporting accessor takes the write, a Type argument writes
            // static members, and otherwise reflection on obj's type is used.
            property_accessor_interface accessor = get_accessor(obj);
            if (accessor != null && accessor.support(name))
            {
                accessor.set_value(name, obj, value);
                return;
            }
            if (obj is Type)
            {
                put(null, find(type, (Type)obj, name, binding_flags), value);
            }
            else
            {
                put(obj, find(type, obj, name, binding_flags), value);
            }
        }

        static public void put(object obj, MemberInfo mi, object value)
        {
            // A property without a setter, and any member kind other than field or property, are
            // ignored without an error.
            switch (mi.MemberType)
            {
                case MemberTypes.Field:
                    (mi as FieldInfo).SetValue(obj, value);
                    return;
                case MemberTypes.Property:
                    if ((mi as PropertyInfo).CanWrite)
                    {
                        (mi as PropertyInfo).SetValue(obj, value, null);
                    }
                    return;
            }
        }

        static private property_accessor_interface get_accessor(object obj)
        {
            if (untyped_object.accessors != null)
            {
                return untyped_object.accessors[obj.GetType()];
            }
            return null;
        }

        static public Type get_type(MemberInfo mi)
        {
            if (mi == null)
            {
                return null;
            }
            switch (mi.MemberType)
            {
                case MemberTypes.Field:
                    return (mi as FieldInfo).FieldType;
                case MemberTypes.Property:
                    return (mi as PropertyInfo).PropertyType;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Selects fields, properties or both according to search_type; the Type overload below
        /// accepts only data.
        /// </summary>
        static public MemberInfo find(search_type type, object obj, string name, BindingFlags binding_flags)
        {
            switch (type)
            {
                case search_type.property:
                    return find_property(obj, name, binding_flags);
                case search_type.field:
                    return find_field(obj, name, binding_flags);
                case search_type.data:
                    return find_member(obj, name, untyped_object.k_all_data, binding_flags);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Searches the members of the given type itself rather than those of System.Type; asking
        /// for a property or field alone throws NotSupportedException.
        /// </summary>
        static public MemberInfo find(search_type type, Type obj, string name, BindingFlags binding_flags)
        {
            switch (type)
            {
                case search_type.data:
                    return find_member(obj, name, untyped_object.k_all_data, binding_flags);
                default:
                    throw new NotSupportedException();
            }
        }

        // cycle and catch of ambigious match exception has been added. There was
        // a problem for the method
        // Swap(
        //    int, 
        //    int)
        // Exception arised:
        // "Ambiguous match found."
        static public MethodInfo find_member(
            Type t, string member_name, Type[] signature, MemberTypes mt, BindingFlags bf
            )
        {
            // Returns the first MethodInfo among the same-named members whose parameter types
            // equal signature, or null when none does.
            MemberInfo[] members = find_members(t, member_name, mt, bf);

            foreach (MemberInfo mi in members)
            {
                if (mi is MethodInfo && compare_signature(signature,
                    (mi as MethodInfo).GetParameters()))
                {

                    return mi as MethodInfo;
                }
            }

            return null;
        }

        static public MethodInfo find_member(
            object obj, string member_name, Type[] signature, MemberTypes mt, BindingFlags bf
            )
        {
            // Same search, performed on obj's runtime type.
            MemberInfo[] members = find_members(obj, member_name, mt, bf);

            foreach (MemberInfo mi in members)
            {
                if (mi is MethodInfo && compare_signature(signature,
                    (mi as MethodInfo).GetParameters()))
                {

                    return mi as MethodInfo;
                }
            }

            return null;
        }

        static public MethodInfo find_method
            (object obj, BindingFlags bf, string member_name, params object[] argv)
        {
            var members = find_members(obj, member_name, MemberTypes.Method, bf);
            // A null argv counts as zero arguments. The first method with that many parameters is
            // returned, whatever their types, or null when none fits.
            int param_cnt = argv != null ? argv.Length : 0;
            foreach (var m in members)
            {
                var method = (MethodInfo)m;

                if (method.GetParameters().Length == param_cnt)
                    return method;
            }

            return null;
        }

        static public MemberInfo find_member(object obj, string member_name, MemberTypes mt, BindingFlags bf)
        {
            MemberInfo[] members = find_members(obj, member_name, mt, bf);
            // Returns the first match from the nearest type in the base chain that has one, or
            // null.
            if (members == null || 1 > members.Length)
            {
                return null;
            }
            return members[0];
        }

        static public MemberInfo find_member(Type t, string memberName, MemberTypes mt, BindingFlags bf)
        {
            MemberInfo[] members = find_members(t, memberName, mt, bf);
            if (members == null || 1 > members.Length)
            {
                return null;
            }
            return members[0];
        }

        static public PropertyInfo find_property(object obj, string member_name, BindingFlags bf)
        {
            return find_member(obj, member_name, MemberTypes.Property, bf) as PropertyInfo;
        }

        static public FieldInfo find_field(object obj, string member_name, BindingFlags bf)
        {
            return find_member(obj, member_name, MemberTypes.Field, bf) as FieldInfo;
        }

        static public MemberInfo[] find_members(object obj, string member_name, MemberTypes mt, BindingFlags bf)
        {
            // obj must be non-null; its runtime type, not its declared type, is searched.
            return find_members(obj.GetType(), member_name, mt, bf);
        }

        static public MemberInfo[] find_members(Type ti, string member_name, MemberTypes mt, BindingFlags bf)
        {
            MemberInfo[] members = null;

            // goes from current type and goes upstairs using inheritance chain
            do
            {
                // Type.FilterName matches the exact name, or a prefix when the pattern ends in
                // '*'. The loop stops at the first type with any match, so same-named members
                // further up are not included; with no match anywhere, the empty array from the
                // last type checked is returned.
                members = ti.FindMembers(mt, bf, Type.FilterName, member_name);
                if (members != null && 0 < members.Length)
                {
                    break;
                }
                ti = ti.BaseType;
            }
            while (ti != null);

            return members;
        }

        // check that methods have identical signatures
        static private bool compare_signature(Type[] signature, ParameterInfo[] pi)
        {
            // Two nulls match, as do an empty signature and a parameterless method; otherwise the
            // lengths and each parameter type must be equal.
            if (signature == null && pi == null)
            {
                return true;
            }
            if (signature == null || pi == null)
            {
                return false;
            }
            if (signature.Length != pi.Length)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; ++i)
            {
                if (signature[i] != pi[i].ParameterType)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Can be placed several times on the same class or method; Name and Version are plain settable
    /// values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class TraitAttribute : Attribute
    {
        public string Name { get; set; }
        public int Version { get; set; }
    }
}

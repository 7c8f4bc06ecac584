/*
 * Converts values between types through a static registry that maps each source type to an ordered
 * list of TypeConverters. The static constructor reads the small classes marked with
 * type_converter_attribute and wraps their static convert_to_1 and convert_to_2 methods in
 * converter_impl objects, one per direction, under the matching source type. converter.to tries
 * the source type's list first, then the target type's list, and uses the first converter that
 * accepts the pair. The property converter classes bind web list controls and check boxes to
 * values, and drop_down_property_converter turns values into strings through converter.to.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.DirectoryServices;
using System.Web.UI.WebControls;
using Iesi.Collections;

namespace torrirex.utils
{
    /// <summary>
    /// Thrown by converter.to when neither the source type's list nor the target type's list has a
    /// converter for the pair.
    /// </summary>
    public class conversion_error : Exception
    {
        public conversion_error(Type from, Type to) : 
            base(string.Format("Cannot convert from type {0} to type {1}", from, to))
        {}
    }

    /// <summary>
    /// Registry of TypeConverters keyed by source type; the static constructor registers the
    /// built-in pairs.
    /// </summary>
    public class converter
    {
        /// <summary>
        /// Runs before any static member of converter is used, so these pairs are in place before
        /// the first call to to. Within one source type's list, each registration goes just before
        /// the default, so converters are tried in the order they are listed here.
        /// </summary>
        static converter()
        {
            // Must exist before the first registration below, because make_converter_list reads
            // it.
            converters_ = new Hashtable();
            
            register_converter_type(typeof(SqlInt32_converter));
            register_converter_type(typeof(SqlDateTime_converter));
            register_converter_type(typeof(nullable_string_converter));
            register_converter_type(typeof(dbnull_nullable_string_converter));
            // nullable_int is type1 in four of these classes, so its list ends up with four
            // converter_impl entries plus the TypeDescriptor default.
            register_converter_type(typeof(nullable_int_converter));
            register_converter_type(typeof(nullable_int_int32_converter));
            register_converter_type(typeof(nullable_int_to_Inullable_int_converter));
            register_converter_type(typeof(dbnull_nullable_int_converter));
            register_converter_type(typeof(nullable_int2bool_converter));
            register_converter_type(typeof(nullable_bool_bool_converter));
            register_converter_type(typeof(nullable_bool_string_converter));
            register_converter_type(typeof(nullable_datetime_converter));
            register_converter_type(typeof(nullable_datetime_string_converter));
            register_converter_type(typeof(nullable_datetime_sql_converter));
            register_converter_type(typeof(nullable_decimal_decimal_converter));
            register_converter_type(typeof(nullable_decimal_converter));
            register_converter_type(typeof(nullable_decimal_sql_converter));
            register_converter_type(typeof(inullable_decimal_sql_converter));
            register_converter_type(typeof(decimal_sql_converter));
        }

        /// <summary>
        /// When t is the source type, to asks c through CanConvertTo; when t is the target type, to
        /// asks c through CanConvertFrom.
        /// </summary>
        public static void register_converter(Type t,TypeConverter c)
        {
            // Adding to the list itself is done outside the lock. Registered converters go before
            // the default one, which stays last.
            ArrayList list = make_converter_list(t);
            // Count is at least 1 because every list starts with the default, so Count - 1 is a
            // valid index; for example, inserting B into [A, default] gives [A, B, default].
            list.Insert(list.Count - 1, c);
        }

        /// <summary>
        /// Double-checked lock: each type's list is created once and starts with the default
        /// TypeDescriptor converter; registered converters are put before it.
        /// </summary>
        private static ArrayList make_converter_list(Type t)
        {
            // This unlocked check lets the common case, a list that already exists, skip the lock.
            if (!converters_.Contains(t))
            {
                lock (converters_.SyncRoot)
                {
                    // Checked again under the lock because another thread may have added t in the
                    // meantime, and Hashtable.Add throws on a duplicate key.
                    if (!converters_.Contains(t))
                    {
                        converters_.Add(t,
                                        new ArrayList(
                                            new TypeConverter[] {
                                                                    TypeDescriptor.GetConverter(t)
                                                                }));
                    }
                }
            }

            // Read without the lock; the caller gets the stored list itself, so later
            // registrations show up in it.
            return converters_[t] as ArrayList;
        }

        /// <summary>
        /// Lookup order: null, object, same or assignable type, converters from the source type,
        /// then converters to the target type; if none can convert, conversion_error is thrown.
        /// </summary>
        public static object to(Type to_type,object from)
        {
            if (from == null)
            {
                // For a null input and an INullable target, a string converter that can reach the
                // target is asked to convert null, which gives the target's null form.
                if (typeof(INullable).IsAssignableFrom(to_type))
                {
                    // The string list is used because a null carries no type. For a SqlInt32
                    // target the first match is the entry from SqlInt32_converter.convert_to_1,
                    // which is called with null, so values_helper.str2sqlint decides the result.
                    foreach (TypeConverter c in make_converter_list(typeof(string)))
                    {
                        if (c.CanConvertTo(to_type))
                        {
                            return c.ConvertTo(null,to_type);
                        }
                    }
                }
                
                // Any other target, value types included, gets a plain null.
                return null;
            }

            if(to_type == typeof(object))
            {
                return from;
            }

            Type from_type = from.GetType();
            if(from_type == to_type)
            {
                return from;
            }

            // Covers base classes and interfaces: a string asked for as IComparable comes back as
            // the same object, and no converter runs.
            if (to_type.IsAssignableFrom(from_type))
            {
                return from;
            }

            // In the source-side pass, registered converters come before the TypeDescriptor
            // default. For example, for int to string the int list holds the converter_impl to
            // nullable_int, which declines, and then Int32Converter, which gives "5" for 5.
            ArrayList from2to_conv = make_converter_list(from_type);
            foreach(TypeConverter c in from2to_conv)
            {
                // converter_impl compares the target exactly, so a converter registered for string
                // does not serve a request for a base type or interface of string.
                if (c.CanConvertTo(to_type))
                {
                    return c.ConvertTo(from,to_type);
                }
            }

            // This pass is reached only when nothing on the source side can produce to_type. A
            // converter_impl here accepts only its own source, which is to_type itself, so answers
            // come from the default or from register_converter additions; for example, string to
            // int is handled by Int32Converter.CanConvertFrom.
            ArrayList to2from_conv = make_converter_list(to_type);
            foreach (TypeConverter c in to2from_conv)
            {
                if (c.CanConvertFrom(from_type))
                {
                    return c.ConvertFrom(from);
                }
            }

            throw new conversion_error(from_type, to_type);
        }

        /// <summary>
        /// Classes without type_converter_attribute are ignored. convert_to_2 maps type1 to type2
        /// and convert_to_1 maps type2 to type1; either may be left out for a one-way converter.
        /// </summary>
        private static void register_converter_type(Type conv_type)
        {
            var ct_attr = type_converter_attribute.get_from(conv_type);
            if(ct_attr == null)
            {
                return;
            }

            var t1=ct_attr.type1;
            var t2=ct_attr.type2;

            // GetMethod looks up public methods by name, static ones included, so converter
            // classes must keep these exact names; an overload with the same name makes GetMethod
            // throw AmbiguousMatchException.
            var f1 = conv_type.GetMethod("convert_to_1");
            var f2 = conv_type.GetMethod("convert_to_2");

            if (f2 != null)
            {
                // convert_to_2 is registered under t1 with target t2. CreateDelegate needs a
                // static method taking and returning object, and a failure here surfaces as a
                // TypeInitializationException on first use of converter.
                register_converter(t1,new converter_impl(t1,t2,(converter_impl.convert_func)Delegate.CreateDelegate(typeof(converter_impl.convert_func), f2)));
            }

            if (f1 != null)
            {
                // The mirror case: convert_to_1 is registered under t2 with target t1. A class
                // with only convert_to_2, such as dbnull_nullable_string_converter, adds nothing
                // to its t2 list.
                register_converter(t2,new converter_impl(t2,t1,(converter_impl.convert_func)Delegate.CreateDelegate(typeof(converter_impl.convert_func), f1)));
            }
        }

        

        /// <summary>
        /// Maps a Type to an ArrayList of TypeConverter. Entries are only added, and each list
        /// keeps its type's default converter last.
        /// </summary>
        private static Hashtable converters_;
    }


    /// <summary>
    /// Converts between one fixed pair of types; the same delegate serves both the from and the to
    /// direction.
    /// </summary>
    public class converter_impl : TypeConverter
    {
        /// <summary>
        /// The signature that register_converter_type binds the static convert_to_1 and
        /// convert_to_2 methods to.
        /// </summary>
        public delegate object convert_func(object from);
        
        protected Type type_from_;
        protected Type type_to_;
        protected convert_func func_;
        
        public converter_impl(Type from, Type to,convert_func func)
        {
            type_from_ = from;
            type_to_ = to;
            func_ = func;
        }

        /// <summary>
        /// Requires an exact type match; a subclass of type_from_ is not accepted.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return  sourceType == type_from_;            
        }

        /// <summary>
        /// Calls func_ whatever the value's actual type and ignores context and culture, so a value
        /// of another type reaches the cast inside func_ and throws there.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            return func_(value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == type_to_;
        }

        /// <summary>
        /// destinationType is not checked again here. In converter.to this runs only after
        /// CanConvertTo accepted the target, but the null path passes null as the value.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            return func_(value);
        }
    }


    
    /** specialized property converters*/

    /// <summary>
    /// converts from collection into list item collection
    /// </summary>
    public class ListItemsCollectionConverter : property_converter_interface
    {
        private ListItemCollection items_;

        private string TextField;
        private string ValueField;

        /// <summary>
        /// Keeps a reference to the control's item collection, but copies the two field names, so
        /// later changes to DataTextField or DataValueField are not seen.
        /// </summary>
        public ListItemsCollectionConverter(ListControl list)
        {
            items_= list.Items;
            TextField = list.DataTextField;
            ValueField = list.DataValueField;
        }

        /// <summary>
        /// Rebuilds the list items: it clears them first, then adds one item per element, taking
        /// text and value from the control's data fields. It always returns null.
        /// </summary>
        public object to(Type to_type, object from)
        {
            items_.Clear();

            var enumerable_from = from as IEnumerable;
            if (enumerable_from != null)
            {
                foreach (var o in enumerable_from)
                {
                    // Each field is read by name through untyped_object.eval and made a string
                    // with Convert.ChangeType. A non-IConvertible field value throws, and the
                    // items added so far stay in the list.
                    items_.Add(new ListItem((string) Convert.ChangeType(untyped_object.eval(o, TextField), typeof (string)),
                                            (string) Convert.ChangeType(untyped_object.eval(o, ValueField), typeof (string))));
                }
            }
            else
            {
                // Items are already cleared before this throw.
                throw new NotSupportedException("Source for ListItemsCoolection must be IEnumarable.");
            }

            return null;
        }


        public object from(Type type,object control_value_obj)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }


    /// <summary>
    /// bounds to drop-down list control selection and value
    /// if value invalid set property to default value
    /// </summary>
    public class drop_down_property_converter : property_converter_interface
    {
        private ListItemCollection items_;

        public drop_down_property_converter(ListItemCollection items)
        {            
            items_ = items;
        }

        /// <summary>
        /// Keeps a value only if it is among the items, otherwise uses the first item's value; with
        /// no items, or a target that is not string, it returns null.
        /// </summary>
        public object to(Type to_type, object from)
        {
            if (to_type == typeof(string))
            {
                // Any input is turned into a string first; for example, the int 5 becomes "5"
                // through Int32Converter, and FindByValue then matches that exact text.
                var from_value = (string) converter.to(typeof (string), from);
                var item = items_.FindByValue(from_value);
                if (item != null)
                    return item.Value;

                // Falls back to the first item: with items "a" and "b", the input "c" gives "a".
                if (items_.Count > 0)
                    return items_[0].Value;
            }

            return null;
        }


        public object from(Type type,object control_value_obj)
        {
            // The type argument is ignored, and the control's value always comes back as
            // converter.to's string.
            return (string) converter.to(typeof (string), control_value_obj);
        }
    }

    public class check_box_property_converter : property_converter_interface
    {
        public check_box_property_converter() {}

        /// <summary>
        /// Only a nullable_int of exactly 1 is checked; null, other numbers and other types give
        /// false.
        /// </summary>
        public object to(Type to_type, object from)
        {
            if (from is nullable_int)
            {
                nullable_int num = (nullable_int) from;
                if (num.IsNull || num.value != 1)
                    return false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A bool maps to 1 or 0; anything else maps to a null nullable_int.
        /// </summary>
        public object from(Type type, object control_value_obj)
        {
            nullable_int return_value = nullable_int.Null;
            if (control_value_obj is bool)
            {
                if ((bool) control_value_obj)
                    return_value = 1;
                else
                    return_value = 0;
            }
            return return_value;
        }
    }

    

    /// <summary>
    /// Read by converter.register_converter_type through get_from; type1 and type2 decide which
    /// source list each direction is registered under.
    /// </summary>
    public class type_converter_attribute : Attribute
    {
        public Type type1;
        public Type type2;

        public type_converter_attribute(Type t1,Type t2)
        {
            type1 = t1;
            type2 = t2;
        }

        /// <summary>
        /// Only the first matching attribute is used; without one, null is returned.
        /// </summary>
        public static type_converter_attribute get_from(Type type)
        {
            // Passing true also picks up the attribute when it sits on a base class of the
            // converter class.
            object[] attrs = type.GetCustomAttributes(typeof(type_converter_attribute),true);
            if(attrs.Length > 0)
            {
                return (type_converter_attribute) attrs[0];
            }

            return null;
        }
    }

    

    /// <summary>
    /// Each class below maps type1 to type2 through convert_to_2 and type2 to type1 through
    /// convert_to_1.
    /// </summary>
    [type_converter_attribute(typeof(nullable_string), typeof(string))]
    class nullable_string_converter
    {
        /// <summary>
        /// The cast to string comes first, so a non-string input throws InvalidCastException, while
        /// null is passed to nullable_string's conversion unchanged.
        /// </summary>
        public static object convert_to_1(object o)
        {
            return (nullable_string)(string)o;
        }

        public static object convert_to_2(object o)
        {
            // Registered under nullable_string with string as the target, so
            // converter.to(typeof(string), value) reaches this before the default converter.
            return o.ToString();
        }
    }

    /// <summary>
    /// One-way: DBNull becomes the null nullable_string.
    /// </summary>
    [type_converter_attribute(typeof(DBNull), typeof(nullable_string))]
    class dbnull_nullable_string_converter
    {
        public static object convert_to_2(object o)
        {
            return nullable_string.Null;
        }
    }

    /// <summary>
    /// The input is not read, so every DBNull becomes nullable_int.Null; nothing maps back to
    /// DBNull.
    /// </summary>
    [type_converter_attribute(typeof(DBNull), typeof(nullable_int))]
    class dbnull_nullable_int_converter
    {
        public static object convert_to_2(object o)
        {
            return nullable_int.Null;
        }
    }

    [type_converter_attribute(typeof(nullable_int), typeof(string))]
    class nullable_int_converter
    {
        public static object convert_to_1(object o)
        {
            // Parsing goes through SqlInt32: values_helper.str2sqlint reads the text, and
            // nullable_int's conversion from SqlInt32 follows.
            return (nullable_int)values_helper.str2sqlint((string)o);
        }

        public static object convert_to_2(object o)
        {
            // The reverse direction casts to SqlInt32 and leaves the formatting to
            // values_helper.sqlany2string.
            return values_helper.sqlany2string(((SqlInt32)((nullable_int)o)));
        }
    }

    [type_converter_attribute(typeof(nullable_int), typeof(int))]
    class nullable_int_int32_converter
    {
        public static object convert_to_1(object o)
        {
            return new nullable_int((int)o);
        }

        /// <summary>
        /// Reads value directly.
        /// </summary>
        public static object convert_to_2(object o)
        {
            return ((nullable_int)o).value;
        }
    }

    [type_converter_attribute(typeof(nullable_int), typeof(int?))]
    class nullable_int_to_Inullable_int_converter
    {
        public static object convert_to_1(object o)
        {
            var o_num = (int?) o;
            // A null int? becomes nullable_int.Null; otherwise the int goes through nullable_int's
            // conversion from int.
            return o_num != null ? (nullable_int)o_num.Value : nullable_int.Null;
        }

        public static object convert_to_2(object o)
        {
            var o_num = (nullable_int) o;
            // A null nullable_int becomes a null int?, so converter.to(typeof(int?), x) can return
            // null for a non-null x.
            return !o_num.IsNull ? (int?) o_num.value : null;
        }
    }

    [type_converter_attribute(typeof(nullable_bool),typeof(bool))]
    class nullable_bool_bool_converter
    {
        public static object convert_to_1(object o)
        {
            return new nullable_bool((bool)o);
        }

        public static object convert_to_2(object o)
        {
            return ((nullable_bool)o).value;
        }
    }

    [type_converter_attribute(typeof(nullable_bool),typeof(string))]
    class nullable_bool_string_converter
    {
        public static object convert_to_1(object o)
        {
            // Boolean.Parse accepts only "true" or "false" in any letter case, with surrounding
            // white space allowed; null or other text throws.
            return new nullable_bool(Boolean.Parse((string)o));
        }

        public static object convert_to_2(object o)
        {
            return o.ToString();
        }
    }

    [type_converter_attribute(typeof(nullable_int),typeof(bool))]
    class nullable_int2bool_converter
    {
        public static object convert_to_1(object o)
        {
            // Both directions rely on values_helper. Only the bool target selects this entry from
            // the nullable_int list.
            return values_helper.bool2nullable_int((bool)o);
        }

        public static object convert_to_2(object o)
        {
            return values_helper.nullable_int2bool((nullable_int)o);
        }
    }

    
    /// <summary>
    /// DateTime.MinValue stands for null in both directions.
    /// </summary>
    [type_converter_attribute(typeof(nullable_datetime),typeof(DateTime))]
    class nullable_datetime_converter
    {
        public static object convert_to_1(object o)
        {                        
            return ((DateTime)o != DateTime.MinValue) ? new nullable_datetime((DateTime)o):nullable_datetime.Null;
        }

        public static object convert_to_2(object o)
        {
            nullable_datetime value = (nullable_datetime) o;
            return (value.IsNull) ? DateTime.MinValue : ((nullable_datetime) o).as_datetime();
        }
    }

    [type_converter_attribute(typeof(nullable_datetime),typeof(string))]
    class nullable_datetime_string_converter
    {
        public static object convert_to_1(object o)
        {
            // The accepted formats and the behaviour on bad text are those of
            // nullable_datetime.Parse.
            return nullable_datetime.Parse((string)o);
        }

        public static object convert_to_2(object o)
        {
            // Goes through SqlDateTime to values_helper.sqldate2string, the same formatter
            // SqlDateTime_converter uses, so both types print alike.
            return values_helper.sqldate2string((SqlDateTime)(nullable_datetime)o);
        }
    }
    
    [type_converter_attribute(typeof(nullable_datetime), typeof(SqlDateTime))]
    class nullable_datetime_sql_converter
    {
        public static object convert_to_1(object o)
        {
            return (nullable_datetime)(SqlDateTime)o;
        }

        public static object convert_to_2(object o)
        {
            return (SqlDateTime)(nullable_datetime)o;
        }
    }

    [type_converter_attribute(typeof(nullable_decimal), typeof(string))]
    class nullable_decimal_converter
    {
        public static object convert_to_1(object o)
        {
            // Same route as nullable_int: values_helper.str2sqldecimal parses the text, then
            // nullable_decimal's conversion follows.
            return (nullable_decimal)values_helper.str2sqldecimal((string)o);
        }

        public static object convert_to_2(object o)
        {
            return values_helper.sqldecimal2string((SqlDecimal)(nullable_decimal)o);
        }
    }
   
    [type_converter_attribute(typeof(nullable_decimal), typeof(decimal))]
    class nullable_decimal_decimal_converter
    {
        public static object convert_to_1(object o)
        {
            return new nullable_decimal((decimal)o);
        }

        public static object convert_to_2(object o)
        {
            return ((nullable_decimal)o).value;
        }
    }

    [type_converter_attribute(typeof(nullable_decimal), typeof(SqlDecimal))]
    class nullable_decimal_sql_converter
    {
        public static object convert_to_1(object o)
        {
            return (nullable_decimal) (SqlDecimal) o;              
        }

        public static object convert_to_2(object o)
        {
            return (SqlDecimal) ((nullable_decimal)o);
        }
    }

    [type_converter_attribute(typeof(decimal?), typeof(SqlDecimal))]
    class inullable_decimal_sql_converter
    {
        public static object convert_to_1(object o)
        {
            // A null SqlDecimal becomes a null decimal?, which converter.to returns as a plain
            // null.
            return ((SqlDecimal)o).IsNull ? null : (decimal?)(decimal)(SqlDecimal)o;
        }

        public static object convert_to_2(object o)
        {
            // A boxed empty decimal? is a null reference, so converter.to handles it before any
            // converter runs, and this method sees only real values.
            return (SqlDecimal)((decimal?)o).Value;
        }
    }

    [type_converter_attribute(typeof(decimal), typeof(SqlDecimal))]
    class decimal_sql_converter
    {
        public static object convert_to_1(object o)
        {
            // Casting a null SqlDecimal to decimal throws SqlNullValueException.
            return (decimal)(SqlDecimal)o;
        }

        public static object convert_to_2(object o)
        {
            return (SqlDecimal)(decimal)o;
        }
    }
    
    [type_converter_attribute(typeof(SqlInt32),typeof(string))]
    class SqlInt32_converter
    {
        public static object convert_to_1(object o)
        {
            // Registered first in the static constructor, so this string-to-SqlInt32 entry leads
            // the string list, ahead of every other registration.
            return values_helper.str2sqlint((string)o);
        }

        public static object convert_to_2(object o)
        {
            return values_helper.sqlany2string(((SqlInt32)(SqlInt32)o));
        }
    }

    [type_converter_attribute(typeof(SqlDateTime),typeof(string))]
    class SqlDateTime_converter
    {
        public static object convert_to_1(object o)
        {
            // Both parsing and formatting rules come from values_helper.
            return values_helper.str2sqldate((string)o);
        }

        public static object convert_to_2(object o)
        {
            return values_helper.sqldate2string((SqlDateTime)o);
        }
    }
    
}

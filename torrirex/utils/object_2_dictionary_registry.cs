/*
 * Turns any object into a string-keyed dictionary of its public property values. Each runtime type
 * gets one converter, compiled to IL on first use and then cached. Convert is the entry point.
 * GetObjectToDictionaryConverter looks up or creates the converter under a reader-writer lock, and
 * CreateObjectToDictionaryConverter emits the method that builds the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using System.Threading;

namespace torrirex.utils
{
    /// <summary>
    /// Converts an object into a dictionary of its readable public properties
    /// </summary>
    public class object_2_dictionary_registry
    {
        /// <summary>
        /// Shared by all threads; every read and write of it goes through rwLock.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, IDictionary<String, object>>> cache = new Dictionary<Type, Func<object, IDictionary<string, object>>>();
        private static readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        public static IDictionary<string, object> Convert(object dataObject)
        {
            if (dataObject == null)
            {
                return null;
            }
            // An existing dictionary is returned as the same instance, not a copy.
            if (dataObject is IDictionary<string, object>)
            {
                return (IDictionary<string, object>)dataObject;
            }
            else
            {
                return object_2_dictionary_registry.GetObjectToDictionaryConverter(dataObject)(dataObject);
            }
        }

        private static Func<object, IDictionary<String, Object>> GetObjectToDictionaryConverter(object item)
        {
            // Only one thread at a time can hold the upgradeable read lock, so concurrent lookups
            // run one after another.
            rwLock.EnterUpgradeableReadLock();
            try
            {
                Func<object, IDictionary<String, Object>> eval;
                if (!cache.TryGetValue(item.GetType(), out eval))
                {
                    rwLock.EnterWriteLock();
                    try
                    {
                        // Checks again after taking the write lock, so a converter is built at
                        // most once per type.
                        if (!cache.TryGetValue(item.GetType(), out eval))
                        {
                            eval = CreateObjectToDictionaryConverter(item.GetType());
                            cache[item.GetType()] = eval;
                        }
                    }
                    finally
                    {
                        rwLock.ExitWriteLock();
                    }
                }
                return eval;
            }
            finally
            {
                rwLock.ExitUpgradeableReadLock();
            }
        }

        public static Func<object, IDictionary<String, Object>> CreateObjectToDictionaryConverter(Type itemType)
        {
            var type = typeof(Dictionary<String, Object>);
            // The dynamic method is associated with itemType and takes one object argument, the
            // instance to read.
            var dynamicMethod = new DynamicMethod(String.Empty, typeof(IDictionary<String, Object>), new[] { typeof(object) }, itemType);
            var il = dynamicMethod.GetILGenerator();
            var addItem = type.GetMethod("Add");

            il.DeclareLocal(type);
            // Local 0 holds the new dictionary; each property step adds to it, and it is returned
            // at the end.
            il.Emit(OpCodes.Newobj, type.GetConstructor(Type.EmptyTypes));
            il.Emit(OpCodes.Stloc_0);

            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

            // Only public instance properties with a public getter and no index are copied.
            // Dictionary.Add throws if two properties share a name.
            foreach (var info in itemType.GetProperties(flags).Where(info => info.CanRead && info.GetGetMethod() != null && info.GetIndexParameters().Length == 0))
            {
                // For each property the stack becomes dictionary, name, value, matching Add(key,
                // value). For an object with Id = 5 this adds "Id" mapped to a boxed 5.
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldstr, info.Name);
                il.Emit(OpCodes.Ldarg_0);
                il.EmitCall(OpCodes.Callvirt, info.GetGetMethod(), null);

                // Add takes object values, so value-type results must be boxed first.
                if (info.PropertyType.IsValueType)
                    il.Emit(OpCodes.Box, info.PropertyType);

                il.EmitCall(OpCodes.Callvirt, addItem, null);
            }

            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Ret);

            return (Func<object, IDictionary<String, Object>>)dynamicMethod.CreateDelegate(typeof(Func<object, IDictionary<String, Object>>));
        }
    }
}

/*
 * Two small reflection helpers. creator_method invokes a type's parameterless constructor on
 * demand and converts to a creator, and accessors_factory maps types to
 * property_accessor_interface instances, found by exact type or by base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Resources;


namespace torrirex.utils
{
    public class creator_method
    {
        ConstructorInfo constructor_ ;

        public
        creator_method(Type t)
        {
            // Only a public parameterless constructor is looked up, and the lookup is done once,
            // here.
            constructor_ = t.GetConstructor(new Type[] { });
        }

        public
        object create()
        {
            try
            {
                return constructor_.Invoke(null);
            }
            catch(TargetInvocationException ex)
            {
                // Rethrows the exception raised inside the constructor instead of the reflection
                // wrapper around it.
                throw ex.InnerException ;
            }
        }

        static public implicit operator creator(creator_method c)
        {
            return new creator(c.create) ;
        }
    }

    public class accessors_factory
    {
        IDictionary accessors = new Hashtable(10);

        public property_accessor_interface this[Type type]
        {                             
            get
            {                                                    
                // A registered base class also matches its subclasses, but interfaces never match
                // through IsSubclassOf. Hashtable key order is unspecified, so when several
                // registered bases match, which one wins is not fixed. When nothing matches, the
                // result is null.
                foreach(Type t in accessors.Keys)
                    if(t == type || type.IsSubclassOf(t))
                        return (property_accessor_interface)accessors[t];
                return (property_accessor_interface)accessors[type];                    
            }
            set
            {
                accessors[type] = value; 
            }
        }
    }
}

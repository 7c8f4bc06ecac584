/*
 * Sets a named member to a temporary value and puts the old value back on Dispose, so a using
 * block limits the change to its scope. When base_obj is a Type, the static member of that type is
 * changed; otherwise the member of the given instance is. The old value is read before the new one
 * is written.
 */
using System;

namespace torrirex.utils
{
    public class scoped_property : IDisposable
    {
        private readonly object base_obj;
        private object old_value;
        private readonly string prop_name;

        public scoped_property(object base_obj, string prop_name, object value)
        {
            this.base_obj = base_obj;
            this.prop_name = prop_name;
            if (base_obj is Type)
            {
                old_value = untyped_object.get_static_data((Type)base_obj, prop_name);
                untyped_object.set_static_data((Type)base_obj, prop_name, value);
                return;
            }
            old_value = untyped_object.get_data(base_obj, prop_name);
            untyped_object.set_data(base_obj, prop_name, value);
        }

        public void Dispose()
        {
            if (base_obj is Type)
            {
                untyped_object.set_static_data((Type)base_obj, prop_name, old_value);
                return;
            }
            untyped_object.set_data(base_obj, prop_name, old_value);
        }
    }
}

/*
 * Declares a component container contract. Components are registered by type, by interface and
 * implementation pair, by name, with extra properties, or as ready-made instances. They are looked
 * up again by id, by type, by key or by assembly-qualified type name, then released or removed by
 * name. The container is disposable and has a name.
 */
using System;
using System.Collections;

namespace torrirex.appserver.defs
{
    public interface application_container : IDisposable
    {
        bool is_component_registered(Type Interface);

        void add_component_instance(string name, Type type, object instance);

        void add_component_instance<Service>(object instance);

        void add_component_instance<Service>(string name, object instance);

        void add_component<Implementation>()
            where Implementation : class;

        void add_component<Interface, Implementation>()
            where Implementation : class;

        void add_component(string name, Type Interface, Type Implementation);

        void add_component<Implementation>(IDictionary extendedProperties)
            where Implementation : class;

        object resolve(string id);

        object resolve_by_type_name(string result_assembly_qualified_name);

        object resolve(Type service);

        Service resolve<Service>();

        Service resolve<Service>(string key);

        void release(object instance);

        void remove_component(string name);

        string name { get; }
    }
}

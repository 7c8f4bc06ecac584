/*
 * Contract for a realm that holds authentication providers, each registered with an auth scheme. A
 * provider can be added, or placed before or after another provider named by its id, and removed
 * again. authentication_provider.Dispose calls unregister_provider.
 */
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    public interface authentication_realm
    {
        void register_provider(authentication_provider provider, string auth_scheme);

        void register_provider_before(string provider_id, authentication_provider provider, string auth_scheme);

        void register_provider_after(string provider_id, authentication_provider provider, string auth_scheme);

        void unregister_provider(authentication_provider provider);

        bool? authenticate(ref string auth_scheme, ref IDictionary<string, string> credentials,
            ref authentication_result auth_result);

        string forgot_password(IDictionary<string, string> credentials);
    }
}

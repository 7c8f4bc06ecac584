/*
 * Defines the pieces used for authentication: an attribute that turns authentication on or off for
 * a class or interface, a serializable result record, and an abstract provider bound to a realm. A
 * provider gets its realm when it is constructed and unregisters itself from that realm when
 * disposed. authenticate takes the scheme, credentials and result by reference, so a provider can
 * replace any of them for the caller.
 */
using System;
using System.Collections.Generic;

namespace torrirex.appserver.defs
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class authenticationAttribute : Attribute
    {
        private readonly bool enabled_;

        public authenticationAttribute(bool enabled)
        {
            enabled_ = enabled;
        }

        public bool enabled
        {
            get { return enabled_; }
        }
    }

    [Serializable]
    public struct authentication_result
    {
        public string user_name;
        public int? user_id;

        /// <summary>
        ///     Text of operation response message.
        /// </summary>
        public string message;

        /// <summary>
        ///     Does user must change password?
        /// </summary>
        public bool must_change_password;

        /// <summary>
        /// Only the name is taken from the caller; message starts empty, must_change_password false
        /// and user_id null.
        /// </summary>
        public authentication_result(string user_name)
        {
            this.user_name = user_name;
            message = "";
            must_change_password = false;
            user_id = null;
        }
    }

    public abstract class authentication_provider : IDisposable
    {
        private readonly authentication_realm _realm;

        protected authentication_provider(authentication_realm realm)
        {
            _realm = realm;
        }

        public void Dispose()
        {
            // A provider built with a null realm does nothing on dispose.
            if (_realm != null)
                _realm.unregister_provider(this);
        }

        public abstract bool? authenticate(ref string auth_scheme, ref IDictionary<string, string> credentials,
            ref authentication_result auth_result);

        public abstract string forgot_password(IDictionary<string, string> credentials);

        /// <summary>
        ///     It is used to mention provider in the provider chain before/after it.
        /// </summary>
        public abstract string id { get; }
    }
}

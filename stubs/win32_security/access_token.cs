// Stand-in for the old Microsoft.Win32.Security library (Win32 access tokens), which no registry
// serves, with only the members std_process_info_provider calls. It answers from the account that
// runs this process; a thread has no token of its own, as on Windows when it does not impersonate.
using System;

namespace Microsoft.Win32.Security
{
    [Flags]
    public enum TokenAccessType
    {
        TOKEN_QUERY = 0x0008,
        TOKEN_QUERY_SOURCE = 0x0010,
    }

    public class Sid
    {
        public Sid(string canonical_name)
        {
            CanonicalName = canonical_name;
        }

        /// <summary>
        /// DOMAIN\user.
        /// </summary>
        public string CanonicalName { get; private set; }
    }

    public class AccessToken : IDisposable
    {
        protected AccessToken(Sid user)
        {
            User = user;
        }

        public Sid User { get; private set; }

        public void Dispose() { }
    }

    public class AccessTokenProcess : AccessToken
    {
        private AccessTokenProcess(Sid user) : base(user) { }

        /// <summary>
        /// Only this process's own token can be opened; null for any other process.
        /// </summary>
        public static AccessToken TryOpenToken(int process_id, TokenAccessType access)
        {
            if (process_id != System.Diagnostics.Process.GetCurrentProcess().Id)
                return null;
            return new AccessTokenProcess(new Sid(Environment.UserDomainName + "\\" + Environment.UserName));
        }
    }

    public class AccessTokenThread : AccessToken
    {
        private AccessTokenThread(Sid user) : base(user) { }

        public static AccessToken TryOpenToken(int thread_id, TokenAccessType access)
        {
            return null;
        }
    }
}

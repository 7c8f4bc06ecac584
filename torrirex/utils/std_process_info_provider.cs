/*
 * Reports the account names behind the current process token and the current thread token. Each
 * token open is retried with fewer access rights when the first attempt returns null.
 */
using Microsoft.Win32.Security;

namespace torrirex.utils
{
	public class std_process_info_provider : process_info_provider_interface
	{
        public string user_name
        {
            get
            {
                AccessToken current_process_token = AccessTokenProcess.TryOpenToken(System.Diagnostics.Process.GetCurrentProcess().Id, TokenAccessType.TOKEN_QUERY | TokenAccessType.TOKEN_QUERY_SOURCE);
                if (current_process_token == null)
                {
                    // The fallback asks only for query rights, which are enough to read the
                    // token's user.
                    current_process_token = AccessTokenProcess.TryOpenToken(System.Diagnostics.Process.GetCurrentProcess().Id, TokenAccessType.TOKEN_QUERY);
                }
                using (current_process_token)
				{
					return current_process_token.User.CanonicalName;
				}
            }
        }

        public string thread_user_name
        {
            get
            {
                // The OS thread id, not the managed one, identifies the thread to open.
                int thread_id = System.AppDomain.GetCurrentThreadId();
                AccessToken current_thread_token = AccessTokenThread.TryOpenToken(thread_id, TokenAccessType.TOKEN_QUERY | TokenAccessType.TOKEN_QUERY_SOURCE);
                if (current_thread_token == null)
                {
                    current_thread_token = AccessTokenThread.TryOpenToken(thread_id, TokenAccessType.TOKEN_QUERY);
                }
                // When neither attempt yields a thread token, the name is an empty string.
                if (current_thread_token == null)
                {
                    return "";
                }
                // The using block releases the token handle after the name is read.
                using (current_thread_token)
				{
					return current_thread_token.User.CanonicalName;
				}
            }
        }
	}
}

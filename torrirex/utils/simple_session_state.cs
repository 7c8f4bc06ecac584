/*
 * In-memory session_state_interface backed by a Hashtable. real_session is null until create() is
 * called, and Abandon clears all values and returns to that state. The indexer returns null for a
 * missing key, while Add throws on a duplicate key.
 */
using System.Collections;

namespace torrirex.utils
{
	public class simple_session_state : session_state_interface
	{
		public simple_session_state()
		{
		}
		public object real_session
		{
			get
			{
				if (!exists())
					return null;
				return this;
			}
		}
		
		public string SessionID
		{
			get { return sessionID_; }
			set { sessionID_ = value; }
		}

		public int Timeout
		{
			get { return timeout_; }
			set { timeout_ = value; }
		}

		public object this[string key]
		{ 
			get { return inner_state_[key]; }
			set { inner_state_[key] = value; }
		}

		public void Abandon()
		{
			inner_state_.Clear();
			created_ = false;
		}

		public void Add(string key, object value)
		{
			inner_state_.Add(key, value);
		}

		public bool exists()
		{
			return created_;
		}

		public void create()
		{
			created_ = true;
		}

		int timeout_;

		string sessionID_;

		Hashtable inner_state_ = new Hashtable();
		
		bool created_;

	}
}

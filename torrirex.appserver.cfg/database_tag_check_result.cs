/*
 * Result of comparing a stored database tag with the running product line.
 */
namespace torrirex.appserver.cfg
{
	public class database_tag_check_result
	{
		public bool success;
		public string message;
		public bool tag_must_be_set;
	}
}

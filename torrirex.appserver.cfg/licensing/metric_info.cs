/*
 * Immutable pair of a metric id and its name, fixed at construction.
 */
namespace torrirex.appserver.cfg.licensing
{
	public class metric_info
	{
		public readonly string id;
		
		public readonly string name;

		public metric_info(string id, string name)
		{
			this.id = id;
			this.name = name;
		}
	}

}

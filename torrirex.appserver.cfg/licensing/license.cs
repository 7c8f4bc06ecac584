/*
 * Immutable license entry, a description plus its metrics; the internal constructor keeps creation
 * inside this assembly.
 */
namespace torrirex.appserver.cfg.licensing
{
    public class license
    {
        public readonly string description;
        public metric[] metrics { get { return _metrics; } }
        internal license(string description, metric[] metrics)
        {
            this.description = description;
            _metrics = metrics;
        }
        readonly metric[] _metrics;
    }
}

/*
 * Handler contract taking one http_request, whose response property it can write to.
 */
namespace torrirex.appserver.defs
{
    public interface http_request_handler
    {
        void process_request(http_request http_request);
    }
}

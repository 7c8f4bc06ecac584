/*
 * Registry in which a handler is registered as the root HTTP handler.
 */
namespace torrirex.appserver.defs
{
    public interface http_request_handlers_registry
    {
        void register_root_handler(http_request_handler request_handler);
    }
}

/*
 * Declares a readable and writable integer order for implementing items.
 */
namespace torrirex.utils
{
    public interface exchangeble_items
    {
        int order { get; set; }
    }
}

namespace torrirex.utils.decorators
{
    /// <summary>
    /// Named by caching_decorator_storage_interface; no member is used.
    /// </summary>
    public class object_method_cache_storage { }
}

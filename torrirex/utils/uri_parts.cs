/*
 * Names the five components of a URI in the order they appear in it.
 */
namespace torrirex.utils
{
  public enum uri_parts { scheme, authority, path, query, fragment }
}

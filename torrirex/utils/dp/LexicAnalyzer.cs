/*
 * Declares a predicate delegate that takes a name and returns a bool.
 */
namespace torrirex.utils.dp {
  public delegate bool filter_delegate(string name);

}

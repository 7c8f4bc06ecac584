/*
 * Declares reference_counted and a set of general delegate types for predicates, actions,
 * functions, mappers, iterators, accumulators and comparators, used as callback signatures.
 * Several names are overloaded by generic arity, such as action, func and mapper, so the type
 * argument count picks the signature.
 */
namespace torrirex.utils
{
  /// <summary>
  /// This interface is intended to destroy multiple inheritance. 
  /// </summary>
  public interface reference_counted
  {
    /// <summary>
    /// Increments reference counter.
    /// </summary>
    void add_ref();
    
    /// <summary>
    /// Decrements reference counter.
    /// </summary>
    void release_ref();
  }
  public delegate bool predicate();
  public delegate bool predicate<T>(T o);
  public delegate void action();
  public delegate R func<R>();
  public delegate R func<T, R>(T o);
  public delegate R func<T1, T2, R>(T1 t1, T2 t2);
  /// <summary>
  /// Gets each item's position with the item.
  /// </summary>
  public delegate void indexed_iterator<T>(int i, T o);
  public delegate object mapper(object o);
  public delegate B mapper<B>(object o);
  public delegate B mapper<A, B>(A o);
  public delegate void iterator<T>(T o);
  public delegate void action<T1, T2>(T1 t1 , T2 t2);
  public delegate void action<T1>(T1 t1);
  public delegate void action<T1, T2, T3>(T1 t1, T2 t2, T3 t3);

  /// <summary>
  /// The accumulator comes first and nothing is returned, so any result must be stored into the
  /// accumulator object.
  /// </summary>
  public delegate void accumulate<I, O>(O accumulator, I value);
  public delegate void accumulator(object accumulated, object value);
  public delegate bool comparator<T>(T a, T b);
  public delegate object mapper2(object x, object y);
}

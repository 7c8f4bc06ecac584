using System;
using System.Collections.Generic;

namespace JetBrains.Annotations
{
  /// <summary>
  /// Indicates that the marked method is assertion method, e.g. 
  /// [DebuggerHidden] void AssertNotNull([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object v) {...}
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter, Inherited = true, AllowMultiple = false)]
  public sealed class AssertionConditionAttribute : Attribute
  {
    /// <summary>
    /// Held in a readonly field and exposed through a getter only, so the condition fixed at
    /// construction cannot change afterwards.
    /// </summary>
    private readonly AssertionConditionType myConditionType;

    /// <summary>
    /// The condition type is supplied once, where the attribute is placed on a parameter.
    /// </summary>
    public AssertionConditionAttribute(AssertionConditionType conditionType)
    {
      myConditionType = conditionType;
    }

    public AssertionConditionType ConditionType
    {
      get { return myConditionType; }
    }
  }

  /// <summary>
  /// The explicit values keep each member's number fixed even if the members are reordered.
  /// </summary>
  public enum AssertionConditionType
  {
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    IS_NOT_NULL = 3
  }

  /// <summary>
  /// Indicates that the marked method unconditionally terminates control flow execution
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
  public sealed class TerminatesProgramAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the value of marked element could be null sometimes, so checking
  /// for null is required before its usage
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Delegate, Inherited = true, AllowMultiple = false)]
  public sealed class CanBeNullAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the value of marked element could never be null
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Delegate, Inherited = true, AllowMultiple = false)]
  public sealed class NotNullAttribute : Attribute
  {
  }

  /// <summary>
  /// Indicates that the marked type has custom implementation of equality operators. This
  /// supplies explicit information for value comparison inspection
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
  public sealed class CannotApplyEqualityOperatorAttribute : Attribute
  {
  }

  /// <summary>
  /// When applied to a target attribute, specifies a requirement for any type marked
  /// with the target attribute to implement or inherit specific type or types
  /// </summary>
  /// <example>
  /// [BaseTypeRequired(typeof(IComponent)] // Specify requirement
  /// public class ComponentAttribute: Attribute {}
  /// [Component]                           // ComponentAttribute requires implementing IComponent interface
  /// public class MyComponent: IComponent {}
  /// </example>
  [BaseTypeRequired(typeof(Attribute))]
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
  public sealed class BaseTypeRequiredAttribute : Attribute
  {
    /// <summary>
    /// The array is stored as passed, with no copy and no null check, so an empty attribute
    /// argument list leaves it empty.
    /// </summary>
    private readonly Type[] myBaseTypes;
    
    /// <summary>
    /// With params, the attribute can list one or several types, or none at all.
    /// </summary>
    public BaseTypeRequiredAttribute(params Type[] baseTypes)
    {
      myBaseTypes = baseTypes;
    }

    /// <summary>
    /// Exposed as an enumerable, so callers are offered reading rather than replacing entries.
    /// </summary>
    public IEnumerable<Type> BaseTypes
    {
      get { return myBaseTypes; }
    }
  }

  /// <summary>
  /// Indicates the marked symbol is used implicitly (e.g. via reflection, in external library),
  /// so this symbol will not be marked as unused (as well as by other usage inspections)
  /// </summary>
  [AttributeUsage(AttributeTargets.All, Inherited = false)]
  public class UsedImplicitlyAttribute: Attribute
  {
    /// <summary>
    /// The property itself is marked as implicitly used, so its private setter is not reported as
    /// unused.
    /// </summary>
    [UsedImplicitly]
    public ImplicitUseFlags Flags { get; private set; }

    /// <summary>
    /// Chains to the flags constructor with Default, so both constructors set Flags the same way.
    /// </summary>
    public UsedImplicitlyAttribute()
      : this(ImplicitUseFlags.Default)
    {
    }

    public UsedImplicitlyAttribute(ImplicitUseFlags flags)
    {
      Flags = flags;
    }
  }

  /// <summary>
  /// Should be used on attributes and causes ReSharper
  /// to not mark symbols marked with such attributes as unused (as well as by other usage inspections)
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class MeansImplicitUseAttribute : Attribute
  {
    /// <summary>
    /// The same marker is applied to the attribute's own members because they are reached by
    /// reflection rather than by direct calls.
    /// </summary>
    [UsedImplicitly]
    public ImplicitUseFlags Flags { get; private set; }

    [UsedImplicitly]
    public MeansImplicitUseAttribute()
      : this(ImplicitUseFlags.Default)
    {
    }

    [UsedImplicitly]
    public MeansImplicitUseAttribute(ImplicitUseFlags flags)
    {
      Flags = flags;
    }
  }

  /// <summary>
  /// Flags allows the values to be combined with bitwise or; Default is zero, so it means no extra
  /// behaviour.
  /// </summary>
  [Flags]
  public enum ImplicitUseFlags
  {
    Default = 0,
    /// <summary>
    /// Powers of two keep further flags combinable with this one.
    /// </summary>
    IncludeMembers = 1,
  }
}

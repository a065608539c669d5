using System;

namespace RenriNor.MassFrontier.CommonInfo.Properties
{
  /// <summary>
  /// Indicates the kind of implicit assignment or usage made on a type (or its element).
  /// </summary>
  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary> Assignment or usage by default. </summary>
    Default=Access|Assign|InstantiatedWithFixedConstructorSignature,

    /// <summary> Accessing (or assignment to) the item (field or property value or C# event,
    /// or VB.NET object event). </summary>
    Access=1,

    /// <summary>
    /// Assignment to the item (C# event or VB.NET object event), doesn't make sense for fields or properties.
    /// </summary>
    Assign=2,

    /// <summary>
    /// Instantiated (new Foo(args) in C#, New Foo(args) in VB.NET) with a constructor known at compile time.
    /// </summary>
    InstantiatedWithFixedConstructorSignature=4,

    /// <summary>
    /// Instantiated (new Foo(args) in C#, New Foo(args) in VB.NET) with a constructor not known at compile time.
    /// </summary>
    InstantiatedNoFixedConstructorSignature=8,
  }

  /// <summary>
  /// Specify the kind of task implicitly used on a type (or its element).
  /// </summary>
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary> Setting on type itself, or member (field, property, method, event, etc.). </summary>
    Default = Itself,

    /// <summary> Setting on Member (field, property, method, event, etc.) means it'es used by default. </summary>
    Itself = 1,

    /// <summary> Setting on Members (field, property, method, event, etc.) means all of them are used by default. </summary>
    Members = 2,

    /// <summary> Setting on Type means items of that type are used implicitly. </summary>
    WithMembers = Members|Itself
  }
}

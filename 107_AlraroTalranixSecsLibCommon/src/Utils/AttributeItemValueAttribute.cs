using System;

namespace Alraro.Talranix.SecsLib.Common.Utils
{
  /// <summary>
  /// This class is used to add custom attributes for an item term
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
  public class AttributeItemValueAttribute : Attribute
  {
    /// <summary>
    /// Attribute Item Value
    /// </summary>
    public object Value { get; private set; }

    /// <summary>
    /// Constructor of the attribute class.
    /// </summary>
    /// <param name="value">Attribute Item Value  String</param>
    public AttributeItemValueAttribute(object value)
    {
      // Value is stored with its declared type. ToAttributeItemValue returns it in place of the
      // enum's number, so callers get whatever type the declaration passed.
      Value = value;
    }
  }
}

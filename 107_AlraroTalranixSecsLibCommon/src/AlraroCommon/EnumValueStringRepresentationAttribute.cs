using System;

namespace Alraro.Common
{
  /// <summary>
  /// Gives an enum member the text that is shown to the user or sent in the protocol in place of
  /// the member name. Read by ExtensionMethods.ToEnumValueString.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
  public class EnumValueStringRepresentationAttribute : Attribute
  {
    /// <summary>
    /// String representation of the enum value
    /// </summary>
    public string Text { get; private set; }

    public EnumValueStringRepresentationAttribute(string text)
    {
      Text = text;
    }
  }
}

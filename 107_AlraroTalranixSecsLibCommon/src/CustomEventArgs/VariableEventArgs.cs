using System;

namespace Alraro.Talranix.SecsLib.Common.CustomEventArgs
{
  /// <summary>
  /// This class is used to to pass the variable information.
  /// </summary>
  public class VariableEventArgs : EventArgs
  {
    /// <summary>
    /// Variable ID
    /// </summary>
    public uint? SVId { get; set; }
    /// <summary>
    /// Variable value
    /// </summary>
    public object Value { get; set; }

    /// <summary>
    /// Constructor for the class
    /// </summary>
    /// <param name="value">Variable value</param>
    /// <param name="svId">Variable Id</param>
    public VariableEventArgs(uint? svId, object value)
    {
      // A null SVId is stored as given. Value is untyped, so handlers cast it themselves.
      SVId = svId;
      Value = value;
    }
  }
}

using System;

namespace Alraro.Talranix.SecsLib.Common.CustomEventArgs
{
  /// <summary>
  /// This class is used to to pass the Equipment constant information.
  /// </summary>
  public class EquipmentConstantEventArgs : EventArgs
  {
    /// <summary>
    /// Equipment Constant ID
    /// </summary>
    public uint? ECId { get; set; }
    /// <summary>
    /// Equipment Constant value
    /// </summary>
    public object Value { get; set; }

    /// <summary>
    /// Constructor for the class
    /// </summary>
    /// <param name="value">Equipment Constant</param>
    /// <param name="ecId">Equipment Constant Id</param>
    public EquipmentConstantEventArgs(uint? ecId, object value)
    {
      // A null ECId is stored as given. Value is an untyped object, so handlers must cast it to
      // the type they expect.
      ECId = ecId;
      Value = value;
    }
  }
}

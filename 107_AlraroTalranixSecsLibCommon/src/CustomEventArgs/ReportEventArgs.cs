using System;

namespace Alraro.Talranix.SecsLib.Common.CustomEventArgs
{
  /// <summary>
  /// Event to transfer report and collection event information
  /// </summary>
  public class ReportEventArgs : EventArgs
  {
    /// <summary>
    /// Report Id
    /// </summary>
    public uint RptId;
    /// <summary>
    /// Variable Id's
    /// </summary>
    public uint[] VId;

    /// <summary>
    /// Constructor of the class
    /// </summary>
    /// <param name="rptId"></param>
    /// <param name="vId"></param>
    public ReportEventArgs(uint rptId, uint[] vId)
    {
      // These are public fields. The VId array is shared with the caller by reference, and null is
      // accepted.
      RptId = rptId;
      VId = vId;
    }
  }
}

using System;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.Common.CustomEventArgs
{
  /// <summary>
  /// Event to transfer report and collection event information
  /// </summary>
  public class CollectionEventEventArgs : EventArgs
  {
    /// <summary>
    /// Collection event id
    /// </summary>
    public uint EventId { get; set; }

    /// <summary>
    /// Dictionary of reports and variables. The key is the report id, the value
    /// is the array of value contained in the report.
    /// </summary>
    public Dictionary<uint, object[]> Reports { get; set; }

    /// <summary>
    /// Constructor of the class
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="reports"></param>
    public CollectionEventEventArgs(uint eventId, Dictionary<uint, object[]> reports)
    {
      // The dictionary is kept by reference, not copied, so changes made by the raiser or by any
      // handler are seen by every other handler.
      EventId = eventId;
      Reports = reports;
    }
  }
}

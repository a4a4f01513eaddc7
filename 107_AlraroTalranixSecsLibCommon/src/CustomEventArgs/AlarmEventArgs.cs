using System;

namespace Alraro.Talranix.SecsLib.Common.CustomEventArgs
{
  /// <summary>
  /// This class is used to to pass the alarm information to handlers.
  /// </summary>
  public class AlarmEventArgs : EventArgs
  {
    /// <summary>
    /// Alarm Status
    /// </summary>
    public bool AlarmSet { get; set; }
    /// <summary>
    /// Alarm ID
    /// </summary>
    public uint AlarmId { get; set; }

    /// <summary>
    /// Alarm Text
    /// </summary>
    public string AlarmTx { get; set; }

    /// <summary>
    /// Constructor for the class
    /// </summary>
    /// <param name="alarmSet">Alarm status</param>
    /// <param name="alarmId">Alarm Id</param>
    /// <param name="alarmTx">Alarm text</param>
    public AlarmEventArgs(bool alarmSet, uint alarmId, string alarmTx)
    {
      // Values are stored as given, with no checks. AlarmTx may be null and AlarmId may be zero.
      AlarmSet = alarmSet;
      AlarmId = alarmId;
      AlarmTx = alarmTx;
    }
  }
}

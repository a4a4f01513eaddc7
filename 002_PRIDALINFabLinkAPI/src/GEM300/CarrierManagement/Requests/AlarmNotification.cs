using System;
using System.Collections.Generic;

namespace PRIDALIN.FabLink.API.GEM300.CarrierManagement.Requests
{
    /// <summary>
    /// An alarm set or clear to report, together with the variables that go with it.
    /// </summary>
    public sealed class AlarmNotification
    {
        public AlarmNotification(string alarmName, bool isActive)
        {
            // The name is expected to match one of the Alarms names or one agreed with the host.
            if (string.IsNullOrWhiteSpace(alarmName))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(alarmName));
            }

            AlarmName = alarmName;
            IsActive = isActive;
        }

        /// <summary>
        /// Name of the alarm.
        /// </summary>
        public string AlarmName { get; }
        
        /// <summary>
        /// Denotes activity of the alarm.
        /// </summary>
        public bool IsActive { get; }
        
        /// <summary>
        ///  A list of variables to be reported along with alarm.
        /// </summary>
        public IList<Variable> VariableList { get; } = new List<Variable>();
    }
}

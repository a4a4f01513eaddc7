/*
 * Chooses what happens when a wire is not found: skip the measurement (implicit value 0) or stop
 * the automation (value 1).
 */
using System.ComponentModel;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    [TypeConverter(typeof(CustomEnumTypeConverter<ENWireRecognitionResult>))]
    public enum ENWireRecognitionResult
    {
        [Description("Skip measurement")]
        SkipMeasurementIfWireNotFound,

        [Description("Stop automation")]
        StopAutomationIfWireNotFound
    }
}

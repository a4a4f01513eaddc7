using System.Collections.Generic;

namespace WELRORA.HalconScriptRunner.Models
{
    /// <summary>
    /// What a run of a Halcon (HDevelop) script needs: the .hdev file, the procedure to call, the
    /// cameras the script opens itself (the program closes them for the automation run), the input
    /// control parameters and the names of the output control parameters written to the result
    /// file. Stored with the automation (XML).
    /// </summary>
    public class HalconScriptSettings
    {
        public string ScriptFilePath { get; set; }

        public string ProcedureName { get; set; } = "main";

        /// <summary>Handle ids of the cameras the script opens itself; the program must not hold them.</summary>
        public List<string> ClosedCameraIds { get; set; } = new List<string>();

        public List<HalconScriptParameter> InputParameters { get; set; } = new List<HalconScriptParameter>();

        public List<string> OutputParameters { get; set; } = new List<string>();
    }

    /// <summary>An input control parameter of the procedure and its value as text.</summary>
    public class HalconScriptParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

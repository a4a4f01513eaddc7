namespace WELRORA.SharedClasses
{
    using System.Collections.Generic;

    /// <summary>
    /// The stored columns of a measurement. SampleNr plus MeasurementNr is the key, and Index is a
    /// separate long identifier.
    /// </summary>
    public interface ISPCMeasurementData
    {
        int SampleNr { get; set; }

        int MeasurementNr { get; set; }

        long Index { get; set; }

        long? ResultcodeIndex { get; set; }

        /// <summary>
        /// The grading percentage, used when the result code has UsePercentage on.
        /// </summary>
        byte? ResultcodePercentage { get; set; }

        string Remark { get; set; }

        string Designation { get; set; }

        /// <summary>
        /// Gets the designation from the database designation field. This may be the designation or parts of it
        /// </summary>
        string DesignationFromDesignation { get; }

        /// <summary>
        /// Gets the module from the database designation field. This may be the module (or parts of it) or null.
        /// </summary>
        string ModuleFromDesignation { get; }

        /// <summary>
        /// True if the state is disabled, false if the state is enabled
        /// </summary>
        bool Disabled { get; set; }

        /// <summary>
        /// Set only for measurements from automation runs. They are null for manual tests.
        /// </summary>
        int? AutomationNr { get; set; }

        int? MethodNr { get; set; }

        int? AutomationRunNr { get; set; }

        int? ToolCounter { get; set; }

        string MatrixLocation { get; set; }

        double? TestTime { get; set; }

        /// <summary>
        /// Returns multiple records for a single parameter.
        /// </summary>
        IList<ISPCMeasurementResult> SPCMeasurementResults { get; }

        /// <summary>
        /// Returns the search pattern based on this measurements details.
        /// </summary>
        string MeasurementPicturePattern { get; }

        /// <summary>
        /// Returns the measurement file name based on its sample and measurement number
        /// </summary>
        string MeasurementFileName { get; }

        /// <summary>
        /// When true, the result code is graded automatically by the result code's autograde
        /// script.
        /// </summary>
        bool PerformAutograding { get; set; }
    }
}

using System.Collections.Generic;
using WELRORA.SharedClasses.AutogradingSettings;

namespace WELRORA.Autograding.Models
{
    /// <summary>
    /// What a classification script run is given: the script(s) and procedure(s), their file and
    /// folder parameters, the measurement pictures and where the graded pictures go.
    /// </summary>
    public class ClassificationScriptInputModel
    {
        public string ScriptLocationPath { get; set; }
        public string ProcedureName { get; set; }
        public List<FileParameter> FileParameters { get; set; }
        public List<FolderParameter> FolderParameters { get; set; }

        public string ScriptLocationPathTwo { get; set; }
        public string ProcedureNameTwo { get; set; }
        public List<FileParameter> FileParametersTwo { get; set; }

        public bool IsPullMethod { get; set; }
        public List<AutogradingResult> AutogradingResults { get; set; }

        /// <summary>The measurement picture (all methods but pull).</summary>
        public string ImageLocationPath { get; set; }

        /// <summary>The five pictures of a pull measurement.</summary>
        public string SubstrateImageLocationPath { get; set; }
        public string BondImageLocationPath { get; set; }
        public string WireImageLocationPath { get; set; }
        public string WedgeSubstrateImageLocationPath { get; set; }
        public string WedgeBondImageLocationPath { get; set; }

        /// <summary>Where the script(s) write the graded pictures.</summary>
        public string PicOnePath { get; set; }
        public string PicTwoPath { get; set; }
    }

    /// <summary>
    /// What a classification script run gives: the named results, for pull the presence of bond
    /// and wire at both ends, and whether (and why) an operator must check the measurement.
    /// </summary>
    public class ClassificationScriptOutputModel
    {
        public List<AutogradingResult> AutogradingResults { get; set; } = new List<AutogradingResult>();

        public bool BallBondPreset { get; set; }
        public bool BallWirePreset { get; set; }
        public bool WedgeBondPresent { get; set; }
        public bool WedgeWirePresent { get; set; }

        public bool OperatorBool { get; set; }
        public string OperatorMessage { get; set; }
    }

    /// <summary>
    /// One grading rule line, parsed: [And|Or] ResultType OperatorOne ValueOne [OperatorTwo ValueTwo],
    /// or for a pull presence rule ResultType = BoolOne.
    /// </summary>
    public class LinqQuery
    {
        public string AndOr { get; set; }
        public string ResultType { get; set; }
        public string OperatorOne { get; set; }
        public int ValueOne { get; set; }
        public string OperatorTwo { get; set; }
        public int ValueTwo { get; set; }
        public bool BoolOne { get; set; }
    }

    /// <summary>The measurement as the grading rules look at it.</summary>
    public class MeasurementModel
    {
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Media;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// A test method as stored in the database and run by the tester: its identity, results and
    /// SPC limits, the sample and result-code settings and what kind of sensor it needs. Forces
    /// are in newton.
    /// </summary>
    public partial interface IMethod : IBasicMethod
    {
        /// <summary>
        /// The method interface type (for example IMethodPull), used to group methods.
        /// </summary>
        Type MethodType { get; }
        bool Destructive { get; set; }
        double LimitForce { get; set; }
        double ForceCorrelation { get; set; }
        double? NullValue { get; set; }
        bool PerformNullingBeforeTest { get; set; }
        bool CreateForceGraph { get; set; }
        bool MovesDuringExecution { get; }
        bool? ComparisonInputIsForce { get; }
        MeasurementGraphSettings MeasurementGraphSettings { get; set; }

        bool AutoResultcode { get; set; }
        int? ResultcodeGroupNr { get; set; }
        long? ResultcodeIndex { get; set; }
        bool FixedSampleSize { get; set; }
        int SampleSize { get; set; }

        /// <summary>
        /// Message of the last execution (for example why a measurement was not stored).
        /// </summary>
        string TestMessage { get; }
        string HelpText { get; }
        ImageSource Pictogram { get; }
        ImageSource PictogramForLightBackground { get; }

        Position GetPositionForMakingPicture(IMeasurement measurement, bool headMovesWithXAxis);
        void SetLogTimingStopWatch(Stopwatch stopwatch);
        void ResetParameters();
        IMethod GetSampleMethod();
        List<IMethod> GetSampleMethods();
        bool OCAPConditionOkay();
        void InitializeForceRangeDependenciesToDefault(double forceRange);
        bool HasPositiveTestDirection();
        bool IsSensorSuitable(ISensor sensor);
        bool IsSensorAssemblySuitable(ISensorAssembly sensorAssembly);
        void VerifyTestResultDefinitions();
    }
}

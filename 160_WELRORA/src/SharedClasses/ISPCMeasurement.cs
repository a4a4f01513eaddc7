namespace WELRORA.SharedClasses
{
    using ViewModels;
    using CondorSigma;
    using WELRORA.SigmaInterfaces;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;

    /// <summary>
    /// A stored measurement with its linked sample and histories. The histories record the method,
    /// sensor, tester and user as they were when the measurement was taken.
    /// </summary>
    public interface ISPCMeasurement : ISPCMeasurementData, IEnvironmentForExpressionEvaluators
    {
        /// <summary>
        /// Returns the number of this SampleNr / MeasurementNr
        /// pair. Gets formatted as SampleNr - MeasurementNr.
        /// <para>
        /// Must be the first returned column of each view.
        /// </para>
        /// </summary>
        ViewModelSortableSampleCell SampleAndMeasurementNumber { get; }

        /// <summary>
        /// Returns a dynamic object that represents all Measurement Result Names as declared in the spc_resultnames
        /// table.
        /// </summary>
        ExpandoObject SPCResults { get; }

        // This class extends the base SPC_MEASUREMENT class with additional poperties and methods
        // This class will represent a database sample with a method/sample/query chain in mind

        ISPCSample Sample { get; }

        ISPCMethodHistory MethodHistory { get; }

        ISPCSensorHistory SensorHistory { get; }

        ISPCTesterHistory TesterHistory { get; }

        ISPCUserHistory UserHistory { get; }

        /// <summary>
        /// Setting the result code grades the measurement. ResultcodeIndex on the data interface
        /// holds the same link as a key.
        /// </summary>
        ISPCResultcode SPCResultcode { get; set; }

        /// <summary>
        /// StartDate/StartTime and EndDate/EndTime give the same instants split into a date part
        /// and a time part.
        /// </summary>
        DateTimeOffset StartDateTime { get; }

        DateTimeOffset EndDateTime { get; set; }

        DateTime StartDate { get; }

        TimeSpan StartTime { get; }

        DateTime EndDate { get; }

        TimeSpan EndTime { get; }

        /// <summary>
        /// Can be null. It holds a value that can be compared, such as for sorting or grouping.
        /// </summary>
        double? Comparer { get; set; }

        double CorrelationFactor { get; }

        string GroupValueAsString { get; set; }

        /// <summary>
        /// Rebuilds SPCResults from the stored results. Pass true to also raise change
        /// notifications for bound views.
        /// </summary>
        void SetSPCResults(bool updatePropertyChanged = false);

        void SetSPCResults(IList<ISPCMeasurementResult> results);

        /// <summary>
        /// Call this after a measurement picture is added or removed so the derived state is
        /// refreshed.
        /// </summary>
        void UpdateAfterPictureChanged();
    }
}

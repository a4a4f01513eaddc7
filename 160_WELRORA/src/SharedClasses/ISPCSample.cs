namespace WELRORA.SharedClasses
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;

    /// <summary>
    /// A sample groups measurements under one method history and form. EndDateTime is null while
    /// the sample is still open.
    /// </summary>
    public interface ISPCSample : ISPCSampleData
    {
        DateTimeOffset StartDateTime { get; }

        DateTime StartDate { get; }

        TimeSpan StartTime { get; }

        /// <summary>
        /// Null marks an open sample. CloseSPCSample sets the end, and OpenSPCSample reopens the
        /// sample.
        /// </summary>
        DateTimeOffset? EndDateTime { get; }

        DateTime? EndDate { get; }

        TimeSpan? EndTime { get; }

        IList<ISPCSampleFields> SPCSampleFormFields { get; }

        ExpandoObject SampleFormFields { get; }

        ISPCMethodHistory MethodHistory { get; } // this always has a history...

        ISPCTesterSettings TesterSettings { get; } // the tester settings may be null.

        ISPCUserHistory UserHistory { get; }

        /// <summary>
        /// Rebuilds SampleFormFields from SPCSampleFormFields.
        /// </summary>
        void SetSampleFormFields();

        /// <summary>
        /// Call after OpenSPCSample or CloseSPCSample so the end date properties match again.
        /// </summary>
        void UpdateAfterOpenOrCloseSample();
    }

    public interface ISPCSampleData
    {
        int SampleNr { get; set; }

        string Remark { get; set; }

        int? FormNr { get; set; }

        /// <summary>
        /// A value for a GRR sample, which can be used to select samples for a GRR analysis per some (sampling?) weight.
        /// The application needs to define what <see cref="double.NaN"/> is, if it will be used at all. Or we may
        /// define some numbers in the base library for samples that were not gets stored.
        /// </summary>
        double GRRWeight { get; set; }

        /// <summary>
        /// Confirmation, Export and AutoPrint are flags stored per sample.
        /// </summary>
        bool Confirmation { get; set; }

        bool Export { get; set; }

        bool AutoPrint { get; set; }

        /// <summary>
        /// In YYYYMMDD format
        /// </summary>
        int? SampleEndDateInt { get; set; }
    }
}

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A result code is unique by GroupNr plus CodeNr. Index is its global key, used by
    /// ResultcodeIndex elsewhere.
    /// </summary>
    public interface ISPCResultcode
    {
        // members
        int GroupNr { get; set; }

        byte CodeNr { get; set; }

        /// <summary>
        /// Key 0 is the case in which StagePosition is used.
        /// </summary>
        int Key { get; set; }

        string CodeName { get; set; }

        /// <summary>
        /// A long key, matching ResultcodeIndex on measurements and methods.
        /// </summary>
        long Index { get; set; }

        /// <summary>
        /// True if this percentage grading is turned on.
        /// </summary>
        bool UsePercentage { get; set; }

        /// <summary>
        /// Gets or sets the action performed when this is the result code.
        /// <para>0->no action 1-> change lower stroke length 2-> change upper stroke length</para>
        /// </summary>
        byte Action { get; set; }

        /// <summary>
        /// True if this auto grading is enabled.
        /// </summary>
        bool UseAutoGrade { get; set; }

        /// <summary>
        /// The autograde script of this result code.
        /// </summary>
        byte[] AutoGradeScript { get; set; }

        /// <summary>
        /// The position the stage should move to (if ResultCode <c>Key</c> equals <c>0</c>).
        /// </summary>
        int? StagePosition { get; set; }

        /// <summary>
        /// Exposure parameters for a UV exposure test.
        /// </summary>
        byte[] ExposureParameters { get; set; }

        /// <summary>
        /// Gets or sets the destructive compensated force deviation threshold from force percentage limits
        /// in percentage points.
        /// </summary>
        double Threshold { get; set; }
    }
}

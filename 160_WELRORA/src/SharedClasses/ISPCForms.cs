namespace WELRORA.SharedClasses
{
    using System.ComponentModel;

    /// <summary>
    /// A data entry form. NrSamples only applies while LimitSamples is true.
    /// </summary>
    public interface ISPCForms : ISPCContainsFilteredForTester, IContainsParseString, INotifyPropertyChanged
    {
        int FormNr { get; set; }

        string Name { get; set; }

        string Description { get; set; }

        bool LimitSamples { get; set; }

        int? NrSamples { get; set; }

        bool AutoPrint { get; set; }

        /// <summary>
        /// The method Number for this form. If no method was selected, this will be <see langword="null"/>.
        /// </summary>
        int? MethodNr { get; set; }
    }
}

namespace WELRORA.CondorSigma.Database
{
    using System.Collections.Generic;
    using WELRORA.DatabaseFunctionality;
    using WELRORA.DatabaseFunctionality.TesterRepository;
    using WELRORA.SharedClasses;
    using WELRORA.SPCDatabase;

    /// <summary>
    /// Builds the stored automation (MACR_Automation) of an automation that is still kept in the
    /// old form, as rows of MACR_AutomationEntries, MACR_PatternEntries and MACR_FiducialEntries.
    /// The entries of the new form are types of the automation model (AutomationModel.dll), which
    /// reaches this assembly through the automation data service; the model therefore hands its
    /// converter in here, and the repository and the program call it through this class.
    /// </summary>
    public interface ILegacyAutomationConverter
    {
        /// <summary>
        /// Returns the serialised automation made of the old rows; every row that can't be
        /// converted adds a line to errors.
        /// </summary>
        byte[] Convert(MACR_Automations automation, ITesterRepository repository, IAutomationModelServices automationModelServices, IList<string> errors);
    }

    public static class ConvertAutomationFromDatabase
    {
        /// <summary>
        /// Set by the automation model when it is loaded.
        /// </summary>
        public static ILegacyAutomationConverter Converter { get; set; }

        /// <summary>
        /// Converts the old rows of the automation and stores the result in MACR_Automation. Throws
        /// AutomationConversionException with the rows' errors when it can't, and then leaves the
        /// automation as it was.
        /// </summary>
        public static void ConvertAutomation(MACR_Automations automation, ITesterRepository repository, IAutomationModelServices automationModelServices)
        {
            var errors = new List<string>();
            byte[] converted = null;
            if (Converter == null)
                errors.Add("The automation model that converts old automations is not loaded.");
            else
                converted = Converter.Convert(automation, repository, automationModelServices, errors);

            if (errors.Count > 0 || converted == null || converted.Length == 0)
                throw new AutomationConversionException(string.Format("Automation '{0}' could not be converted.", automation.MACR_AutomationName), errors);

            automation.MACR_Automation = converted;
            repository.SavePendingChanges();
        }
    }
}

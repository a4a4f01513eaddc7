using System.Windows;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// Static windows used as owners, one for each way automation is started. Both are shared
    /// process-wide and stay null until assigned.
    /// </summary>
    public static class GenericRunSettings
    {
        /// <summary>
        /// Running AutomationModel from main automatic mode via <see cref="WELRORA.SharedClasses.Automation.AutomationService"/>  
        /// </summary>
        /// <remarks>
        /// Via <see cref="WELRORA.SharedClasses.Automation.AutomationService.RunFromAutomaticMode"/>  
        /// </remarks>
        public static Window ParentWindow { get; set; }

        /// <summary>
        /// Running AutomationModel directly from application system 6 
        /// </summary>
        /// <remarks>
        /// Via <see cref="WELRORA.SharedClasses.Automation.AutomationService.Run"/>  
        /// </remarks>
        public static Window MainWindow { get; set; }
    }
}

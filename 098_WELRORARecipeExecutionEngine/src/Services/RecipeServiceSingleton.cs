/*
 * Holds one process-wide instance of the remote-control state shared between recipe selection and
 * execution: the recipe picked for the remote host, a flag telling whether the last selection call
 * reselected, and the lock object both services take.
 */
using AutomationModel.Entries;
using WELRORA.AutomationDataService.ServiceUI;
using WELRORA.AutomationRunOrEditService.ServiceUI;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;


namespace WELRORA.RecipeExecutionEngine.Services
{
    /// <summary>
    /// Singleton class RecipeServiceSingleton 
    /// </summary>
    internal sealed class RecipeServiceSingleton
    {
        #region Instance

        internal static RecipeServiceSingleton Instance { get; } = new RecipeServiceSingleton();
        #endregion

        #region Internal Fields
		#region Storage for remote control

		internal MACR_Automations AutomationRecipeToBeStartedByRemoteHost { get; set; }

        #endregion
		#region Storage for selection exchange

		internal int? PreviousAutomationNr { get; set; }
        #endregion

        #region General

        internal bool SelectedRecipeChanged { get; set; }

		#endregion
		#endregion
		#region Private classes

		internal class LockClass { }

		#endregion
		#region Lock object

		/// <summary>
		/// The selection and execution services hold this lock while assigning the selected recipe
		/// and while running remote operations that read it.
		/// </summary>
		internal readonly object SyncObjectRemoteControl = new LockClass();

		#endregion
    }
}

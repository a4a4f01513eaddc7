using System.Threading.Tasks;
using System.Windows;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.TableMapSetupWizard.Models;
using WELRORA.TableMapSetupWizard.ViewModels;

namespace WELRORA.TableMapSetupWizard.Services
{
    /// <summary>
    /// Internal, so only code in this assembly can call it.
    /// </summary>
    internal interface ITableMapWizardService
    {
        /// <summary>
        /// Asynchronously move to position.
        /// </summary>
        /// <param name="position">position.</param>
        /// <param name="vm">ViewModelTableMapWizard.</param>
		/// <returns>True if position is safely reached.</returns>
        Task<bool> AsyncGoToPosition(Position position, ViewModelTableMapWizard vm);

        /// <summary>
        /// Only the path, file name and extension are passed; the loaded map is not returned.
        /// </summary>
        Task AsyncLoadXYTableMap(ITester tester, string tableMapPath, string tableMapFileName, string extensionForMultipleMaps);

        /// <summary>
        /// Like the position move, reports success as a bool instead of throwing.
        /// </summary>
        Task<bool> AsyncRunTableMap(ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun, Window owner);

        Task AsyncUpdateSelectedPosition(Window owner, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun);

        void EnableXYTableMap(bool enable, ITester tester);

        /// <summary>
        /// Synchronous, unlike the move and run calls; it blocks the calling thread until it
        /// returns.
        /// </summary>
        void WriteMapFile(Window owner, ITester tester, string pelviliaTableMapsPath, ViewModelTableMapWizard vm, ViewModelTableMapRun vmRun);

        /// <summary>
        /// Write all data from the TableMapWizardModel into a file.
        /// </summary>
        /// <param name="pelviliaTableMapsDir">Directory where all pelvilia maps are saved</param>
        /// <param name="tableMapWizardModel">Info for the table map</param>
        void WriteSettingsToFile(string pelviliaTableMapsDir, TableMapModel tableMapWizardModel);

        /// <summary>
        /// Returns nothing, so loaded settings can reach the caller only through the given model.
        /// </summary>
        void LoadSettingsFromFile(string pelviliaTableMapsDir, TableMapModel tableMapWizardModel);
    }
}

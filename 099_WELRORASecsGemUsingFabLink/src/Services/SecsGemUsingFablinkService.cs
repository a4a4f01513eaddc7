/*
 * Keeps one shared SecsGemImplUsingFabLink state object, fills it from the service settings, and
 * then connects each SECS/GEM sub-service to that object and to the communication client's
 * HostInterfaceCommunication. Call InitializeSecsGemImplUsingFabLink first and
 * InitializeCommunicationClientService second, because most other Initialize methods skip their
 * work or read the client when it is missing. Carrier management must be set up before the process
 * job service, and both before the control job service, since those read the stored fields. The
 * remaining methods pass recipe and wafer-handling requests to the bond tester held in the shared
 * object, and use WinForms dialogs to import and export recipe files.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using WELRORA.SigmaInterfaces;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.Helper;
using System.Windows.Data;
using System.IO;
using WELRORA.UtilsManaged;
using System.Windows.Forms;
using System.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using WELRORA.SubstrateMapService.ServiceUI;

namespace WELRORA.SecsGemUsingFabLink.Services
{
    public class SecsGemUsingFablinkService : ISecsGemUsingFablinkService
    {
        private ISecsGemUsingFablinkCarrierManagementService _secsGemUsingFablinkCarrierManagementService;
        private ISecsGemUsingFablinkCommunicationClientService _secsGemUsingFablinkCommunicationClientService;
        private ISecsGemUsingFablinkControlJobService _secsGemUsingFablinkControlJobService;
        private ISecsGemUsingFablinkEquipmentPerformanceTrackingService _secsGemUsingFablinkEquipmentPerformanceTrackingService;
        private ISecsGemUsingFablinkObjectService _secsGemUsingFablinkObjectService;
        private ISecsGemUsingFablinkProcessJobService _secsGemUsingFablinkProcessJobService;
        private ISecsGemUsingFablinkProcessProgramManagementService _secsGemUsingFablinkProcessProgramManagementService;
        private ISecsGemUsingFablinkSubstrateTrackingService _secsGemUsingFablinkSubstrateTrackingService;
        private ISecsGemUsingFablinkTerminalService _secsGemUsingFablinkTerminalService;
        private ISecsGemUsingFablinkWaferLoaderRemoteHostService _secsGemUsingFablinkWaferLoaderRemoteHostService;
        /// <summary>
        /// Shared state that every Initialize method hands to its sub-service; it stays null until
        /// InitializeSecsGemImplUsingFabLink runs, so every other member depends on that call.
        /// </summary>
        private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;

        public void InitializeSecsGemImplUsingFabLink(IRemotelyControllableBondTester bondTester, SecsGemImplUsingFabLink secsGemImplUsingFabLink, SecsGemServiceSettings secsGemConfigModel)
        {
            _secsGemImplUsingFabLink = secsGemImplUsingFabLink;

            // The Errors collection is replaced while holding _syncObjectErrors, and WPF is told
            // to use the same lock, so bindings can read Errors while other threads that take this
            // lock add entries.
            lock (_secsGemImplUsingFabLink._syncObjectErrors)
            {
                _secsGemImplUsingFabLink.Errors = new ObservableCollection<SecsGemReportableError>();
                BindingOperations.EnableCollectionSynchronization(_secsGemImplUsingFabLink.Errors, _secsGemImplUsingFabLink._syncObjectErrors);
            }

            // The settings are copied into the shared object once; later changes to
            // secsGemConfigModel are not seen unless this method is called again.
            _secsGemImplUsingFabLink._bondTester = bondTester;
            _secsGemImplUsingFabLink._dropPersistence = secsGemConfigModel.DropPersistence;
            _secsGemImplUsingFabLink._exportImagePath = secsGemConfigModel.ExportImagePath;
            _secsGemImplUsingFabLink._hostName = secsGemConfigModel.HostName;
            _secsGemImplUsingFabLink._hostPortNumber = secsGemConfigModel.HostPortNumber;
            _secsGemImplUsingFabLink._ipAddress = secsGemConfigModel.IpAddress;
            _secsGemImplUsingFabLink._persistentStorageFolderPath = secsGemConfigModel.PersistentStorageFolderPath;
            _secsGemImplUsingFabLink._portNumber = secsGemConfigModel.PortNumber;
        }

        public void InitializeCommunicationClientService(ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService)
        {
            // A null client is ignored and the field keeps its earlier value; if it was never set,
            // every later Initialize that checks the field leaves its sub-service uninitialized.
            if (secsGemUsingFablinkCommunicationClientService != null)
            {
                _secsGemUsingFablinkCommunicationClientService = secsGemUsingFablinkCommunicationClientService;
                _secsGemUsingFablinkCommunicationClientService.InitializeSecsGemUsingFablinkCommunicationClientService(_secsGemImplUsingFabLink);
            }
        }

        public void InitializeProcessProgramManagementService(ISecsGemUsingFablinkProcessProgramManagementService secsGemUsingFablinkProcessProgramManagementService)
        {
            // The service is stored even without a client, but it only receives the host
            // communication and shared state once a client exists.
            _secsGemUsingFablinkProcessProgramManagementService = secsGemUsingFablinkProcessProgramManagementService;
            if (_secsGemUsingFablinkCommunicationClientService != null)
            {
                _secsGemUsingFablinkProcessProgramManagementService.InitializeSecsGemUsingFablinkProcessProgramManagementService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeTerminalService(ISecsGemUsingFablinkTerminalService secsGemUsingFablinkTerminalService)
        {
            // Stored regardless of the client; initialized through the method the terminal service
            // interface exposes, with the same host communication and shared state as the other
            // services.
            _secsGemUsingFablinkTerminalService = secsGemUsingFablinkTerminalService;
            if (_secsGemUsingFablinkCommunicationClientService != null)
            {
                _secsGemUsingFablinkTerminalService.InitializeSecsGemUsingFablinkProcessProgramManagementService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeObjectService(ISecsGemUsingFablinkObjectService secsGemUsingFablinkObjectService)
        {
            _secsGemUsingFablinkObjectService = secsGemUsingFablinkObjectService;
            if (_secsGemUsingFablinkCommunicationClientService != null)
            {
                _secsGemUsingFablinkObjectService.InitializeSecsGemUsingFablinkObjectService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService(ISecsGemUsingFablinkWaferLoaderRemoteHostService secsGemUsingFablinkWaferLoaderRemoteHostService, ISecsGemUsingFablinkObjectService secsGemUsingFablinkObjectService, ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, ISubstrateMapServiceUI substrateMapServiceUI)
        {
            // The object and carrier services come from the arguments here, not from this class's
            // fields, so they can differ from the instances stored by the other Initialize
            // methods.
            _secsGemUsingFablinkWaferLoaderRemoteHostService = secsGemUsingFablinkWaferLoaderRemoteHostService;
            if (_secsGemUsingFablinkCommunicationClientService != null)
            {
                // This service receives the whole client service rather than only its
                // HostInterfaceCommunication.
                _secsGemUsingFablinkWaferLoaderRemoteHostService.InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService(_secsGemUsingFablinkCommunicationClientService, secsGemUsingFablinkObjectService, secsGemUsingFablinkCarrierManagementService, substrateMapServiceUI, _secsGemImplUsingFabLink);
                // _remoteOnline is what SendCommandProcessWafer hands to the bond tester, so this
                // method must have run with a client before a wafer is processed.
                _secsGemImplUsingFabLink._remoteOnline = _secsGemUsingFablinkWaferLoaderRemoteHostService;
            }
        }

        public void InitializeSecsGemUsingFablinkEquipmentPerformanceTrackingService(ISecsGemUsingFablinkEquipmentPerformanceTrackingService secsGemUsingFablinkEquipmentPerformanceTrackingService)
        {
            _secsGemUsingFablinkEquipmentPerformanceTrackingService = secsGemUsingFablinkEquipmentPerformanceTrackingService;
            // Unlike most methods, this checks the passed service rather than the client, and then
            // reads the client's HostInterfaceCommunication directly, so
            // InitializeCommunicationClientService must already have stored a non-null client.
            if (_secsGemUsingFablinkEquipmentPerformanceTrackingService != null)
            {
                _secsGemUsingFablinkEquipmentPerformanceTrackingService.InitializeSecsGemUsingFablinkEquipmentPerformanceTrackingService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeCarrierManagementService(ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService, IBarcodeScannerServiceUI barcodeScannerServiceUI)
        {
            _secsGemUsingFablinkCarrierManagementService = secsGemUsingFablinkCarrierManagementService;
            if (_secsGemUsingFablinkCommunicationClientService != null)
            {
                // The barcode scanner UI is passed straight through to the carrier service.
                _secsGemUsingFablinkCarrierManagementService.InitializeSecsGemUsingFablinkCarrierManagementService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, barcodeScannerServiceUI, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeSecsGemUsingFablinkProcessJobService(ISecsGemUsingFablinkProcessJobService secsGemUsingFablinkProcessJobService, ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService)
        {
            _secsGemUsingFablinkProcessJobService = secsGemUsingFablinkProcessJobService;
            // The stored carrier service is passed on, so InitializeCarrierManagementService must
            // run first or null is handed over; both the stored client's communication and the
            // client argument are passed.
            if (_secsGemUsingFablinkCommunicationClientService != null)
            {
                _secsGemUsingFablinkProcessJobService.InitializeSecsGemUsingFablinkProcessJobService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemUsingFablinkCarrierManagementService, secsGemUsingFablinkCommunicationClientService, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeControlJobService(ISecsGemUsingFablinkControlJobService secsGemUsingFablinkControlJobService)
        {
            // Only the argument is null-checked; the stored client, carrier and process job fields
            // are used as they are, so those Initialize calls must come first.
            if (secsGemUsingFablinkControlJobService != null)
            {
                _secsGemUsingFablinkControlJobService = secsGemUsingFablinkControlJobService;
                _secsGemUsingFablinkControlJobService.InitializeSecsGemUsingFablinkProcessJobService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemUsingFablinkCarrierManagementService, _secsGemUsingFablinkProcessJobService, _secsGemImplUsingFabLink);
            }
        }

        public void InitializeSecsGemUsingFablinkSubstrateTrackingService(ISecsGemUsingFablinkSubstrateTrackingService secsGemUsingFablinkSubstrateTrackingService)
        {
            // Same precondition as equipment performance tracking: the communication client must
            // already be stored.
            _secsGemUsingFablinkSubstrateTrackingService = secsGemUsingFablinkSubstrateTrackingService;
            if (_secsGemUsingFablinkSubstrateTrackingService != null)
            {
                _secsGemUsingFablinkSubstrateTrackingService.InitializeSecsGemUsingFablinkSubstrateTrackingService(_secsGemUsingFablinkCommunicationClientService.HostInterfaceCommunication, _secsGemImplUsingFabLink);
            }
        }

        public void Abort()
        {
            ((IAbortable)_secsGemImplUsingFabLink._bondTester).Abort(false);
        }

        public void ClearAllRecipes()
        {
            _secsGemImplUsingFabLink._bondTester.ClearAllRecipes();
            // Refreshes Recipes right after clearing, so the list reflects what the tester now
            // reports.
            this.UpdateRecipes();
        }

        public void DeleteGetRecipeByName(string recipeName)
        {
            // Recipes is not refreshed here, so the deleted name stays listed until UpdateRecipes
            // or GetRecipeList runs.
            _secsGemImplUsingFabLink._bondTester.DeleteRecipeByName(recipeName);
        }

        public void DownloadAllRecipes()
        {
            // With Recipes null, for example after the tester returned no list in UpdateRecipes,
            // no dialog is shown and nothing is written.
            if (_secsGemImplUsingFabLink.Recipes != null)
            {
                using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
                {
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        string path = folderBrowserDialog.SelectedPath;

                        foreach (Recipe recipe in _secsGemImplUsingFabLink.Recipes)
                        {
                            // Each recipe is fetched from the tester by name and written as name
                            // plus _recipeFileNameExtension in the chosen folder, for example
                            // "Bond1" becomes "Bond1" plus that extension; File.WriteAllBytes
                            // overwrites a file of the same name.
                            byte[] AutomationRecipe = _secsGemImplUsingFabLink._bondTester.GetRecipeByName(recipe.Name);
                            File.WriteAllBytes(Path.Combine(path, recipe.Name + _secsGemImplUsingFabLink._recipeFileNameExtension), AutomationRecipe);
                        }
                    }
                }
            }
        }

        public byte[] GetRecipeByName(string recipeName)
        {
            return _secsGemImplUsingFabLink._bondTester.GetRecipeByName(recipeName);
        }

        public void GetRecipeList()
        {
            // Both lists are cleared in place and rebuilt, unlike UpdateRecipes, which replaces
            // the Recipes reference and leaves RecipeList alone.
            _secsGemImplUsingFabLink?.RecipeList?.Clear();
            _secsGemImplUsingFabLink?.Recipes?.Clear();
            int index = 0;

            List<AutomationRecipe> automationRecipes = _secsGemImplUsingFabLink._bondTester.GetAutomationRecipes();
            if (automationRecipes != null)
            {
                // The Add calls expect RecipeList and Recipes to exist whenever the tester returns
                // a list.
                foreach (var recipe in automationRecipes)
                {
                    _secsGemImplUsingFabLink.RecipeList.Add(recipe.Name);
                    // ++index starts numbering at 1, so two recipes A and B get indexes 1 and 2,
                    // the same numbering that UpdateRecipes produces.
                    _secsGemImplUsingFabLink.Recipes.Add(new Recipe()
                    {
                        Index = ++index,
                        Name = recipe.Name
                    });
                }
            }
        }

        public void GetWaferFinish()
        {
            // The tester is told about the removal before the progress message is reported.
            _secsGemImplUsingFabLink._bondTester.WaferHasBeenRemoved();
            Utils.ReportProgress("The wafer has been removed");
        }

        public void PrepareToReceiveWafer(CancellationToken cancellationToken)
        {
            // The tester is prepared first, and only then asked to check the conditions for
            // accepting a wafer.
            _secsGemImplUsingFabLink._bondTester.PrepareToReceiveWafer(true, false, cancellationToken);
            _secsGemImplUsingFabLink._bondTester.CheckConditionsForAcceptingAWafer();
        }

        public void PutWaferFinish(CancellationToken cancellationToken, bool isUnitTest = false)
        {
            // With no wafer table, every handling step and the wafer check are skipped, yet "Wafer
            // received" is still reported.
            IWaferTable waferTable = _secsGemImplUsingFabLink._bondTester.WaferTable;
            if (waferTable != null)
            {
                waferTable.HoldWaferToPins(true, true, cancellationToken);
                // The flag only decides the arguments of the workholder call made before
                // EjectWaferPins(false, ...); the rest of the sequence is the same either way.
                if (_secsGemImplUsingFabLink._applyVacuumToWorkholderBeforePinsAreDown)
                {
                    waferTable.HoldWaferToWorkholder(true, false, cancellationToken);
                }
                else
                {
                    waferTable.HoldWaferToWorkholder(false, true, cancellationToken);
                }
                waferTable.EjectWaferPins(false, true, cancellationToken);
                // After the pins step the pin hold is released and HoldWaferToWorkholder(true,
                // true) is called again, whichever branch ran above.
                waferTable.HoldWaferToPins(false, false, cancellationToken);
                waferTable.HoldWaferToWorkholder(true, true, cancellationToken);

                // The workholder wafer check is bypassed when isUnitTest is set, so tests can run
                // the sequence without a detected wafer.
                if (!waferTable.AnyWaferOnWorkholder && !isUnitTest)
                {
                    throw new SecsGemUsingFablinkException("No wafer detected", ApplicationErrors.NoWaferDetected) { SecsGemErrorClassification = SecsGemErrorClassification.EquipmentState };
                }
            }
            Utils.ReportProgress("Wafer received");
        }


        public void SendCommandProcessWafer()
        {
            // Selects the recipe whose name is in SelectedRecipe, hands over the remote host
            // service stored by the wafer loader initialization, and runs the recipe with
            // SlotNumbers fixed to "2".
            _secsGemImplUsingFabLink._bondTester.SelectRecipeForExecution(SelectAutomationRecipyBy.RecipeName, _secsGemImplUsingFabLink.SelectedRecipe);
            _secsGemImplUsingFabLink._bondTester.ExchangeRemoteOnline(_secsGemImplUsingFabLink._remoteOnline);
            _secsGemImplUsingFabLink._bondTester.ExecuteSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline, new Dictionary<string, string>() { { "SlotNumbers", "2" } });
        }

        public void UpdateRecipes()
        {
            // A missing bond tester is reported as a classified SECS/GEM error asking to retry,
            // not as a null reference.
            if (_secsGemImplUsingFabLink._bondTester == null)
            {
                throw new SecsGemUsingFablinkException("Please retry after equipment has finished initialization", ApplicationErrors.WaitUntilEquipmentHasFinishedInitialization) { SecsGemErrorClassification = SecsGemErrorClassification.EquipmentUnavailable }; ;
            }

            List<AutomationRecipe> recipes = _secsGemImplUsingFabLink._bondTester.GetAutomationRecipes();
            if (recipes != null)
            {
                Trace.WriteLine("received recipes:" + Environment.NewLine + Utils.ToString(recipes));

                // Recipes is cleared first and the new list is built separately, then assigned in
                // one step, so readers of Recipes never see a half-filled list; for a tester list
                // [A, B] the result is [{1, A}, {2, B}].
                _secsGemImplUsingFabLink.Recipes = null;
                List<Recipe> localRecipes = new List<Recipe>();
                int index = 1;
                foreach (AutomationRecipe recipe in recipes)
                {
                    localRecipes.Add(new Recipe()
                    {
                        Name = recipe.Name,
                        Index = index++
                    });
                }
                _secsGemImplUsingFabLink.Recipes = localRecipes;
            }
            else
            {
                // A null tester result leaves Recipes null, which makes DownloadAllRecipes do
                // nothing.
                _secsGemImplUsingFabLink.Recipes = null;
            }
        }

        public void UploadRecipe()
        {
            // When not online, the method returns without a dialog or message.
            if (_secsGemImplUsingFabLink.Online)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog()
                {
                    Filter = "Condor Sigma automation recipes (*" + _secsGemImplUsingFabLink._recipeFileNameExtension + ")|*" + _secsGemImplUsingFabLink._recipeFileNameExtension + "|All files (*.*)|*.*"
                };
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    byte[] content = File.ReadAllBytes(openFileDialog.FileName);
                    // The recipe name is the file name without its extension, so a file named
                    // "Bond1" plus the recipe extension is imported as "Bond1".
                    string recipeName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);

                    _secsGemImplUsingFabLink._bondTester.UploadRecipeToImport(recipeName, content);
                    // Refreshes Recipes so the imported recipe appears in the list.
                    this.UpdateRecipes();
                }
            }
        }

        public void UploadRecipeToImport(string recipeName, byte[] recipe)
        {
            // Unlike UploadRecipe, this does not check Online and does not refresh Recipes
            // afterwards.
            _secsGemImplUsingFabLink._bondTester.UploadRecipeToImport(recipeName, recipe);
        }

        public void UploadRecipeToSecsGemHost()
        {
            // Uses the service stored by InitializeProcessProgramManagementService, which is null
            // if that method was never called.
            _secsGemUsingFablinkProcessProgramManagementService.UploadRecipeToSecsGemHost();
        }
    }
}

/*
 * Exposes commands that drive a SECS/GEM connection through a FabLink-based service, each
 * forwarding to one service call, either synchronously on the invoking thread or, for longer
 * operations, on a thread-pool thread via Task.Run. InitializeSecsGemImplUsingFabLinkModule must
 * run first: it stores the service, hands it the barcode scanner and substrate map services,
 * creates the SecsGemImplUsingFabLink model shared with the service, and only then builds the
 * commands. Before that call every command property is null, and handlers that call the service
 * without ?. would throw NullReferenceException.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.ApplicationService.Models;
using WELRORA.CondorSigma.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SecsGemUsingFabLink.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.Wpf.MVVM;
using WELRORA.Keyence.Barcode.Scanner.ServiceUI;
using System;
using System.Threading;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelSecsGemImplUsingFabLinkModule : ViewModelModuleBase
    {
        #region Private fields

        /// <summary>
        /// Service that carries out the actions behind the commands; assigned only by the
        /// initializer.
        /// </summary>
        private ISecsGemUsingFablinkServiceUI _secsGemUsingFablinkServiceUI;
        /// <summary>
        /// A CancellationToken made with its parameterless constructor has no source, so the token
        /// passed to PrepareToReceiveWafer and PutWaferFinish can never be signalled.
        /// </summary>
        private CancellationToken _cancellationToken;
        /// <summary>
        /// Settings handed on to the service during initialization.
        /// </summary>
        private SecsGemServiceSettings _secsGemConfigModel;

        #endregion

        #region Public properties

        /// <summary>
        /// Display name and template key overriding the module base; the template is given as a
        /// plain string.
        /// </summary>
        public override string ModuleName { get; set; } = "Secs/gem implementation using fabLink module";
        public override object ModuleTemplate { get; } = "ViewSecsGemImplUsingFabLinkModuleTemplate";

        /// <summary>
        /// Model created by the initializer; the same instance is given to the service and to
        /// CustomMessageSend, so both work on one object.
        /// </summary>
        public SecsGemImplUsingFabLink SecsGemImplUsingFabLink { get; set; }


        #endregion Command input functions

        #region Commands
        public ICommand AbortCommand { get; private set; }
        public ICommand AreYouThereCommand { get; private set; }
        public ICommand ClearRecipeListCommand { get; private set; }
        public ICommand CustomMessageSendCommand { get; private set; }
        public ICommand DownloadAllRecipesCommand { get; private set; }
        public ICommand GetRecipeListCommand { get; private set; }
        public ICommand GetWaferFinishCommand { get; private set; }
        public ICommand OfflineCommand { get; private set; }
        public ICommand OnlineLocalCommand { get; private set; }
        public ICommand OnlineRemoteCommand { get; private set; }
        public ICommand OverwriteConfigurationCommand { get; private set; }
        public ICommand PrepareToReceiveWaferCommand { get; private set; }
        public ICommand PutWaferFinishCommand { get; private set; }
        public ICommand RefreshVariablesCommand { get; private set; }
        public ICommand ReportBarcodeCommand { get; private set; }
        public ICommand ReportStripProcessingCompleteCommand { get; private set; }
        public ICommand RequestDownloadWafermapCommand { get; private set; }
        public ICommand SaveConfigurationCommand { get; private set; }
        public ICommand SendCommandProcessWaferCommand { get; private set; }
        public ICommand SimulateAlarmSetCommand { get; private set; }
        public ICommand SimulateAlarmUnsetCommand { get; private set; }
        public ICommand SimulateMessageToHostCommand { get; private set; }
        public ICommand TestSendS9F7Command { get; private set; }
        public ICommand TestSerializationMapDataCommand { get; private set; }
        public ICommand UnloadWaferCommand { get; private set; }
        public ICommand UploadRecipeCommand { get; private set; }
        public ICommand UploadRecipeToSecsGemHostCommand { get; private set; }
        public ICommand UserControlWaferTableSimulatorCommand { get; private set; }

        /// <summary>
        /// Wires each command property to its handler; the second RelayCommand argument is a label
        /// of class name and handler, for example "ViewModelSecsGemImplUsingFabLinkModule.Abort".
        /// Called at the end of the initializer, so commands exist only once the service is set.
        /// </summary>
        public void InitCommands() //not very good to initialize commands in Contructor so I externalized it as a function call
        {
            string className = "ViewModelSecsGemImplUsingFabLinkModule";
            AbortCommand = new RelayCommand(Abort, string.Format("{0}.Abort", className));
            AreYouThereCommand = new RelayCommand(AreYouThere, string.Format("{0}.AreYouThere", className));
            ClearRecipeListCommand = new RelayCommand(ClearRecipeList, string.Format("{0}.ClearRecipeList", className));
            CustomMessageSendCommand = new RelayCommand(CustomMessageSend, string.Format("{0}.CustomMessageSend", className));
            DownloadAllRecipesCommand = new RelayCommand(DownloadAllRecipes, string.Format("{0}.DownloadAllRecipes", className));
            GetRecipeListCommand = new RelayCommand(GetRecipeList, string.Format("{0}.GetRecipeList", className));
            GetWaferFinishCommand = new RelayCommand(GetWaferFinish, string.Format("{0}.GetWaferFinish", className));
            OfflineCommand = new RelayCommand(Offline, string.Format("{0}.Offline", className));
            OnlineLocalCommand = new RelayCommand(OnlineLocal, string.Format("{0}.OnlineLocal", className));
            OnlineRemoteCommand = new RelayCommand(OnlineRemote, string.Format("{0}.OnlineRemote", className));
            OverwriteConfigurationCommand = new RelayCommand(OverwriteConfiguration, string.Format("{0}.OverwriteConfiguration", className));
            PrepareToReceiveWaferCommand = new RelayCommand(PrepareToReceiveWafer, string.Format("{0}.PrepareToReceiveWafer", className));
            PutWaferFinishCommand = new RelayCommand(PutWaferFinish, string.Format("{0}.PutWaferFinish", className));
            RefreshVariablesCommand = new RelayCommand(RefreshVariables, string.Format("{0}.RefreshVariables", className));
            ReportBarcodeCommand = new RelayCommand(ReportBarcode, string.Format("{0}.ReportBarcode", className));
            ReportStripProcessingCompleteCommand = new RelayCommand(ReportStripProcessingComplete, string.Format("{0}.ReportStripProcessingComplete", className));
            RequestDownloadWafermapCommand = new RelayCommand(RequestDownloadWafermap, string.Format("{0}.RequestDownloadWafermap", className));
            SaveConfigurationCommand = new RelayCommand(SaveConfiguration, string.Format("{0}.SaveConfiguration", className));
            SendCommandProcessWaferCommand = new RelayCommand(SendCommandProcessWafer, string.Format("{0}.SendCommandProcessWafer", className));
            SimulateAlarmSetCommand = new RelayCommand(SimulateAlarmSet, string.Format("{0}.SimulateAlarmSet", className));
            SimulateAlarmUnsetCommand = new RelayCommand(SimulateAlarmUnset, string.Format("{0}.SimulateAlarmUnset", className));
            SimulateMessageToHostCommand = new RelayCommand(SimulateMessageToHost, string.Format("{0}.SimulateMessageToHost", className));
            TestSendS9F7Command = new RelayCommand(TestSendS9F7, string.Format("{0}.TestSendS9F7", className));
            TestSerializationMapDataCommand = new RelayCommand(TestSerializationMapData, string.Format("{0}.TestSerializationMapData", className));
            UploadRecipeCommand = new RelayCommand(UploadRecipe, string.Format("{0}.UploadRecipe", className));
            UploadRecipeToSecsGemHostCommand = new RelayCommand(UploadRecipeToSecsGemHost, string.Format("{0}.UploadRecipeToSecsGemHost", className));
            UserControlWaferTableSimulatorCommand = new RelayCommand(UserControlWaferTableSimulator, string.Format("{0}.UserControlWaferTableSimulator", className));
        }

        #region Constructor

        public virtual void InitializeSecsGemImplUsingFabLinkModule(IBarcodeScannerServiceUI barcodeScannerServiceUi,
          ISecsGemUsingFablinkServiceUI secsGemUsingFablinkServiceUi,
          ITester tester,
          IUserRightsEvaluator userRightsEvaluator,
          ISubstrateMapServiceUI substrateMapServiceUi,
          SecsGemServiceSettings secsGemConfigModel)
        {

            // A fresh model on every call, so running the initializer again replaces both the
            // instance the view binds to and the one given to the service.
            SecsGemImplUsingFabLink = new SecsGemImplUsingFabLink();
            UserRightsEvaluator = userRightsEvaluator;
            _cancellationToken= new CancellationToken();
            _secsGemConfigModel = secsGemConfigModel;
            _secsGemUsingFablinkServiceUI = secsGemUsingFablinkServiceUi;
            // The scanner and substrate map services reach the FabLink service before its main
            // initialization, which then receives the tester, the model and the settings.
            _secsGemUsingFablinkServiceUI.InitializeLoadportBarcodeScannerServiceUI(barcodeScannerServiceUi);
            _secsGemUsingFablinkServiceUI.InitializeSubstrateMapServiceUI(substrateMapServiceUi);
            // The tester is cast to IRemotelyControllableBondTester, so a tester that does not
            // implement it throws InvalidCastException here, before any command is created.
            _secsGemUsingFablinkServiceUI.InitializeSecsGemImplUsingFabLink((IRemotelyControllableBondTester)tester, SecsGemImplUsingFabLink, _secsGemConfigModel);

            InitCommands(); //calls initCommands outside of the contructor
        }

       
        #endregion
        #region Command delegates Assigned in Constructor


        /// <summary>
        /// Runs the service call on a thread-pool thread so the invoking thread is not blocked;
        /// being async void, the command returns at the await and nothing waits for or observes
        /// completion. The other async handlers below follow the same pattern.
        /// </summary>
        protected virtual async void Abort()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.Abort();
            }).ConfigureAwait(false);
        }

        protected virtual void AreYouThere()
        {
        }

        protected virtual async void ClearRecipeList()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.ClearAllRecipes();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs synchronously on the invoking thread and passes the model built by the initializer.
        /// </summary>
        protected virtual void CustomMessageSend()
        {
            _secsGemUsingFablinkServiceUI.CustomMessageSend(SecsGemImplUsingFabLink);
        }

        protected virtual async void DownloadAllRecipes()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.DownloadAllRecipes();

            }).ConfigureAwait(false);
        }

        protected virtual async void GetRecipeList()
        {
            await Task.Run(() =>
            {
                // The command is named GetRecipeList, but the service call it makes is
                // UpdateRecipes.
                _secsGemUsingFablinkServiceUI.UpdateRecipes();
            }).ConfigureAwait(false);
        }

        protected virtual async void GetWaferFinish()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.GetWaferFinish();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The three mode changes run synchronously on the thread that executed the command.
        /// </summary>
        protected virtual void Offline()
        {   
            _secsGemUsingFablinkServiceUI.GoToOffline();
        }

        protected virtual void OnlineLocal()
        {
            _secsGemUsingFablinkServiceUI.GoToOnlineLocal();
        }

        protected virtual void OnlineRemote()
        {
           _secsGemUsingFablinkServiceUI.GoToOnlineRemote();
        }

        /// <summary>
        /// Same call as SaveConfiguration; the ?. makes both do nothing when the initializer has
        /// not run, unlike the handlers that call the service directly.
        /// </summary>
        protected virtual void OverwriteConfiguration()
        {
            _secsGemUsingFablinkServiceUI?.SaveConfiguration();
        }

        protected virtual async void PrepareToReceiveWafer()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.PrepareToReceiveWafer(_cancellationToken);
            }).ConfigureAwait(false);
        }

        protected virtual async void PutWaferFinish()
        {
            await Task.Run(() =>
            {
                // Uses the same token as PrepareToReceiveWafer together with a fixed false second
                // argument.
                _secsGemUsingFablinkServiceUI.PutWaferFinish(_cancellationToken, false);
            }).ConfigureAwait(false);
        }

        protected virtual void RefreshVariables()
        {
        }

        protected virtual void ReportBarcode()
        {
            // Sends a fixed text literal rather than a value read from a scanner.
            _secsGemUsingFablinkServiceUI.ReportBarcode("This is a fake barcode");
        }

        protected virtual void ReportStripProcessingComplete()
        {
        }

        protected virtual void RequestDownloadWafermap()
        {
            Task.Factory
               .StartNew(() => { },
                   CancellationToken.None,
                   TaskCreationOptions.LongRunning,
                   TaskScheduler.Default);
        }

        protected virtual void SaveConfiguration()
        {
            _secsGemUsingFablinkServiceUI?.SaveConfiguration();
        }

        protected virtual async void SendCommandProcessWafer()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.SendCommandProcessWafer();
            }).ConfigureAwait(false);
        }

        protected virtual void SimulateAlarmSet()
        {
        }

        protected virtual void SimulateAlarmUnset()
        {
        }

        protected virtual void SimulateMessageToHost()
        {
        }

        protected virtual void TestSendS9F7()
        {
            byte[] BytesToDeserialize = new byte[]{
            7, 94, 9, 8, 0, 0, 0, 2, 20, 194 };
        }

        protected virtual void TestSerializationMapData()
        {
        }

        protected virtual async void UploadRecipe()
        {
            await Task.Run(() =>
            {
                _secsGemUsingFablinkServiceUI.UploadRecipe();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike UploadRecipe, this upload runs synchronously on the invoking thread.
        /// </summary>
        protected virtual  void UploadRecipeToSecsGemHost()
        {
            _secsGemUsingFablinkServiceUI.UploadRecipeToSecsGemHost();
        }

        protected virtual void UserControlWaferTableSimulator()
        {
        }


        #endregion
        #region Command IsCheckParametersValid
        #endregion


        #endregion 

    }
}

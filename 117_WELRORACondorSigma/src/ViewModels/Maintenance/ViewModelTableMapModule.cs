/*
 * Opens the table map alignment and setup screens through a table map setup service, passing along
 * the tester, machine parameters, camera stage positions and user rights stored by
 * InitializeTableMapModule. Confirm and Cancel expect the clicked Button as command parameter and
 * close that button's window; Confirm then opens the setup screen. The initializer must run before
 * PerformTableMapAlignmentProcedure or either command, since the fields and commands are null
 * until then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma.Helper;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TableMapSetupWizard.ServiceUI;
using WELRORA.Wpf.MVVM;
using System.Collections.Generic;
using WELRORA.ApplicationService.Models;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelTableMapModule : ViewModelModuleBase
    {

        #region Private fields
        private IMachineParameters _machineParameters;
        private IList<IStagePositionWithCamera> _stagePositionWithCameras;
        private ITableMapSetupServiceUI _tableMapSetupServiceUI;
        private ITester _tester;
        private TableMapServiceSettings _tableMapConfigModel;
        #endregion 

        #region Public properties

        public override string ModuleName { get; set; } = "Table map module";
        public override object ModuleTemplate { get; } = "ViewTableMapModuleTemplate";

        public void PerformTableMapAlignmentProcedure()
        {
            _tableMapSetupServiceUI.ShowTableMapAlignmentScreen(_tester, _machineParameters, _stagePositionWithCameras, UserRightsEvaluator);
        }
        #endregion Command input functions

        #region Commands
        public System.Windows.Input.ICommand ConfirmCommand { get; private set; }
        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        public void InitCommands() //not very good to initialize commands in Contructor so I externalized it as a function call
        {
            string className = "ViewModelTableMapModule";
            // Confirm() and Cancel() are called here, once, to build the delegates; the lambdas
            // read the fields when they run, so values stored later by another initializer call
            // are the ones used.
            ConfirmCommand = new DelegateCommand(Confirm(), string.Format("{0}.Confirm", className));
            CancelCommand = new DelegateCommand(Cancel(), string.Format("{0}.Cancel", className));
        }
        #region Constructor

        public virtual void InitializeTableMapModule(ITester tester, 
            IMachineParameters machineParameters,
            IList<IStagePositionWithCamera> stagePositionWithCameras,
            IUserRightsEvaluator userRightsEvaluator,
            ITableMapSetupServiceUI tableMapSetupServiceUI,
            TableMapServiceSettings tableMapConfigModel)
        {
            UserRightsEvaluator = userRightsEvaluator;
            _tableMapSetupServiceUI = tableMapSetupServiceUI;
            _machineParameters = machineParameters;
            _stagePositionWithCameras = stagePositionWithCameras;
            _tester = tester;
            _tableMapConfigModel = tableMapConfigModel;

            InitCommands(); //calls initCommands outside of the contructor
        }

        #endregion
        #region Command delegates Assigned in Constructor

        protected virtual Action<object> Confirm()
        {
            return o =>
            {
                // A null or non-Button parameter makes the command do nothing, as does a button
                // that Window.GetWindow cannot place in a window.
                Button btn = o as Button;
                if (btn != null)
                {
                    Window parentWindow = Window.GetWindow(btn);
                    if (parentWindow != null)
                    {
                        // Invoke runs the block synchronously on the window's own dispatcher
                        // thread, and the window is closed before the setup screen is shown.
                        parentWindow.Dispatcher.Invoke((System.Action)(() =>
                        {
                            parentWindow.Close();
                            _tableMapSetupServiceUI.ShowTableMapSetupScreen(_tester, _machineParameters, _stagePositionWithCameras, UserRightsEvaluator);
                        }));
                    }
                }
            };
        }

        protected virtual Action<object> Cancel()
        {
            return o =>
            {
                Button btn = o as Button;
                if (btn != null)
                {
                    Window parentWindow = Window.GetWindow(btn);
                    if (parentWindow != null)
                    {
                        parentWindow.Close();
                    }
                }
            };
        }
        #endregion
        #region Command IsCheckParametersValid

        #endregion

        #endregion 
    }
}

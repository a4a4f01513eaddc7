/*
 * Backs a window where a user builds a text pattern for extra measurement file name info. Each Add
 * command appends a Data["..."] placeholder to AdditionalInfoPattern; the field command uses the
 * entry selected from Fields. Every change raises a property change, so the bound view refreshes.
 * Confirm and Cancel set Confirmed and close the window passed as command parameter. The caller
 * then reads Confirmed and AdditionalInfoPattern after the window is gone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SharedClasses.MeasurementFileNameAdditionalInfo.ViewModel
{
    public class ViewModelMeasurementFileNameAdditionalInfo : WELRORA.Wpf.MVVM.ViewModelBase
    {
        #region Simple variables
        private string _additionalInfoPattern;
        private ISPCFields _field;
        private bool _confirmed;

        #endregion

        #region ComplexVariables

        public string AdditionalInfoPattern
        {
            get { return _additionalInfoPattern; }
            set {
                // A change notice is raised only when the text differs, unlike Field, whose setter
                // raises one on every set.
                if (_additionalInfoPattern != value)
                {
                    _additionalInfoPattern = value;
                    OnPropertyChanged("AdditionalInfoPattern");
                }
            }
        }

        /// <summary>
        /// Filled by the caller; the setter raises no change notice, so a list assigned after
        /// binding is not picked up by the view.
        /// </summary>
        public IList<ISPCFields> Fields { get; set; }

        public ISPCFields Field
        {
            get { return _field; }
            set {
                _field = value;
                OnPropertyChanged("Field");
            }
        }

        public bool Confirmed
        {
            get { return _confirmed; }
            // Private setter: only the Confirm and Cancel delegates change it.
            private set {
                if (_confirmed != value)
                {
                    _confirmed = value;
                    OnPropertyChanged("Confirmed");
                }
            }
        }

        #endregion

        #region Commands

        public ICommand AddDesignatorCommand { get; private set; }
        public ICommand AddModuleCommand { get; private set; }
        public ICommand AddRemarkCommand { get; private set; }
        public ICommand AddResultcodeNameCommand { get; private set; }
        public ICommand AddUserNameCommand { get; private set; }
        public ICommand AddMethodNameCommand { get; private set; }
        public ICommand AddFieldCommand { get; private set; }
        public ICommand TestCommand { get; private set; }
        public ICommand AddMatrixLocationCommand { get; private set; }

        public ICommand ConfirmCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
       
        #endregion

        public ViewModelMeasurementFileNameAdditionalInfo()
        {
            Confirmed = false;
            InitCommands();
        }

        /// <summary>
        /// Called from the constructor. Each command gets its method plus a class-qualified label,
        /// e.g. "ViewModelMeasurementFileNameAdditionalInfo.AddDesignator".
        /// </summary>
        public override void InitCommands()
        {
            String logClassName = "ViewModelMeasurementFileNameAdditionalInfo";
            AddDesignatorCommand = new RelayCommand(AddDesignator, logClassName + ".AddDesignator");
            AddModuleCommand = new RelayCommand(AddModule, logClassName + ".AddModule");
            AddRemarkCommand = new RelayCommand(AddRemark, logClassName + ".AddRemark");
            AddResultcodeNameCommand = new RelayCommand(AddResultcodeName, logClassName + ".AddResultcodeName");
            AddUserNameCommand = new RelayCommand(AddUserName, logClassName + ".AddUserName");
            AddMethodNameCommand = new RelayCommand(AddMethodName, logClassName + ".AddMethodName");
            AddMatrixLocationCommand = new RelayCommand(AddMatrixLocation, logClassName + ".AddMatrixLocation");
            AddFieldCommand = new RelayCommand(AddField, logClassName + ".AddField");
            // Confirm() and Cancel() are called here to build delegates that take the command
            // parameter, unlike the parameterless Add methods.
            ConfirmCommand = new DelegateCommand(Confirm(), logClassName + ".Confirm");
            CancelCommand = new DelegateCommand(Cancel(), logClassName + ".Cancel");
        }

        private void AddDesignator()
        {
            // Appending to a null pattern yields just the placeholder, since C# string
            // concatenation treats null as empty.
            AdditionalInfoPattern += "Data[\"DesignationFromDesignation\"]";
        }
        private void AddModule()
        {
            AdditionalInfoPattern += "Data[\"ModuleFromDesignation\"]";
        }
        private void AddRemark()
        {
            AdditionalInfoPattern += "Data[\"Remark\"]";
        }
        private void AddResultcodeName()
        {
            AdditionalInfoPattern += "Data[\"CodeName\"]";
        }
        private void AddUserName()
        {
            AdditionalInfoPattern += "Data[\"UserName\"]";
        }
        private void AddMethodName()
        {
            AdditionalInfoPattern += "Data[\"MethodName\"]";
        }
        private void AddMatrixLocation()
        {
            AdditionalInfoPattern += "Data[\"MatrixLocation\"]";
        }

        private void AddField()
        {
            // With no field selected nothing is appended.
            if (Field != null)
            {
                // The field number is zero-padded to three digits: 7 becomes Field007, so the text
                // appended is Data["Field007"].
                string fieldProperty = string.Format("Field{0:000}", Field.FieldNr);
                AdditionalInfoPattern += "Data[\"" + fieldProperty + "\"]";
            }
        }

        #region OutsideModelCommands
        private Action<object> Confirm()
        {
            return x =>
            {
                Confirmed = true;
                // A parameter that is not a Window still sets Confirmed but closes nothing.
                Window w = x as Window;
                if (w != null)
                    w.Close();
            };
        }

        private Action<object> Cancel()
        {
            return x =>
            {
                // Cancel leaves AdditionalInfoPattern as edited; only Confirmed tells the caller
                // to discard it.
                Confirmed = false;
                Window w = x as Window;
                if (w != null)
                    w.Close();
            };
        }

        #endregion
    }
}

/*
 * Holds the choices for adding one error-clearing permission. The constructor loads the full list
 * of error code names from ApplicationErrorByCategory and every EnOperatorLevel value once, and
 * callers can only read both lists. SelectedError and SelectedOperatorLevel carry the user's pick
 * and raise PropertyChanged under their own names, so a bound view stays in step.
 */
namespace WELRORA.CondorSigma.ViewModels
{
	using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using UtilsManaged;
    using UtilsManaged45;
    using WELRORA.SigmaInterfaces;

    public class ViewModelAddErrorClearingPermission : SimpleINotifyPropertyChangedImplementation
    {
        private List<string> errors;
        private List<EnOperatorLevel> operatorLevels;
        private string selectedError;
        private EnOperatorLevel selectedOperatorLevel;

        public ViewModelAddErrorClearingPermission()
        {
            Errors = UtilsManaged.ApplicationErrorByCategory.GetListWithAllPossibleErrorCodes();
            // Enum.GetValues returns the values sorted by their underlying numbers, so the list
            // follows that order. Nothing is preselected: SelectedError starts null and
            // SelectedOperatorLevel starts at the enum's zero value.
            OperatorLevels = Enum.GetValues(typeof(EnOperatorLevel)).Cast<EnOperatorLevel>().ToList();
        }

        public List<string> Errors
        {
            get { return errors; }

            private set
            {
                this.errors = value;
            }
        }

        public List<EnOperatorLevel> OperatorLevels
        {
            get { return operatorLevels; }

            private set
            {
                this.operatorLevels = value;
            }
        }

        public string SelectedError
        {
            set
            {
                selectedError = value;
                OnPropertyChanged("SelectedError");
            }
            get
            {
                return selectedError;
            }
        }

        public EnOperatorLevel SelectedOperatorLevel
        {
            set
            {
                this.selectedOperatorLevel = value;
                OnPropertyChanged("SelectedOperatorLevel");
            }
            get
            {
                return selectedOperatorLevel;
            }
        }
    }
}

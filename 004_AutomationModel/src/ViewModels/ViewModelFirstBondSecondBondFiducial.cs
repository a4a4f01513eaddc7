/*
 * View model for a dialog that picks the second-bond fiducial from a list of set-fiducial entries
 * and shows the first-bond fiducial next to it. The constructor works on a new list, so the
 * caller's list is never changed. It puts a "No Fiducial" entry at index 0 of that list and either
 * selects the given second-bond entry or defaults to that placeholder. The OK command sets
 * Confirmed before it closes the window, and Cancel closes the window without touching Confirmed,
 * so the caller can check Confirmed after the dialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelFirstBondSecondBondFiducial : ViewModelBase
    {
        /// <summary>
        /// This property will be set to true in case the user clicked on the confirmation button
        /// </summary>
        private bool _confirmed;
        /// <summary>
        /// Becomes true only through the OK command or an outside caller. Cancel and a plain window
        /// close leave it unchanged.
        /// </summary>
        public bool Confirmed
        {
            get { return _confirmed; }
            set
            {
                if (_confirmed != value)
                {
                    _confirmed = value;
                    OnPropertyChanged("Confirmed");
                }
            }
        }


        private bool _hasFirstBondFiducial;
        public bool HasFirstBondFiducial
        {
            get { return _hasFirstBondFiducial; }
            set
            {
                if (_hasFirstBondFiducial != value)
                {
                    _hasFirstBondFiducial = value;
                    OnPropertyChanged("HasFirstBondFiducial");
                }
            }
        }

        public ViewModelFirstBondSecondBondFiducial(List<Entries.SetFiducialEntry> setfiducialentries, Entries.SetFiducialEntry firstbondfiducial, Entries.SetFiducialEntry secondbondfiducial)
        {
            InitCommands();
            
            // Tells the view whether a first-bond fiducial exists. For example, a null
            // firstbondfiducial gives false.
            HasFirstBondFiducial = firstbondfiducial != null;


            // Null and empty input both give an empty list, so the placeholder insert below always
            // has a list to work on.
            if (setfiducialentries == null || setfiducialentries.Count == 0)
            {
                Fiducials = new List<Entries.SetFiducialEntry>();
            }
            else
            {
                // The entries are copied into a new list, so inserting the placeholder does not
                // change the caller's list.
                Fiducials = new List<Entries.SetFiducialEntry>(setfiducialentries);
            }

            // The placeholder is a new entry that holds only a name. It is always at index 0,
            // ahead of any real fiducials.
            Fiducials.Insert(0, new Entries.SetFiducialEntry() { Name = Resources.ViewModelFirstBondSecondBondFiducial_No_Fiducial });


            FirstBondFiducial = firstbondfiducial;
            if (secondbondfiducial == null)
            {
                // With no second-bond fiducial given, the selection defaults to the first list
                // item, which is the placeholder.
                PreSelectFirst();
            }
            else
            {
                SecondBondFiducial = secondbondfiducial;
            }
            
        }

        private List<Entries.SetFiducialEntry> _Fiducials;
        public List<Entries.SetFiducialEntry> Fiducials
        {
            get { return _Fiducials; }
            set 
            { 
                _Fiducials = value;
                OnPropertyChanged("Fiducials");
            }
        }

        private Entries.SetFiducialEntry _firstBondFiducial;
        public Entries.SetFiducialEntry FirstBondFiducial
        {
            get { return _firstBondFiducial; }
            set
            {
                if (_firstBondFiducial != value)
                {
                    _firstBondFiducial = value;
                    OnPropertyChanged("FirstBondFiducial");
                }
            }
        }

        private Entries.SetFiducialEntry _secondBondFiducial;
        public Entries.SetFiducialEntry SecondBondFiducial
        {
            get { return _secondBondFiducial; }
            set {
                // Unlike FirstBondFiducial, this setter raises PropertyChanged even when the value
                // is the same.
                _secondBondFiducial = value; 
                OnPropertyChanged("SecondBondFiducial");
            }
        }


        public ICommand OkButtonClickedCommand { get; private set; }
        public ICommand CancelButtonClickedCommand { get; private set; }

        public override void InitCommands()
        {
            var prefix = "ViewModelFirstBondSecondBondFiducial";
            OkButtonClickedCommand = new DelegateCommand(OkButtonClicked(), prefix + ".OkButtonClicked");
            CancelButtonClickedCommand = new DelegateCommand(CancelButtonClicked(), prefix + ".CancelButtonClicked");
        }


        private void PreSelectFirst()
        {
            // After the constructor has inserted the placeholder, the list holds at least one
            // entry, so this picks the "No Fiducial" item.
            if (Fiducials != null && Fiducials.Count > 0)
            {
                SecondBondFiducial = Fiducials.First();
            }
        }

        private Action<object> OkButtonClicked()
        {
            return x =>
                       {
                           // Confirmed is set before the window closes, so code that runs after
                           // the close sees true.
                           Confirmed = true;
                           var parentWindow = x as Window;
                           if (parentWindow != null)
                               parentWindow.Close();
                       };
        }

        private Action<object> CancelButtonClicked()
        {
            return x =>
                       {
                           // Closes the window without changing Confirmed or the selections.
                           var parentWindow = x as Window;
                           if (parentWindow != null)
                               parentWindow.Close();
                       };
        }

    }
}

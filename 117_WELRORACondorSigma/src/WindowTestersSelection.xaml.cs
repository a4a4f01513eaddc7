/*
 * Lets the operator choose which testers to include or exclude for a given tester. The
 * parameterless constructor loads every tester from the repository into the list. The two-argument
 * constructor chains to it, stores the tester and a private copy of the excluded list, and makes
 * OK close with DialogResult true. Checking a tester's box removes its setting number from that
 * copy and unchecking adds it; the caller reads ExcludedTesters afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class WindowTestersSelection : Window, INotifyPropertyChanged
    {
        MachineParameters machineParameters;

        private ITester _tester;
        public ITester Tester
        {
            get { return _tester; }
            set
            {
                // PropertyChanged is raised only when the reference changes, so assigning the same
                // tester again notifies nothing.
                if (_tester != value)
                {
                    _tester = value;
                    OnPropertyChanged();
                }
            }
        }

        private List<BaseContainsTesterSettingNr> _excludedTesters;
        public List<BaseContainsTesterSettingNr> ExcludedTesters
        {
            get { return _excludedTesters; }
            set
            {
                // The list can be assigned only once, while it is still null. Later assignments
                // and null are ignored, so after the constructor it can only be edited in place.
                if (_excludedTesters == null && value != null)
                {
                    _excludedTesters = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository repository;

        /// <summary>
        /// Used from constructor WindowTestersSelection()
        /// </summary>
        public WindowTestersSelection()
        {
            InitializeComponent();
            Context context = Context.GetInstance();
            machineParameters = context.MachineParameters as MachineParameters;
            repository = context.TesterRepository;
            listTesters.DataContext = repository.GetAllTesters();
        }

        public WindowTestersSelection(ITester tester, List<BaseContainsTesterSettingNr> currentlyExcludedTesters) : this()
        {
            Tester = tester;
            // The handlers edit this copy, so the caller's list is never modified.
            ExcludedTesters = new List<BaseContainsTesterSettingNr>(currentlyExcludedTesters);

            buttonOK.Click += (s, e) =>
            {
                // Setting DialogResult closes a window opened with ShowDialog; on a modeless
                // window it throws InvalidOperationException, which is passed to HandleException.
                try
                {
                    // upstairs this to be set:
                    this.DialogResult = true;
                    this.Close();
                }
                catch (Exception ex)
                {
                    ex.HandleException(false);
                }
            };
        }

        /// <summary>
        /// Copying the delegate to a local keeps it from turning null between the check and the
        /// call if the last handler unsubscribes.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void cbExcludeIncludeTester_Checked(object sender, RoutedEventArgs e)
        {
            // Events raised before the window has loaded are skipped, so only operator clicks
            // change the list.
            if (this.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    var c = sender as CheckBox;
                    if (c != null)
                    {
                        var selTester = c.DataContext as TSET_TesterSetting;
                        if (selTester != null)
                        {
                            // Every entry with this setting number is removed, so duplicates left
                            // by repeated unchecking go as well.
                            ExcludedTesters.RemoveAll(t => t.TesterSettingNr == selTester.TSET_TesterSettingNr);
                        }
                    }
                }
                catch (Exception exc)
                {
                    exc.HandleException(false);
                }
            }
        }

        private void cbExcludeIncludeTester_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    var c = sender as CheckBox;
                    if (c != null)
                    {
                        var selTester = c.DataContext as TSET_TesterSetting;
                        if (selTester != null)
                        {
                            // No duplicate check is made here; repeated unchecking can add the
                            // same number more than once.
                            ExcludedTesters.Add(new BaseContainsTesterSettingNr { TesterSettingNr = selTester.TSET_TesterSettingNr });
                        }
                    }
                }
                catch (Exception exc)
                {
                    exc.HandleException(false);
                }
            }
        }
    }
}

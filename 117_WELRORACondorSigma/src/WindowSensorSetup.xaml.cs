/*
 * A WPF dialog that shows a sensor assembly's operator info and, when the assembly's tool has a
 * tweezer the tester can resolve, also shows that tweezer and marks the tool as changeable. The
 * constructor fills the two content placeholders, and HasChangeableTool raises PropertyChanged so
 * listeners see the change. The change-tool button opens a modal window taken from the tester. The
 * save button stores the assembly and then the tweezer inside a please-wait action. Exceptions in
 * both handlers are passed to Utils.HandleException.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System;

using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowSensorSetup.xaml
    /// </summary>
    public partial class WindowSensorSetup : Window, INotifyPropertyChanged
    {
        private readonly ITester tester;
        private readonly IUserRightsEvaluator userRightsEvaluator;
        private readonly ISensorAssembly sensorAssembly;
        /// <summary>
        /// Stays null unless the constructor resolved a tweezer; saving then skips it.
        /// </summary>
        private readonly ITweezer tweezer;
        private bool _hasChangeableTool = false;
        public bool HasChangeableTool
        {
            get { return _hasChangeableTool; }
            private set
            {
                // Notifies only on a real change, so setting the same value twice raises no event.
                if (_hasChangeableTool != value)
                {
                    _hasChangeableTool = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds only the XAML content; with this constructor every field is null, so both button
        /// handlers end up doing nothing.
        /// </summary>
        public WindowSensorSetup()
        {
            InitializeComponent();
        }

        public WindowSensorSetup(Window owner, IUserRightsEvaluator userRightsEvaluator, ISensorAssembly sensorAssembly, ITester tester)
            : this()
        {
            this.Owner = owner;
            this.sensorAssembly = sensorAssembly;
            this.tester = tester;
            this.userRightsEvaluator = userRightsEvaluator;

            // With a null assembly both placeholders keep their XAML content and HasChangeableTool
            // stays false.
            if (sensorAssembly != null)
            {
                this.placeHolderSensorAssembly.Content = sensorAssembly.GetUIElementSensorAssemblyInfoOperator(userRightsEvaluator, 1);

                if (sensorAssembly != null)
                {
                    // A tool that does not implement IHasTweezer, or a null tool, yields null
                    // here, so no tweezer is shown.
                    IHasTweezer hasTweezer = sensorAssembly.Tool as IHasTweezer;
                    if (hasTweezer != null)
                    {
                        this.tweezer = tester.GetTweezer(hasTweezer);
                        if (this.tweezer != null)
                        {
                            HasChangeableTool = true;
                            this.placeHolderActiveTool.Content = this.tweezer.GetUIElementTweezerInfoOperator();
                        }
                    }
                }
            }
        }

        private void btnChangeTool_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnChangeTool_Click");
            try
            {
                // The null-conditional chain turns testers that are not CoreCondorSigma, or a null
                // window, into a silent no-op.
                if (tester != null)
                {
                    (tester as WELRORA.CoreCondorSigma.CoreCondorSigma)?.GetWindowChangeTool(userRightsEvaluator)?.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnSaveChanges_Click(object sender, RoutedEventArgs e)
        {
            Utils45.GetNameOfCallingFunction();
            Utils45.OperatorLogSend(this, "btnSaveChanges_Click");
            try
            {
                new WindowModalPleaseWait(this, WELRORA.CondorSigma.Resources.Please_wait_while_saving_changes, null).doAction(() =>
                {
                    try
                    {
                        // The assembly is stored before the tweezer; the inner catch means a
                        // failure here skips the tweezer store but is still reported without
                        // escaping the action.
                        ISelfStorable selfStorable = sensorAssembly as ISelfStorable;
                        if (selfStorable != null)
                        {
                            selfStorable.Store();
                        }

                        selfStorable = this.tweezer as ISelfStorable;
                        if (selfStorable != null)
                        {
                            selfStorable.Store();
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// CallerMemberName supplies the caller's name, e.g. the setter of HasChangeableTool passes
        /// "HasChangeableTool".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}

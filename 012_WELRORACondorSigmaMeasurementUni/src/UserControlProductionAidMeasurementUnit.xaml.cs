/*
 * Presents production-aid test buttons for one MU: fixed buttons for version, EEPROM and IO
 * checks, plus buttons generated by reflection from MU methods marked for two test groups. The
 * constructor taking an MU fills two XAML panels with the generated buttons, each carrying its
 * method in Tag and sharing one click handler. Every click logs the operator action, then runs the
 * MU call on a background task so the UI stays responsive. Exceptions raised there surface at the
 * await and reach the shared handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigmaMeasurementUnits {
    /// <summary>
    /// Interaction logic for UserControlProductionAidMeasurementUnit.xaml
    /// </summary>
    public partial class UserControlProductionAidMeasurementUnit : UserControl
    {
        private readonly MU measurementUnit;

        /// <summary>
        /// Loads the XAML only; with this form no buttons are generated and measurementUnit stays
        /// null.
        /// </summary>
        public UserControlProductionAidMeasurementUnit()
        {
            InitializeComponent();
        }

        public UserControlProductionAidMeasurementUnit(MU measurementUnit)
            : this()
        {
            this.measurementUnit = measurementUnit;
            this.DataContext = measurementUnit;

            // Group 1 buttons go into placeHolderHexCommands and group 2 into
            // placeHolderFreCommands, in the order GetAllTestOkMethods returns them.
            foreach (var button in GetAllTestOkCommands(typeof(MU), TestOkGroups.TestOkCommandGroup1))
            {
                placeHolderHexCommands.Children.Add(button);
            }

            foreach (var button in GetAllTestOkCommands(typeof(MU), TestOkGroups.TestOkCommandGroup2))
            {
                placeHolderFreCommands.Children.Add(button);
            }
        }

        /// <summary>
        /// Only the two known groups are accepted; any other value throws ArgumentException before
        /// reflection runs. Each returned entry becomes a Button labelled with its name and tagged
        /// with the entry itself, which the click handler reads back as MethodInfo. An empty method
        /// list gives an empty list and no buttons.
        /// </summary>
        private List<UIElement> GetAllTestOkCommands(Type type, TestOkGroups group)
        {
            if (group != TestOkGroups.TestOkCommandGroup1 && group != TestOkGroups.TestOkCommandGroup2)
                throw new ArgumentException();

            var testOkCommands = TestOkCallableFunctionAttribute.GetAllTestOkMethods(type, group);

            var uiElements = new List<UIElement>();

            foreach (var testOkCommand in testOkCommands)
            {
                var button = new Button
                {
                    Content = testOkCommand.Name,
                    Tag = testOkCommand,
                };
                button.Click += btnTestOKSendCommandToSigmaTester_Click;
                uiElements.Add(button);
            }

            return uiElements;
        }

        /// <summary>
        /// Invokes the tagged method on the MU with no arguments on a thread-pool task. A
        /// non-string result becomes null after the cast, so the trace then shows only "&lt; ".
        /// Because of ConfigureAwait(false), the catch may run off the UI thread.
        /// </summary>
        private async void btnTestOKSendCommandToSigmaTester_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var button = sender as Button;
                var methodInfo = button.Tag as MethodInfo;
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    var invoke = methodInfo.Invoke(this.measurementUnit, null) as string;
                    Trace.WriteLine("< " + invoke);
                }).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Same background pattern as the generated buttons, calling GetVersion; any result it has
        /// is not used here.
        /// </summary>
        private async void btnGetVersion_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    this.measurementUnit.GetVersion();
                }).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Runs the EEPROM test on a pool thread; an exception from it is rethrown at the await and
        /// handled below.
        /// </summary>
        private async void btnTestEeprom_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    this.measurementUnit.TestEeprom();
                }).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Same pattern for the IO-to-PC test.
        /// </summary>
        private async void btnTestIOToPc_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Utils45.LogStartBackgroundTask(this);
                    this.measurementUnit.TestIoToPc();
                }).ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }
    }
}

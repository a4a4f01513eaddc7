using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses.TestResultsAndSPC
{
    /// <summary>
    /// Interaction logic for UserControlListTestResultDefinitions.xaml
    /// </summary>
    public partial class UserControlListTestResultDefinitions : UserControl
    {
        public UserControlListTestResultDefinitions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sorts the caller's list in place, so the caller sees the new order. A null list gives an
        /// empty panel.
        /// </summary>
        public UserControlListTestResultDefinitions(List<TestResultDefinition> testresultdefinitions)
            : this()
        {
            // De-initializes the child controls so that they no longer receive notifications from the associated TestResultDefinition
            this.stackTestResultDefinitions.Children.Clear();

            if (testresultdefinitions != null)
            {
                // Sort them in order of type
                testresultdefinitions.Sort(CompareTestResultDefinition);

                // Create User Control from each Definition
                foreach (var testResultDefinition in testresultdefinitions)
                {
                    var usercontrol = new UserControlTestResultDefinition(testResultDefinition);
                    // A zero-thickness border used only to give each item a 3-unit margin.
                    var select = new Border();
                    select.BorderThickness = new Thickness(0);
                    select.Margin = new Thickness(3);
                    select.Child = usercontrol;

                    // Add each User Control to the listbox
                    this.stackTestResultDefinitions.Children.Add(select);
                }
            }
        }

        /// <summary>
        /// Comparison function to sort the list test result definitions of different types.
        /// </summary>
        private static int CompareTestResultDefinition(TestResultDefinition def1, TestResultDefinition def2)
        {
            // Null entries sort before all others.
            if (def1 == null && def2 == null) return 0;
            else if (def1 == null) return -1;
            else if (def2 == null) return 1;

            // Orders by TestResultType alone, ascending by its underlying value. List.Sort is not
            // stable, so definitions of equal type may change relative order.
            if (def1.TestResultType == def2.TestResultType) return 0;
            else if (def1.TestResultType < def2.TestResultType) return -1;
            else return 1;
        }
    }
}

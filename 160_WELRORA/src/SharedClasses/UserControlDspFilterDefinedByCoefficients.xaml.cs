/*
 * Lets the user load a filter file into the filter instance the control was built with. That
 * instance is also the DataContext, so bound fields pick up reloaded values through its change
 * notifications. The chosen path goes to Read_MATLAB_FilterDefinition, and any exception is passed
 * to HandleException instead of leaving the click handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WELRORA.UtilsManaged45;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Lets the operator set the filter definition (numerator and denominator) as defined in the DSP Technical System
    /// Requirements (page 11 and 12) and in DSP AIG (page 29)
    /// </summary>
    public partial class UserControlDspFilterDefinedByCoefficients : UserControl
    {
        private DspFilterDefinedByCoefficients dspFilterDefinedByCoefficients;
        /// <summary>
        /// This constructor leaves the filter field null; a click then fails inside the try block
        /// and is handled there.
        /// </summary>
        public UserControlDspFilterDefinedByCoefficients()
        {
            InitializeComponent();
        }

        public UserControlDspFilterDefinedByCoefficients(DspFilterDefinedByCoefficients dspFilterDefinedByCoefficients) : this()
        {
            DataContext = dspFilterDefinedByCoefficients;
            this.dspFilterDefinedByCoefficients = dspFilterDefinedByCoefficients;
        }

        private void btnReadFromFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this, "btnReadFromFile_Click");
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "file with filter coefficients (*.fcf)|*.fcf|C header file (*.h)|*.h|All files (*.*)|*.*";
                // FilterIndex is one-based, so the .fcf filter is preselected.
                openFileDialog.FilterIndex = 1;

                if (openFileDialog.ShowDialog().GetValueOrDefault())
                {
                    dspFilterDefinedByCoefficients.Read_MATLAB_FilterDefinition(openFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}

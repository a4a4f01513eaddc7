/*
 * Builds an editor for a matrix element entry. The entry constructor fills one lookup from element
 * numbers to display strings, binds the entry as data context, and gives that same lookup to both
 * the column and row combo boxes. The parameterless constructor only loads the layout and leaves
 * everything unbound.
 */
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using WELRORA.UtilsManaged;
using System;
using WELRORA.UtilsManaged45;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditMatrixElementCommandParameter.xaml
    /// </summary>
    public partial class UserControlEditMatrixElementCommandParameter : UserControl
    {
        #region local members

        private MatrixElementEntry _MatrixElementEntry;

        /// <summary>
        /// Keys run from -2 to 100, and each value is the converter's text for that key.
        /// </summary>
        private Dictionary<int, string> Elements;

        #endregion

        #region constructors & distructors

        public UserControlEditMatrixElementCommandParameter()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditMatrixElementCommandParameter(MatrixElementEntry automationEntry) : this()
        {
            if (automationEntry == null)
                return;

            _MatrixElementEntry = automationEntry;

            FillElements();

            DataContext = _MatrixElementEntry;

            comboColElements.ItemsSource = Elements;
            comboRowElements.ItemsSource = Elements;
        }

        #endregion

        #region local methodes

        private void FillElements()
        {
            Elements = new Dictionary<int, string>();

            MatrixElementNrToString matrixElementNrToString = new MatrixElementNrToString();

            // Dependent to matrixElementNrToString 
            for (int iCounter = -2; iCounter <= 100; iCounter++)
            {
                // The converter is called directly with the invariant culture and its result
                // turned into text, so key 5 maps to whatever Convert returns for 5. Each key is
                // visited once, so Add meets no duplicate.
                Elements.Add(iCounter, matrixElementNrToString.Convert(iCounter, typeof(String), null, System.Globalization.CultureInfo.InvariantCulture).ToString());
            }
        }

        #endregion
    }
}

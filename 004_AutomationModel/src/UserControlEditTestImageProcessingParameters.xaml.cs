/*
 * Edits a test image processing entry. It binds the entry, hosts a choices control built from the
 * entry and the given choices, and fills the start and end point borders with vector editors bound
 * to those points.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using WELRORA.SharedClasses;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditTestImageProcessingParameters.xaml
    /// </summary>
    public partial class UserControlEditTestImageProcessingParameters : UserControl
    {
        #region local members

        private TestImageProcessingEntry _TestImageProcessingEntry;

        #endregion

        #region constructors & distructors

        public UserControlEditTestImageProcessingParameters()
        {
            // InitializeComponent 
            InitializeComponent();
        }

        public UserControlEditTestImageProcessingParameters(TestImageProcessingEntry automationEntry, Dictionary<int, string> choices) : this()
        {
            if (automationEntry == null)
                return;

            // A null entry or null choices returns before any binding and leaves the control
            // empty.
            if (choices == null)
                return;

            _TestImageProcessingEntry = automationEntry;
            DataContext = _TestImageProcessingEntry;

            coChoices.Content = new UserControlDefinitionChoices(automationEntry, choices);

            // Each border gets an editor only when its point exists, so one may be shown while the
            // other stays empty.
            if (_TestImageProcessingEntry.StartPoint != null)
            {
                borderStartPoint.DataContext = _TestImageProcessingEntry.StartPoint;
                borderStartPoint.Child = new UserControlBaseXYZPVectorUserUnits();
            }

            if (_TestImageProcessingEntry.EndPoint != null)
            {
                borderEndPoint.DataContext = _TestImageProcessingEntry.EndPoint;
                borderEndPoint.Child = new UserControlBaseXYZPVectorUserUnits();
            }
        }

        #endregion
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WELRORA.DatabaseFunctionality;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// in order to be able to have control of the order of the labels, we switch from datagrids to this. More control more fun! (control fetishist)
    /// </summary>
    public partial class ListControlMeasurementResult : UserControl
    {
        public ListControlMeasurementResult()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows one measurement result in three columns: result type, fail limits, value.
        /// </summary>
        public ListControlMeasurementResult(TestResultDefinition resultdefinition, ITestResult result, MRES_MeasurementResults mres) 
            : this()
        {
            SPCvalues data = new SPCvalues
            {
                Value = mres.MRES_Correlation * mres.MRES_Result,
                LFL = mres.MRES_LFL,
                UFL = mres.MRES_UFL,
                Unit = UnitCurrentTestResultPreset.Unit,
                TestType = resultdefinition.TestResultType
            };
            // The XAML binds LFL, UFL and Value to this struct.
            DataContext = data;

            // Set directly, because the result-type column has no binding.
            textResultType.Text = resultdefinition.TestResultType.ToString();

        }
    }
        public struct SPCvalues
        {
            public double Value { get; set; }
            public double LFL { get; set; }
            public double UFL { get; set; }
            public string Unit { get; set; }
            public TestResultType TestType { get; set; }
        }
}

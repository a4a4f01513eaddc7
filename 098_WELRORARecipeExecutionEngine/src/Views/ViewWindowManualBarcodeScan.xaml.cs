/*
 * Partial class that pairs XAML markup with a constructor that loads it.
 */
namespace WELRORA.RecipeExecutionEngine.Views
{
    /// <summary>
    /// ViewWindowManualBarcodeScan.xaml 的互動邏輯
    /// </summary>
    public partial class ViewWindowManualBarcodeScan
    {
        public ViewWindowManualBarcodeScan()
        {
            // Builds the XAML-declared element tree; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}

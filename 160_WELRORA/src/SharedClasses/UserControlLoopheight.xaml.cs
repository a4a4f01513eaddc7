/*
 * Code-behind for loop height settings. It fills in the unit labels and swaps in the touchdown
 * parameter view whenever a Loopheight becomes the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace WELRORA.SharedClasses
{
    public partial class UserControlLoopheight : UserControl
    {
        public UserControlLoopheight()
        {
            InitializeComponent();
            //Add Units
            tbWireDiameterUnit.Text = UnitLengthPreset.Unit;
            tbHookDiameterUnit.Text = UnitLengthPreset.Unit;
            tbForceUnit.Text = UnitForcePreset.Unit;

            // If the new DataContext is not a Loopheight or has no touchdown, the placeholder
            // keeps its previous content.
            DataContextChanged += (s, e) =>
            {
                var loopheight = DataContext as Loopheight;
                if (loopheight != null)
                {
                    if (loopheight.LoopheightTouchdown != null)
                        placeHolderLoopheightTouchdownParameters.Content = loopheight.LoopheightTouchdown.GetUiElementTouchdownParameters();
                }

            };
        }
    }
}

/*
 * Edits a pattern entry bound as data context, and collapses the description label and box for a
 * repeat pattern entry.
 */
using System.Windows.Controls;
using System.Windows;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditPattern.xaml
    /// </summary>
    public partial class UserControlEditPattern : UserControl
    {
        public UserControlEditPattern()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditPattern(AutomationEntry automationPattern) : this()
        {
            // The type test also matches subclasses, and a null entry is still bound, with both
            // fields left visible.
            if (automationPattern is RepeatPatternEntry)
            {          
                txDescription.Visibility = Visibility.Collapsed;
                tbDescription.Visibility = Visibility.Collapsed;
            }

            DataContext = automationPattern;
        }
    }
}

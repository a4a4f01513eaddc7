/*
 * Shows the separators an export format can use in two lists, predefined and customized. Both come
 * from the given choices object, which is also the data context.
 */
using System.Windows.Controls;

namespace WELRORA.SPCTokenExportFormatter.UserControls
{
    /// <summary>The separators an export format can choose from: predefined and customized.</summary>
    public partial class UserControlTokenChoices : UserControl
    {
        public UserControlTokenChoices()
        {
            InitializeComponent();
        }

        public UserControlTokenChoices(ISPCChoices choices)
            : this()
        {
            DataContext = choices;
            // When choices is null, both lists get a null source and stay empty.
            listPredefined.ItemsSource = choices?.PredefinedSeparators;
            listCustomized.ItemsSource = choices?.CustomizedSeparators;
        }
    }
}

using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// Interaction logic for the dialog selecting an object from a list.
    /// </summary>
    public partial class WindowSelectObjectFromListDialog : Window
    {
        /// <summary>
        /// Parameterless constructor used by XAML. It only loads the component.
        /// </summary>
        public WindowSelectObjectFromListDialog()
        {
            InitializeComponent();
        }
    }

}

/*
 * Edits a saved query through bindings to the QUER_Queries object passed in, with the name field
 * limited to the database column length; OK only closes and does not save.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowQuery.xaml
    /// </summary>
    public partial class WindowQuery : Window
    {
        public WindowQuery()
        {
            this.InitializeComponent();
        }

        public WindowQuery(Window owner,ITesterRepository repository, QUER_Queries query)
            : this()
        {
            this.Owner = owner;

            // Bindings in the XAML work on the query object itself.
            this.DataContext = query;
            //Limit to max field length from database
            quer_name.MaxLength = repository.GetMaxLength(typeof(QUER_Queries), "QUER_QueryName");

            
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

/*
 * Fills a list item with the editor of the command the item shows.
 */
using WELRORA.UtilsManaged45;
using System.Windows;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// Interaction logic for CommandListBoxItem.xaml
    /// </summary>
    public partial class CommandListBoxItem 
    {
        public CommandListBoxItem()
        {
            InitializeComponent();
            // DataContext is usually set only after construction, hence Loaded; a DataContext that
            // is not a command leaves Content unchanged.
            this.Loaded += (s, e) =>
            {
                IImageProcessingCommand icmd = this.DataContext as IImageProcessingCommand;
                if (null != icmd)
                    this.Content = icmd.GetUserControl();
            };
        }
    }
}

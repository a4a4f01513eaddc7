/*
 * Shows a move entry for editing and puts its absolute/relative flag behind a Yes/No prompt. The
 * check box handlers compare the box with IsRelativeMove, ask only on a real change, set the flag
 * on Yes and put the box back on No.
 */
using System.Windows.Controls;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using AutomationModel.Entries;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditMoveCommand.xaml
    /// </summary>
    public partial class UserControlEditMoveCommand : UserControl
    {
        #region local members
        #endregion


        public UserControlEditMoveCommand()
        {
            // InitializeComponent 
            InitializeComponent();
        }


        public UserControlEditMoveCommand(MoveEntry moveEntry) : this()
        {
            

            if(moveEntry == null)
                return;


            DataContext = moveEntry;

            // Checked also fires when the No branch of the Unchecked handler puts the box back.
            // IsRelativeMove is still true then, so no second prompt appears.
            checkRelative.Checked += (s, e) =>
            {
                if (!moveEntry.IsRelativeMove)
                {                    
                    if (WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), "Move will change from absolute to relative. After confirming make sure to click Refresh to recalculate the position. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        moveEntry.IsRelativeMove = true;
                       
                    }
                    else
                    {
                        // Putting the box back fires Unchecked, which finds the flag still false
                        // and does nothing.
                        checkRelative.IsChecked = false;
                    }
                }

            };

            checkRelative.Unchecked += (s, e) =>
            {
                if (moveEntry.IsRelativeMove)
                {

                    if (WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), "Move will change from relative to absolute. After confirming make sure to click Refresh to recalculate the position. Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        moveEntry.IsRelativeMove = false;            
                    }
                    else
                    {
                        checkRelative.IsChecked = true;
                    }
                }

            };

            // The position editor is created only when a position exists, and it reaches the
            // vector through the border's data context.
            if (moveEntry.MovePosition != null)
            {
                borderPosition.DataContext = moveEntry.MovePosition;
                borderPosition.Child = new UserControlBaseXYZPVectorUserUnits();
            }
        }
    }
}

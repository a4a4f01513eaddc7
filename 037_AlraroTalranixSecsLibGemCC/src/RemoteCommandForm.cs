/*
 * Lets the user edit the remote commands in the equipment configuration held by the main form's
 * shared instance, along with each command's parameters. The upper list is rebuilt from the
 * command collection after each add, edit or delete. Each row's Tag holds the live RemoteCommand
 * object, so the handlers change that object directly. Selecting exactly one command fills the
 * lower list with its parameters. Adding or deleting a parameter needs that single selection. In
 * read-only mode the editing buttons are hidden and both lists are for viewing only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.GemCC
{
    public partial class RemoteCommandForm : GemCcForm
    {
        public RemoteCommandForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The buttons are hidden before the list is filled. Read-only mode therefore never shows
        /// an editing control.
        /// </summary>
        private void RemoteCommandForm_Load(object sender, EventArgs e)
        {
            if (Program.ReadOnly)
            {
                buttonAdd.Visible = false;
                buttonDelete.Visible = false;
                buttonEdit.Visible = false;
                buttonAddVariable.Visible = false;
                buttonDeleteVariable.Visible = false;
            }
            FillCommandList();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddRemoteCommandForm frm = new AddRemoteCommandForm();
            if (frm.ShowDialog() == DialogResult.OK)
            {
                // The dialog's remote flag chooses between exactly two states: checked gives
                // OnlineRemote, unchecked gives OnlineLocal.
                RemoteCommand rc = new RemoteCommand(frm.CommandName, frm.Description);
                if (frm.IsRemote) rc.AllowedState = Common.GemControlState.OnlineRemote;
                else rc.AllowedState = Common.GemControlState.OnlineLocal;
                MainForm.GetInstace().EqConfig.CommandCollection.Add(rc);
                FillCommandList();
            }
        }

        private void FillCommandList()
        {
            // Clearing first stops rows from being duplicated, because every add, edit and delete
            // calls this method again.
            listViewCommands.Items.Clear();
            foreach (RemoteCommand rc in MainForm.GetInstace().EqConfig.CommandCollection.Values)
            {
                ListViewItem i = new ListViewItem(rc.Name);
                // The Tag is the only link from a row back to its command object. The edit, delete
                // and parameter handlers cast it back.
                i.Tag = rc;
                i.SubItems.Add(rc.Definition);
                i.SubItems.Add(rc.AllowedState.ToString());
                listViewCommands.Items.Add(i);
            }
        }

        private void FillCommandParamList(RemoteCommand c)
        {
            listViewParam.Items.Clear();
            foreach (RemoteCommandParameter rcp in c.CommandParameter)
            {
                ListViewItem i = new ListViewItem(rcp.Name);
                i.Tag = rcp;
                i.SubItems.Add(rcp.Format.ToString());
                listViewParam.Items.Add(i);
            }
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            if (listViewCommands.SelectedItems.Count > 0)
            {
                AddRemoteCommandForm frm = new AddRemoteCommandForm();
                // The add dialog is reused for editing by relabelling it and filling it from each
                // selected command.
                frm.ButtonName = "Apply";
                frm.Text = "Edit remote command";
                foreach (ListViewItem item in listViewCommands.SelectedItems)
                {
                    RemoteCommand rc = (RemoteCommand)item.Tag;
                    frm.CommandName = rc.Name;
                    frm.Description = rc.Definition;
                    frm.IsRemote = (rc.AllowedState == Common.GemControlState.OnlineRemote);
                    // With several commands selected, a dialog opens for each one in turn.
                    // Cancelling a dialog skips only that command.
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // If one of these setters throws, the assignments after it for this
                            // command are skipped and "Invalid command" is shown. The loop then
                            // moves on to the next selected command.
                            rc.Name = frm.CommandName;
                            rc.Definition = frm.Description;
                            if (frm.IsRemote) rc.AllowedState = Common.GemControlState.OnlineRemote;
                            else rc.AllowedState = Common.GemControlState.OnlineLocal;
                            FillCommandList();
                        }
                        catch
                        {
                            MessageBox.Show("Invalid command");
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("No Items selected");
            }
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            // With no command selected, nothing happens and no message is shown.
            if (listViewCommands.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure to delete the selected command(s)?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                foreach (ListViewItem item in listViewCommands.SelectedItems)
                {
                    RemoteCommand rc = (RemoteCommand)item.Tag;
                    // Commands are removed by their current Name, which matches how this
                    // collection is looked up.
                    MainForm.GetInstace().EqConfig.CommandCollection.Remove(rc.Name);
                }
                FillCommandList();
            }
        }

        private void buttonAddVariable_Click(object sender, EventArgs e)
        {
            // Exactly one command must be selected. Selecting several commands also shows "Select
            // command first."
            if (listViewCommands.SelectedItems.Count == 1)
            {
                AddCommandParamForm frm = new AddCommandParamForm();
                // Pressing OK with an empty parameter name adds nothing.
                if (frm.ShowDialog() == DialogResult.OK && frm.ParameterName.Length > 0)
                {
                    RemoteCommand rc = (RemoteCommand)listViewCommands.SelectedItems[0].Tag;
                    RemoteCommandParameter rcp = new RemoteCommandParameter(frm.ParameterName);
                    rcp.Format = frm.Format;
                    rc.CommandParameter.Add(rcp);
                    FillCommandParamList(rc);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Select command first.");
            }
        }

        private void listViewCommands_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With no command or several commands selected, the parameter list keeps its previous
            // rows.
            if (listViewCommands.SelectedItems.Count == 1)
            {
                RemoteCommand rc = (RemoteCommand)listViewCommands.SelectedItems[0].Tag;
                FillCommandParamList(rc);
            }
        }

        private void buttonDeleteVariable_Click(object sender, EventArgs e)
        {
            // Nothing happens, and no message is shown, unless exactly one command and at least
            // one parameter are selected.
            if (listViewCommands.SelectedItems.Count == 1 &&
                listViewParam.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure to delete the selected command parameters(s)?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                    return;
                // Each parameter is removed from the selected command by the object stored in its
                // row's Tag. The list is rebuilt once, after the loop.
                RemoteCommand rc = (RemoteCommand)listViewCommands.SelectedItems[0].Tag;
                foreach (ListViewItem item in listViewParam.SelectedItems)
                {
                    RemoteCommandParameter rcp = (RemoteCommandParameter)item.Tag;
                    rc.CommandParameter.Remove(rcp);
                }
                FillCommandParamList(rc);
                
            }
        }
    }
}

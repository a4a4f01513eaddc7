/*
 * Provides a Windows Forms editor for the event reports and their variable ids held in the shared
 * equipment configuration, reached through MainForm.GetInstace().EqConfig. The upper list shows
 * the reports in EventReportCollection. Selecting a report fills the lower list with those of its
 * variable ids that resolve in VariableCollection. Report add, edit and delete, and variable add
 * and remove, write straight into the configuration collections and then rebuild the affected list
 * from them. Each list row keeps its model object in Tag, which the handlers cast back. In
 * read-only mode the Load handler hides the editing buttons and detaches both context menus.
 */
namespace Alraro.Talranix.SecsLib.GemCC
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Gem;
    using Gem.DataCollection;
    using Items;
    using Alraro.Talranix.SecsLib.Gem;

    /// <summary>
    /// All controls and event wiring are created in InitializeComponent, which the constructor
    /// calls before anything else.
    /// </summary>
    public class ReportForm : GemCcForm
    {
        /// <summary>
        /// Owns the two context menus, which are created with it, and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private ListView listViewReport;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button buttonEdit;
        private Button buttonDelete;
        private Button buttonAdd;
        private ListView listViewVariable;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private Button buttonDeleteVariable;
        private Button buttonAddVariable;
        /// <summary>
        /// Context menu for the report list; the Tag strings of its items decide which entries
        /// listViewReport_MouseUp enables.
        /// </summary>
        private ContextMenuStrip contextMenuStrpEventReport;
        private ToolStripMenuItem toolStripMenuItemAdd;
        private ToolStripMenuItem toolStripMenuItemEdit;
        private ToolStripMenuItem toolStripMenuItemDelete;
        /// <summary>
        /// Context menu for the variable list, enabled by the same Tag rule in
        /// listViewVariable_MouseUp.
        /// </summary>
        private ContextMenuStrip contextMenuStripVariable;
        private ToolStripMenuItem toolStripMenuItemAddVariable;
        private ToolStripMenuItem toolStripMenuItemDeleteVariable;
        private ToolStripMenuItem addVariableToolStripMenuItem;
        private ColumnHeader columnHeader5;
        private Button buttonRefresh;

        public ReportForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each selected report refills the variable list in turn, so with several selected the
        /// last one ends up shown. When the selection becomes empty the loop does not run and the
        /// lower list keeps its old rows.
        /// </summary>
        private void listViewReport_SelectedIndexChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem selectedItem in this.listViewReport.SelectedItems)
            {
                // Tag holds the EventReport that FillReportList stored on the row.
                EventReport report = (EventReport)selectedItem.Tag;
                this.FillVariableList(report);
            }
        }
     
        private void buttonAddVariable_Click(object sender, EventArgs e)
        {
            // The dialog is shown only after the check below confirms that at least one report is
            // selected.
            AddVariableToReportForm frmAddVariableToReport = new AddVariableToReportForm();
            // A report must be selected so that variables can be added to it

            if (this.listViewReport.SelectedItems.Count == 0)
            {
                MessageBox.Show("No Item(s) selected!");
                return;
            }

            // The chosen variables are added to every selected report. A row whose Tag is not a
            // VariableItem makes the cast throw and shows the message. Ids added before the throw
            // stay in the report.
            if (frmAddVariableToReport.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    foreach (ListViewItem item in this.listViewReport.SelectedItems)
                    {
                        EventReport tempRep = (EventReport)item.Tag;

                        foreach (ListViewItem altItem in frmAddVariableToReport.SelectedItems)
                        {
                            // Only the variable id is stored; FillVariableList later resolves it
                            // against VariableCollection.
                            tempRep.Variables.Add(((VariableItem)altItem.Tag).VId);
                        }
                        // Refreshing after each report means the last selected report is the one
                        // left on screen.
                        this.FillVariableList(tempRep);
                    }
                }
                catch
                {
                    MessageBox.Show("Invalid variable");
                }
            }
        }

        /// <summary>
        /// Removes the selected variable ids from every selected report, after a Yes/No
        /// confirmation.
        /// </summary>
        private void buttonDeleteVariable_Click(object sender, EventArgs e)
        {
            if (this.listViewVariable.SelectedItems.Count > 0)
            {
                if (MessageBox.Show("Are you sure to delete the selected variable(s) from report?", "Warning",
                    MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }

                foreach (ListViewItem lviEvr in this.listViewReport.SelectedItems)
                {
                    EventReport evr = (EventReport) lviEvr.Tag;
                    // Looks the report up again by RptId so the removal acts on the instance held
                    // in EventReportCollection, not only on the row's Tag reference.
                    evr = MainForm.GetInstace().EqConfig.EventReportCollection[evr.RptId];

                    foreach (ListViewItem lvi in this.listViewVariable.SelectedItems)
                    {
                        VariableItem record = (VariableItem) lvi.Tag;
                        // Removal is by VId, so one selected variable row takes that id out of
                        // each selected report.
                        evr.Variables.Remove(record.VId);
                    }
                    this.FillVariableList(evr);
                }
            }
            else
            {
                MessageBox.Show("No Item(s) selected!");
            }
        }
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddReportForm frmAddReport = new AddReportForm();
            if (frmAddReport.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The Id text is parsed as ushort and widened to uint, so only 0 to 65535 is
                    // accepted. For example, "12" gives report 12, while "70000" or "abc" throws.
                    // Any exception from parsing or from Add shows the message below.
                    EventReport evr = new EventReport((uint)ushort.Parse(frmAddReport.Id), frmAddReport.Description);
                    MainForm.GetInstace().EqConfig.EventReportCollection.Add(evr);
                }
                catch
                {
                    MessageBox.Show("Invalid Event Report");
                }
                // The list is rebuilt whether or not the add succeeded.
                this.FillReportList();
            }
        }


        /// <summary>
        /// Rebuilds the report list from the collection's Values, with the id in the first column
        /// and the description in the second, matching the two headers.
        /// </summary>
        private void FillReportList()
        {
            this.listViewReport.Items.Clear();
            foreach (EventReport evr in MainForm.GetInstace().EqConfig.EventReportCollection.Values)
            {
                ListViewItem item = new ListViewItem(evr.RptId.Value.ToString());
                item.Tag = evr;
                item.SubItems.Add(evr.Description);
                this.listViewReport.Items.Add(item);
            }
        }


        /// <summary>
        /// Ids missing from VariableCollection are skipped without notice, so the list can show
        /// fewer rows than the report holds. Columns are id, name and classification.
        /// </summary>
        private void FillVariableList(EventReport eventReport)
        {
            this.listViewVariable.Items.Clear();
            foreach (UInt4Item u4 in eventReport.Variables)
            {
                if (MainForm.GetInstace().EqConfig.VariableCollection.ContainsKey(u4))
                {
                    VariableItem vi = MainForm.GetInstace().EqConfig.VariableCollection[u4];
                    ListViewItem item = new ListViewItem(vi.VId.Value.ToString());
                    item.Tag = vi;
                    item.SubItems.Add(vi.Name);
                    item.SubItems.Add(vi.Classification.ToString());
                    this.listViewVariable.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// One dialog instance is reused for each selected report in turn, with its fields reloaded
        /// from that report before each ShowDialog.
        /// </summary>
        private void buttonEdit_Click(object sender, EventArgs e)
        {
            AddReportForm frmAddReport = new AddReportForm();
            if (this.listViewReport.SelectedItems.Count > 0)
            {
                frmAddReport.ButtonName = "Apply";
                frmAddReport.Text = "Edit Event Report";
                foreach (ListViewItem selectedItem in this.listViewReport.SelectedItems)
                {
                    EventReport evr = (EventReport)selectedItem.Tag;
                    frmAddReport.Description = evr.Description;
                    frmAddReport.Id = evr.RptId.Value.ToString();
                    if (frmAddReport.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            evr.Description = frmAddReport.Description;
                            // The description is assigned before the Id is converted, so a
                            // conversion failure still leaves the new description on the report.
                            var rptId = EventReport.CreateRptId(frmAddReport.Id);
                            var reports = MainForm.GetInstace().EqConfig.EventReportCollection;
                            // The collection is keyed by RptId, so a changed Id is stored again under the new key.
                            if (!rptId.Equals(evr.RptId) && reports.ContainsKey(rptId))
                                throw new ArgumentException("Report Id already exists");
                            // The collection is keyed by RptId, so the report is removed under its
                            // old key and added under the new one. An unchanged Id is removed and
                            // re-added under the same key. Editing report 5 to 7 while 7 exists
                            // throws before anything is removed.
                            reports.Remove(evr.RptId);
                            evr.RptId = rptId;
                            reports.Add(evr);
                            this.FillReportList();
                        }
                        catch
                        {
                            MessageBox.Show("Invalid event report");
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("No Items selected");
            }
        }

        /// <summary>
        /// Deletes the selected reports after confirmation, but refuses any report still linked by
        /// a collection event.
        /// </summary>
        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (this.listViewReport.SelectedItems.Count > 0)
            {
                // Every collection event is scanned for a reference to each report before it is
                // removed.
                CollectionEventCollection cec = MainForm.GetInstace().EqConfig.EventCollection;
                if (MessageBox.Show("Are you sure to delete the selected report(s)?", "Warning",
                    MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
                foreach (ListViewItem selectedItem in this.listViewReport.SelectedItems)
                {
                    EventReport evr = (EventReport)selectedItem.Tag;
                    foreach (CollectionEvent ev in cec.Values)
                    {
                        // The first linked report stops the whole handler, so reports later in the
                        // selection are not processed.
                        if (ev.EventReports.Contains(evr.RptId))
                        {
                            MessageBox.Show("Event Report is in used by a Collection Event", "Error");
                            return;
                        }
                    }
                    MainForm.GetInstace().EqConfig.EventReportCollection.Remove(evr.RptId);
                }
                this.FillReportList();
                // The variable list is cleared because the report it showed may have been deleted.
                this.listViewVariable.Items.Clear();
            }
        }

        /// <summary>
        /// Hides the add, edit and delete buttons for both lists in read-only mode and detaches
        /// both context menus. The Refresh button stays visible, and the report list is filled in
        /// either mode.
        /// </summary>
        private void ReportsForm_Load(object sender, EventArgs e)
        {
            if (Program.ReadOnly)
            {
                this.buttonAdd.Visible =
                    this.buttonDelete.Visible =
                        this.buttonEdit.Visible = this.buttonAddVariable.Visible = this.buttonDeleteVariable.Visible = false;
                this.listViewReport.ContextMenuStrip = null;
                this.listViewVariable.ContextMenuStrip = null;
            }
            this.FillReportList();
        }

        /// <summary>
        /// The menu items forward through the virtual On… methods rather than calling the button
        /// handlers directly, so a subclass override applies to both buttons and menus.
        /// </summary>
        private void toolStripMenuItemAdd_Click(object sender, EventArgs e)
        {
            this.OnAddReportEvent(sender, e);
        }

        private void toolStripMenuItemEdit_Click(object sender, EventArgs e)
        {
            this.OnEditReportEvent(sender, e);
        }

        private void toolStripMenuItemDelete_Click(object sender, EventArgs e)
        {
            this.OnDeleteReportEvent(sender, e);
        }

        /// <summary>
        /// On a right-click with reports selected, every item whose Tag is not "add" is enabled and
        /// Add is disabled. With nothing selected this is reversed. For example, with one report
        /// selected, Edit, Delete and Add Variable are enabled and Add is disabled. Each item needs
        /// a non-null Tag, since ToString is called on it.
        /// </summary>
        private void listViewReport_MouseUp(object sender, MouseEventArgs e)
        {
            //check if right button pressed then update the context menu items
            if (e.Button == MouseButtons.Right && !Program.ReadOnly)
            {
                if (this.listViewReport.SelectedItems.Count > 0)
                {
                    // The assignments do not depend on the selected row, so repeating them once
                    // per selected item gives the same result as doing them once.
                    foreach (ListViewItem selectedItem in this.listViewReport.SelectedItems)
                    {
                        foreach (ToolStripMenuItem tsi in
                            this.listViewReport.ContextMenuStrip.Items)
                        {
                            if (tsi.Tag.ToString() != "add")
                            {
                                tsi.Enabled = true;
                            }
                            else
                            {
                                tsi.Enabled = false;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToolStripMenuItem tsi in
                        this.listViewReport.ContextMenuStrip.Items)
                    {
                        if (tsi.Tag.ToString() != "add")
                        {
                            tsi.Enabled = false;
                        }
                        else
                        {
                            tsi.Enabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default implementations route to the matching button handlers.
        /// </summary>
        protected virtual void OnAddReportEvent(object sender, EventArgs e)
        {
            this.buttonAdd_Click(sender, e);
        }

        protected virtual void OnEditReportEvent(object sender, EventArgs e)
        {
            this.buttonEdit_Click(sender, e);
        }

        protected virtual void OnDeleteReportEvent(object sender, EventArgs e)
        {
            this.buttonDelete_Click(sender, e);
        }

        protected virtual void OnAddVariableEvent(object sender, EventArgs e)
        {
            this.buttonAddVariable_Click(sender, e);
        }

        protected virtual void OnDeleteVariableEvent(object sender, EventArgs e)
        {
            this.buttonDeleteVariable_Click(sender, e);
        }

        /// <summary>
        /// Applies the same enabling rule to the variable menu; Remove has Tag "deleteReport", so
        /// it follows the not-"add" branch.
        /// </summary>
        private void listViewVariable_MouseUp(object sender, MouseEventArgs e)
        {
            //check if right button pressed then update the context menu items
            if (e.Button == MouseButtons.Right && !Program.ReadOnly)
            {
                if (this.listViewVariable.SelectedItems.Count > 0)
                {
                    foreach (ListViewItem selectedItem in this.listViewVariable.SelectedItems)
                    {
                        foreach (ToolStripMenuItem tsi in
                            this.listViewVariable.ContextMenuStrip.Items)
                        {
                            if (tsi.Tag.ToString() != "add")
                            {
                                tsi.Enabled = true;
                            }
                            else
                            {
                                tsi.Enabled = false;
                            }
                        }
                    }
                }
                else
                {
                    foreach (ToolStripMenuItem tsi in
                        this.listViewVariable.ContextMenuStrip.Items)
                    {
                        if (tsi.Tag.ToString() != "add")
                        {
                            tsi.Enabled = false;
                        }
                        else
                        {
                            tsi.Enabled = true;
                        }
                    }
                }
            }
        }

        private void toolStripMenuItemAddVariable_Click(object sender, EventArgs e)
        {
            this.OnAddVariableEvent(sender, e);
        }

        private void toolStripMenuItemDeleteVariable_Click(object sender, EventArgs e)
        {
            this.OnDeleteVariableEvent(sender, e);
        }

        /// <summary>
        /// This entry sits in the report list's menu, letting variables be added from the upper
        /// list as well.
        /// </summary>
        private void addVariableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OnAddVariableEvent(sender, e);
        }

        /// <summary>
        /// Only the report list is rebuilt; the variable list keeps its current rows.
        /// </summary>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            this.FillReportList();
        }

        /// <summary>
        /// Disposes the component container, which holds both context menus, before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout; every context menu item starts disabled until a right-click enables
        /// it, and the read-only check happens later, in the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.listViewReport = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.contextMenuStrpEventReport = new ContextMenuStrip(this.components);
            this.toolStripMenuItemAdd = new ToolStripMenuItem();
            this.toolStripMenuItemEdit = new ToolStripMenuItem();
            this.toolStripMenuItemDelete = new ToolStripMenuItem();
            this.addVariableToolStripMenuItem = new ToolStripMenuItem();
            this.buttonEdit = new Button();
            this.buttonDelete = new Button();
            this.buttonAdd = new Button();
            this.listViewVariable = new ListView();
            this.columnHeader3 = new ColumnHeader();
            this.columnHeader4 = new ColumnHeader();
            this.columnHeader5 = new ColumnHeader();
            this.contextMenuStripVariable = new ContextMenuStrip(this.components);
            this.toolStripMenuItemAddVariable = new ToolStripMenuItem();
            this.toolStripMenuItemDeleteVariable = new ToolStripMenuItem();
            this.buttonDeleteVariable = new Button();
            this.buttonAddVariable = new Button();
            this.buttonRefresh = new Button();
            this.contextMenuStrpEventReport.SuspendLayout();
            this.contextMenuStripVariable.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewReport
            // 
            this.listViewReport.Activation = ItemActivation.TwoClick;
            this.listViewReport.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewReport.ContextMenuStrip = this.contextMenuStrpEventReport;
            this.listViewReport.FullRowSelect = true;
            this.listViewReport.GridLines = true;
            this.listViewReport.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewReport.Location = new Point(21, 77);
            this.listViewReport.Name = "listViewReport";
            this.listViewReport.Size = new Size(455, 250);
            this.listViewReport.TabIndex = 4;
            this.listViewReport.UseCompatibleStateImageBehavior = false;
            this.listViewReport.View = View.Details;
            this.listViewReport.SelectedIndexChanged += new EventHandler(this.listViewReport_SelectedIndexChanged);
            this.listViewReport.MouseUp += new MouseEventHandler(this.listViewReport_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Report ID";
            this.columnHeader1.Width = 80;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Report Name";
            this.columnHeader2.Width = 370;
            // 
            // contextMenuStrpEventReport
            // 
            this.contextMenuStrpEventReport.Items.AddRange(new ToolStripItem[] {
            this.toolStripMenuItemAdd,
            this.toolStripMenuItemEdit,
            this.toolStripMenuItemDelete,
            this.addVariableToolStripMenuItem});
            this.contextMenuStrpEventReport.Name = "contextMenuStripEnableEvent";
            this.contextMenuStrpEventReport.Size = new Size(146, 92);
            // 
            // toolStripMenuItemAdd
            // 
            this.toolStripMenuItemAdd.Enabled = false;
            this.toolStripMenuItemAdd.Image = Properties.Resources.report_add;
            this.toolStripMenuItemAdd.Name = "toolStripMenuItemAdd";
            this.toolStripMenuItemAdd.Size = new Size(145, 22);
            this.toolStripMenuItemAdd.Tag = "add";
            this.toolStripMenuItemAdd.Text = "Add";
            this.toolStripMenuItemAdd.Click += new EventHandler(this.toolStripMenuItemAdd_Click);
            // 
            // toolStripMenuItemEdit
            // 
            this.toolStripMenuItemEdit.Enabled = false;
            this.toolStripMenuItemEdit.Image = Properties.Resources.report_edit;
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Size = new Size(145, 22);
            this.toolStripMenuItemEdit.Tag = "editReport";
            this.toolStripMenuItemEdit.Text = "Edit";
            this.toolStripMenuItemEdit.Click += new EventHandler(this.toolStripMenuItemEdit_Click);
            // 
            // toolStripMenuItemDelete
            // 
            this.toolStripMenuItemDelete.Enabled = false;
            this.toolStripMenuItemDelete.Image = Properties.Resources.report_delete;
            this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
            this.toolStripMenuItemDelete.Size = new Size(145, 22);
            this.toolStripMenuItemDelete.Tag = "deleteReport";
            this.toolStripMenuItemDelete.Text = "Delete";
            this.toolStripMenuItemDelete.Click += new EventHandler(this.toolStripMenuItemDelete_Click);
            // 
            // addVariableToolStripMenuItem
            // 
            this.addVariableToolStripMenuItem.Enabled = false;
            this.addVariableToolStripMenuItem.Image = Properties.Resources.table_add;
            this.addVariableToolStripMenuItem.Name = "addVariableToolStripMenuItem";
            this.addVariableToolStripMenuItem.Size = new Size(145, 22);
            this.addVariableToolStripMenuItem.Tag = "addVariable";
            this.addVariableToolStripMenuItem.Text = "Add Variable";
            this.addVariableToolStripMenuItem.Click += new EventHandler(this.addVariableToolStripMenuItem_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Image = Properties.Resources.report_edit;
            this.buttonEdit.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonEdit.Location = new Point(482, 111);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new Size(75, 28);
            this.buttonEdit.TabIndex = 15;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Image = Properties.Resources.report_delete;
            this.buttonDelete.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonDelete.Location = new Point(482, 145);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new Size(75, 28);
            this.buttonDelete.TabIndex = 14;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Image = Properties.Resources.report_add;
            this.buttonAdd.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonAdd.Location = new Point(482, 77);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(75, 28);
            this.buttonAdd.TabIndex = 13;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            // 
            // listViewVariable
            // 
            this.listViewVariable.Columns.AddRange(new ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listViewVariable.ContextMenuStrip = this.contextMenuStripVariable;
            this.listViewVariable.FullRowSelect = true;
            this.listViewVariable.GridLines = true;
            this.listViewVariable.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewVariable.Location = new Point(22, 344);
            this.listViewVariable.Name = "listViewVariable";
            this.listViewVariable.Size = new Size(454, 96);
            this.listViewVariable.TabIndex = 16;
            this.listViewVariable.UseCompatibleStateImageBehavior = false;
            this.listViewVariable.View = View.Details;
            this.listViewVariable.MouseUp += new MouseEventHandler(this.listViewVariable_MouseUp);
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Variable ID";
            this.columnHeader3.Width = 80;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Variable Name";
            this.columnHeader4.Width = 270;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Classifier";
            this.columnHeader5.Width = 100;
            // 
            // contextMenuStripVariable
            // 
            this.contextMenuStripVariable.Items.AddRange(new ToolStripItem[] {
            this.toolStripMenuItemAddVariable,
            this.toolStripMenuItemDeleteVariable});
            this.contextMenuStripVariable.Name = "contextMenuStripEnableEvent";
            this.contextMenuStripVariable.Size = new Size(125, 48);
            // 
            // toolStripMenuItemAddVariable
            // 
            this.toolStripMenuItemAddVariable.Enabled = false;
            this.toolStripMenuItemAddVariable.Image = Properties.Resources.table_add;
            this.toolStripMenuItemAddVariable.Name = "toolStripMenuItemAddVariable";
            this.toolStripMenuItemAddVariable.Size = new Size(124, 22);
            this.toolStripMenuItemAddVariable.Tag = "add";
            this.toolStripMenuItemAddVariable.Text = "Add";
            this.toolStripMenuItemAddVariable.Click += new EventHandler(this.toolStripMenuItemAddVariable_Click);
            // 
            // toolStripMenuItemDeleteVariable
            // 
            this.toolStripMenuItemDeleteVariable.Enabled = false;
            this.toolStripMenuItemDeleteVariable.Image = Properties.Resources.table_edit;
            this.toolStripMenuItemDeleteVariable.Name = "toolStripMenuItemDeleteVariable";
            this.toolStripMenuItemDeleteVariable.Size = new Size(124, 22);
            this.toolStripMenuItemDeleteVariable.Tag = "deleteReport";
            this.toolStripMenuItemDeleteVariable.Text = "Remove";
            this.toolStripMenuItemDeleteVariable.Click += new EventHandler(this.toolStripMenuItemDeleteVariable_Click);
            // 
            // buttonDeleteVariable
            // 
            this.buttonDeleteVariable.Image = Properties.Resources.table_delete;
            this.buttonDeleteVariable.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonDeleteVariable.Location = new Point(482, 378);
            this.buttonDeleteVariable.Name = "buttonDeleteVariable";
            this.buttonDeleteVariable.Size = new Size(75, 28);
            this.buttonDeleteVariable.TabIndex = 18;
            this.buttonDeleteVariable.Text = "Delete";
            this.buttonDeleteVariable.UseVisualStyleBackColor = true;
            this.buttonDeleteVariable.Click += new EventHandler(this.buttonDeleteVariable_Click);
            // 
            // buttonAddVariable
            // 
            this.buttonAddVariable.Image = Properties.Resources.table_add;
            this.buttonAddVariable.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonAddVariable.Location = new Point(482, 344);
            this.buttonAddVariable.Name = "buttonAddVariable";
            this.buttonAddVariable.Size = new Size(75, 28);
            this.buttonAddVariable.TabIndex = 17;
            this.buttonAddVariable.Text = "Add";
            this.buttonAddVariable.UseVisualStyleBackColor = true;
            this.buttonAddVariable.Click += new EventHandler(this.buttonAddVariable_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = Properties.Resources.arrow_refresh_small;
            this.buttonRefresh.ImageAlign = ContentAlignment.MiddleLeft;
            this.buttonRefresh.Location = new Point(482, 203);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new Size(75, 28);
            this.buttonRefresh.TabIndex = 20;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new EventHandler(this.buttonRefresh_Click);
            // 
            // ReportForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonDeleteVariable);
            this.Controls.Add(this.buttonAddVariable);
            this.Controls.Add(this.listViewVariable);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.listViewReport);
            this.Name = "ReportForm";
            this.Title = "Reports";
            this.Load += new EventHandler(this.ReportsForm_Load);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.listViewReport, 0);
            this.Controls.SetChildIndex(this.buttonAdd, 0);
            this.Controls.SetChildIndex(this.buttonDelete, 0);
            this.Controls.SetChildIndex(this.buttonEdit, 0);
            this.Controls.SetChildIndex(this.listViewVariable, 0);
            this.Controls.SetChildIndex(this.buttonAddVariable, 0);
            this.Controls.SetChildIndex(this.buttonDeleteVariable, 0);
            this.Controls.SetChildIndex(this.buttonRefresh, 0);
            this.contextMenuStrpEventReport.ResumeLayout(false);
            this.contextMenuStripVariable.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

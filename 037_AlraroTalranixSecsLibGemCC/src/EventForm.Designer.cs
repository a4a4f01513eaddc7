namespace Alraro.Talranix.SecsLib.GemCC
{
    partial class EventForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewEvent = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStripEvent = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemEnable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDisable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemRaise = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonEditEvent = new System.Windows.Forms.Button();
            this.buttonAddEvent = new System.Windows.Forms.Button();
            this.buttonDeleteEvent = new System.Windows.Forms.Button();
            this.buttonRaiseEvent = new System.Windows.Forms.Button();
            this.listViewEventReport = new System.Windows.Forms.ListView();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStripReport = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemAddReport = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDeleteReport = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonAddReport = new System.Windows.Forms.Button();
            this.buttonDeleteReport = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.contextMenuStripEvent.SuspendLayout();
            this.contextMenuStripReport.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Size = new System.Drawing.Size(693, 3);
            // 
            // listViewEvent
            // 
            this.listViewEvent.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.listViewEvent.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listViewEvent.ContextMenuStrip = this.contextMenuStripEvent;
            this.listViewEvent.FullRowSelect = true;
            this.listViewEvent.GridLines = true;
            this.listViewEvent.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewEvent.Location = new System.Drawing.Point(21, 76);
            this.listViewEvent.Name = "listViewEvent";
            this.listViewEvent.Size = new System.Drawing.Size(455, 250);
            this.listViewEvent.TabIndex = 2;
            this.listViewEvent.UseCompatibleStateImageBehavior = false;
            this.listViewEvent.View = System.Windows.Forms.View.Details;
            this.listViewEvent.SelectedIndexChanged += new System.EventHandler(this.listViewEvent_SelectedIndexChanged);
            this.listViewEvent.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewEvent_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "CEID Description";
            this.columnHeader1.Width = 300;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "CEID";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader2.Width = 90;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Enabled";
            this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // contextMenuStripEvent
            // 
            this.contextMenuStripEvent.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemEnable,
            this.toolStripMenuItemDisable,
            this.toolStripMenuItemRaise,
            this.toolStripMenuItemAdd,
            this.toolStripMenuItemDelete,
            this.toolStripMenuItemEdit,
            this.addToolStripMenuItem});
            this.contextMenuStripEvent.Name = "contextMenuStripEnableEvent";
            this.contextMenuStripEvent.Size = new System.Drawing.Size(144, 158);
            // 
            // toolStripMenuItemEnable
            // 
            this.toolStripMenuItemEnable.Image = Properties.Resources.tick;
            this.toolStripMenuItemEnable.Name = "toolStripMenuItemEnable";
            this.toolStripMenuItemEnable.Size = new System.Drawing.Size(143, 22);
            this.toolStripMenuItemEnable.Tag = "enable";
            this.toolStripMenuItemEnable.Text = "Enable";
            this.toolStripMenuItemEnable.Click += new System.EventHandler(this.toolStripMenuItemEnable_Click);
            // 
            // toolStripMenuItemDisable
            // 
            this.toolStripMenuItemDisable.Image = Properties.Resources.cross;
            this.toolStripMenuItemDisable.Name = "toolStripMenuItemDisable";
            this.toolStripMenuItemDisable.Size = new System.Drawing.Size(143, 22);
            this.toolStripMenuItemDisable.Tag = "disable";
            this.toolStripMenuItemDisable.Text = "Disable";
            this.toolStripMenuItemDisable.Click += new System.EventHandler(this.toolStripMenuItemDisable_Click);
            // 
            // toolStripMenuItemRaise
            // 
            this.toolStripMenuItemRaise.Image = Properties.Resources.lightning_go;
            this.toolStripMenuItemRaise.Name = "toolStripMenuItemRaise";
            this.toolStripMenuItemRaise.Size = new System.Drawing.Size(143, 22);
            this.toolStripMenuItemRaise.Tag = "raiseEvent";
            this.toolStripMenuItemRaise.Text = "Raise";
            this.toolStripMenuItemRaise.Click += new System.EventHandler(this.raiseToolStripMenuItem_Click);
            // 
            // toolStripMenuItemAdd
            // 
            this.toolStripMenuItemAdd.Enabled = false;
            this.toolStripMenuItemAdd.Image = Properties.Resources.lightning_add;
            this.toolStripMenuItemAdd.Name = "toolStripMenuItemAdd";
            this.toolStripMenuItemAdd.Size = new System.Drawing.Size(143, 22);
            this.toolStripMenuItemAdd.Tag = "add";
            this.toolStripMenuItemAdd.Text = "Add";
            this.toolStripMenuItemAdd.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // toolStripMenuItemDelete
            // 
            this.toolStripMenuItemDelete.Image = Properties.Resources.lightning_delete;
            this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
            this.toolStripMenuItemDelete.Size = new System.Drawing.Size(143, 22);
            this.toolStripMenuItemDelete.Tag = "deleteEvent";
            this.toolStripMenuItemDelete.Text = "Delete";
            this.toolStripMenuItemDelete.Click += new System.EventHandler(this.deleteToolStripMenuItem_Click);
            // 
            // toolStripMenuItemEdit
            // 
            this.toolStripMenuItemEdit.Image = Properties.Resources.page_lightning;
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Size = new System.Drawing.Size(143, 22);
            this.toolStripMenuItemEdit.Tag = "editEvent";
            this.toolStripMenuItemEdit.Text = "Edit";
            this.toolStripMenuItemEdit.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Image = Properties.Resources.report_add;
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
            this.addToolStripMenuItem.Tag = "addReport";
            this.addToolStripMenuItem.Text = "Add  Report";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click_1);
            // 
            // buttonEditEvent
            // 
            this.buttonEditEvent.Image = Properties.Resources.page_lightning;
            this.buttonEditEvent.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonEditEvent.Location = new System.Drawing.Point(482, 200);
            this.buttonEditEvent.Name = "buttonEditEvent";
            this.buttonEditEvent.Size = new System.Drawing.Size(75, 28);
            this.buttonEditEvent.TabIndex = 6;
            this.buttonEditEvent.Text = "Edit";
            this.buttonEditEvent.UseVisualStyleBackColor = true;
            this.buttonEditEvent.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // buttonAddEvent
            // 
            this.buttonAddEvent.Image = Properties.Resources.lightning_add;
            this.buttonAddEvent.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddEvent.Location = new System.Drawing.Point(482, 132);
            this.buttonAddEvent.Name = "buttonAddEvent";
            this.buttonAddEvent.Size = new System.Drawing.Size(75, 28);
            this.buttonAddEvent.TabIndex = 5;
            this.buttonAddEvent.Text = "Add";
            this.buttonAddEvent.UseVisualStyleBackColor = true;
            this.buttonAddEvent.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonDeleteEvent
            // 
            this.buttonDeleteEvent.Image = Properties.Resources.lightning_delete;
            this.buttonDeleteEvent.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteEvent.Location = new System.Drawing.Point(482, 166);
            this.buttonDeleteEvent.Name = "buttonDeleteEvent";
            this.buttonDeleteEvent.Size = new System.Drawing.Size(75, 28);
            this.buttonDeleteEvent.TabIndex = 4;
            this.buttonDeleteEvent.Text = "  Delete";
            this.buttonDeleteEvent.UseVisualStyleBackColor = true;
            this.buttonDeleteEvent.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonRaiseEvent
            // 
            this.buttonRaiseEvent.Image = Properties.Resources.lightning_go;
            this.buttonRaiseEvent.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonRaiseEvent.Location = new System.Drawing.Point(482, 76);
            this.buttonRaiseEvent.Name = "buttonRaiseEvent";
            this.buttonRaiseEvent.Size = new System.Drawing.Size(75, 28);
            this.buttonRaiseEvent.TabIndex = 3;
            this.buttonRaiseEvent.Text = " Raise";
            this.buttonRaiseEvent.UseVisualStyleBackColor = true;
            this.buttonRaiseEvent.Click += new System.EventHandler(this.buttonRaise_Click);
            // 
            // listViewEventReport
            // 
            this.listViewEventReport.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.listViewEventReport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader4,
            this.columnHeader5});
            this.listViewEventReport.ContextMenuStrip = this.contextMenuStripReport;
            this.listViewEventReport.FullRowSelect = true;
            this.listViewEventReport.GridLines = true;
            this.listViewEventReport.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewEventReport.Location = new System.Drawing.Point(22, 345);
            this.listViewEventReport.Name = "listViewEventReport";
            this.listViewEventReport.Size = new System.Drawing.Size(454, 96);
            this.listViewEventReport.TabIndex = 7;
            this.listViewEventReport.UseCompatibleStateImageBehavior = false;
            this.listViewEventReport.View = System.Windows.Forms.View.Details;
            this.listViewEventReport.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewEventReport_MouseUp);
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Report Description";
            this.columnHeader4.Width = 360;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Report ID";
            this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader5.Width = 90;
            // 
            // contextMenuStripReport
            // 
            this.contextMenuStripReport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemAddReport,
            this.toolStripMenuItemDeleteReport});
            this.contextMenuStripReport.Name = "contextMenuStripEnableEvent";
            this.contextMenuStripReport.Size = new System.Drawing.Size(117, 48);
            // 
            // toolStripMenuItemAddReport
            // 
            this.toolStripMenuItemAddReport.Image = Properties.Resources.lightning_add;
            this.toolStripMenuItemAddReport.Name = "toolStripMenuItemAddReport";
            this.toolStripMenuItemAddReport.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItemAddReport.Tag = "add";
            this.toolStripMenuItemAddReport.Text = "Add";
            this.toolStripMenuItemAddReport.Click += new System.EventHandler(this.toolStripMenuItemAddReport_Click);
            // 
            // toolStripMenuItemDeleteReport
            // 
            this.toolStripMenuItemDeleteReport.Image = Properties.Resources.lightning_delete;
            this.toolStripMenuItemDeleteReport.Name = "toolStripMenuItemDeleteReport";
            this.toolStripMenuItemDeleteReport.Size = new System.Drawing.Size(116, 22);
            this.toolStripMenuItemDeleteReport.Tag = "deleteEvent";
            this.toolStripMenuItemDeleteReport.Text = "Delete";
            this.toolStripMenuItemDeleteReport.Click += new System.EventHandler(this.toolStripMenuItemDeleteReport_Click);
            // 
            // buttonAddReport
            // 
            this.buttonAddReport.Image = Properties.Resources.report_add;
            this.buttonAddReport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddReport.Location = new System.Drawing.Point(482, 345);
            this.buttonAddReport.Name = "buttonAddReport";
            this.buttonAddReport.Size = new System.Drawing.Size(75, 28);
            this.buttonAddReport.TabIndex = 9;
            this.buttonAddReport.Text = "Add";
            this.buttonAddReport.UseVisualStyleBackColor = true;
            this.buttonAddReport.Click += new System.EventHandler(this.buttonAddReport_Click);
            // 
            // buttonDeleteReport
            // 
            this.buttonDeleteReport.Image = Properties.Resources.report_delete;
            this.buttonDeleteReport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteReport.Location = new System.Drawing.Point(482, 379);
            this.buttonDeleteReport.Name = "buttonDeleteReport";
            this.buttonDeleteReport.Size = new System.Drawing.Size(75, 28);
            this.buttonDeleteReport.TabIndex = 8;
            this.buttonDeleteReport.Text = "  Delete";
            this.buttonDeleteReport.UseVisualStyleBackColor = true;
            this.buttonDeleteReport.Click += new System.EventHandler(this.buttonDeleteReport_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = Properties.Resources.arrow_refresh_small;
            this.buttonRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonRefresh.Location = new System.Drawing.Point(482, 257);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 28);
            this.buttonRefresh.TabIndex = 21;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // EventForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonAddReport);
            this.Controls.Add(this.buttonDeleteReport);
            this.Controls.Add(this.listViewEventReport);
            this.Controls.Add(this.buttonEditEvent);
            this.Controls.Add(this.buttonAddEvent);
            this.Controls.Add(this.buttonDeleteEvent);
            this.Controls.Add(this.listViewEvent);
            this.Controls.Add(this.buttonRaiseEvent);
            this.Name = "EventForm";
            this.Size = new System.Drawing.Size(723, 562);
            this.Title = "Collection Event";
            this.Load += new System.EventHandler(this.EventForm_Load);
            this.Controls.SetChildIndex(this.buttonRaiseEvent, 0);
            this.Controls.SetChildIndex(this.listViewEvent, 0);
            this.Controls.SetChildIndex(this.buttonDeleteEvent, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.buttonAddEvent, 0);
            this.Controls.SetChildIndex(this.buttonEditEvent, 0);
            this.Controls.SetChildIndex(this.listViewEventReport, 0);
            this.Controls.SetChildIndex(this.buttonDeleteReport, 0);
            this.Controls.SetChildIndex(this.buttonAddReport, 0);
            this.Controls.SetChildIndex(this.buttonRefresh, 0);
            this.contextMenuStripEvent.ResumeLayout(false);
            this.contextMenuStripReport.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listViewEvent;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button buttonRaiseEvent;
        private System.Windows.Forms.Button buttonDeleteEvent;
        private System.Windows.Forms.Button buttonAddEvent;
        private System.Windows.Forms.Button buttonEditEvent;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripEvent;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEnable;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDisable;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemRaise;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAdd;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDelete;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
        private System.Windows.Forms.ListView listViewEventReport;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.Button buttonAddReport;
        private System.Windows.Forms.Button buttonDeleteReport;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripReport;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAddReport;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDeleteReport;
        private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
        private System.Windows.Forms.Button buttonRefresh;
    }
}

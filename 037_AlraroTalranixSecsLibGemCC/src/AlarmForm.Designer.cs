namespace Alraro.Talranix.SecsLib.GemCC
{
    partial class AlarmForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht dalvitix dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listViewAlarm = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.contextMenuStripAlarm = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItemEnable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDisable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemSet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemClear = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.addEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonEdit = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonClear = new System.Windows.Forms.Button();
            this.buttonSet = new System.Windows.Forms.Button();
            this.listViewAlarmEvents = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.buttonDeleteEventFromAlarm = new System.Windows.Forms.Button();
            this.buttonAddEventToAlarm = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.contextMenuStripAlarm.SuspendLayout();
            this.SuspendLayout();
            // 
            // listViewAlarm
            // 
            this.listViewAlarm.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.listViewAlarm.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listViewAlarm.ContextMenuStrip = this.contextMenuStripAlarm;
            this.listViewAlarm.FullRowSelect = true;
            this.listViewAlarm.GridLines = true;
            this.listViewAlarm.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewAlarm.Location = new System.Drawing.Point(21, 76);
            this.listViewAlarm.Name = "listViewAlarm";
            this.listViewAlarm.Size = new System.Drawing.Size(455, 288);
            this.listViewAlarm.TabIndex = 3;
            this.listViewAlarm.UseCompatibleStateImageBehavior = false;
            this.listViewAlarm.View = System.Windows.Forms.View.Details;
            this.listViewAlarm.ItemActivate += new System.EventHandler(this.listViewAlarm_ItemActivate);
            this.listViewAlarm.SelectedIndexChanged += new System.EventHandler(this.listViewAlarm_SelectedIndexChanged);
            this.listViewAlarm.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewAlarm_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "ALID Description";
            this.columnHeader1.Width = 250;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "ALID";
            this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader2.Width = 90;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Enabled";
            this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader3.Width = 55;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Set";
            this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader4.Width = 55;
            // 
            // contextMenuStripAlarm
            // 
            this.contextMenuStripAlarm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemEnable,
            this.toolStripMenuItemDisable,
            this.toolStripMenuItemSet,
            this.toolStripMenuItemClear,
            this.toolStripMenuItemAdd,
            this.toolStripMenuItemEdit,
            this.toolStripMenuItemDelete,
            this.addEventToolStripMenuItem});
            this.contextMenuStripAlarm.Name = "contextMenuStripEnableEvent";
            this.contextMenuStripAlarm.Size = new System.Drawing.Size(129, 180);
            // 
            // toolStripMenuItemEnable
            // 
            this.toolStripMenuItemEnable.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.tick;
            this.toolStripMenuItemEnable.Name = "toolStripMenuItemEnable";
            this.toolStripMenuItemEnable.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemEnable.Tag = "enable";
            this.toolStripMenuItemEnable.Text = "Enable";
            this.toolStripMenuItemEnable.Click += new System.EventHandler(this.toolStripMenuItemEnable_Click);
            // 
            // toolStripMenuItemDisable
            // 
            this.toolStripMenuItemDisable.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.cross;
            this.toolStripMenuItemDisable.Name = "toolStripMenuItemDisable";
            this.toolStripMenuItemDisable.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemDisable.Tag = "disable";
            this.toolStripMenuItemDisable.Text = "Disable";
            this.toolStripMenuItemDisable.Click += new System.EventHandler(this.toolStripMenuItemDisable_Click);
            // 
            // toolStripMenuItemSet
            // 
            this.toolStripMenuItemSet.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.tick;
            this.toolStripMenuItemSet.Name = "toolStripMenuItemSet";
            this.toolStripMenuItemSet.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemSet.Tag = "set";
            this.toolStripMenuItemSet.Text = "Set";
            this.toolStripMenuItemSet.Click += new System.EventHandler(this.ToolStripMenuItemSet_Click);
            // 
            // toolStripMenuItemClear
            // 
            this.toolStripMenuItemClear.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.cross;
            this.toolStripMenuItemClear.Name = "toolStripMenuItemClear";
            this.toolStripMenuItemClear.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemClear.Tag = "clear";
            this.toolStripMenuItemClear.Text = "Clear";
            this.toolStripMenuItemClear.Click += new System.EventHandler(this.ToolStripMenuItemClear_Click);
            // 
            // toolStripMenuItemAdd
            // 
            this.toolStripMenuItemAdd.Enabled = false;
            this.toolStripMenuItemAdd.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.clock_add;
            this.toolStripMenuItemAdd.Name = "toolStripMenuItemAdd";
            this.toolStripMenuItemAdd.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemAdd.Tag = "add";
            this.toolStripMenuItemAdd.Text = "Add";
            this.toolStripMenuItemAdd.Click += new System.EventHandler(this.ToolStripMenuItemAdd_Click);
            // 
            // toolStripMenuItemEdit
            // 
            this.toolStripMenuItemEdit.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.clock_edit;
            this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
            this.toolStripMenuItemEdit.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemEdit.Tag = "editEvent";
            this.toolStripMenuItemEdit.Text = "Edit";
            this.toolStripMenuItemEdit.Click += new System.EventHandler(this.ToolStripMenuItemEdit_Click);
            // 
            // toolStripMenuItemDelete
            // 
            this.toolStripMenuItemDelete.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.clock_delete;
            this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
            this.toolStripMenuItemDelete.Size = new System.Drawing.Size(128, 22);
            this.toolStripMenuItemDelete.Tag = "deleteEvent";
            this.toolStripMenuItemDelete.Text = "Delete";
            this.toolStripMenuItemDelete.Click += new System.EventHandler(this.ToolStripMenuItemDelete_Click);
            // 
            // addEventToolStripMenuItem
            // 
            this.addEventToolStripMenuItem.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.lightning_add;
            this.addEventToolStripMenuItem.Name = "addEventToolStripMenuItem";
            this.addEventToolStripMenuItem.Size = new System.Drawing.Size(128, 22);
            this.addEventToolStripMenuItem.Tag = "addEvent";
            this.addEventToolStripMenuItem.Text = "Add Event";
            this.addEventToolStripMenuItem.Click += new System.EventHandler(this.addEventToolStripMenuItem_Click);
            // 
            // buttonEdit
            // 
            this.buttonEdit.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.clock_edit;
            this.buttonEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonEdit.Location = new System.Drawing.Point(482, 110);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new System.Drawing.Size(75, 28);
            this.buttonEdit.TabIndex = 12;
            this.buttonEdit.Text = "Edit";
            this.buttonEdit.UseVisualStyleBackColor = true;
            this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.clock_delete;
            this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDelete.Location = new System.Drawing.Point(482, 144);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(75, 28);
            this.buttonDelete.TabIndex = 11;
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.UseVisualStyleBackColor = true;
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.clock_add;
            this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAdd.Location = new System.Drawing.Point(482, 76);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 28);
            this.buttonAdd.TabIndex = 10;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonClear
            // 
            this.buttonClear.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.cross;
            this.buttonClear.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonClear.Location = new System.Drawing.Point(482, 232);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(75, 28);
            this.buttonClear.TabIndex = 9;
            this.buttonClear.Text = "Clear";
            this.buttonClear.UseVisualStyleBackColor = true;
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // buttonSet
            // 
            this.buttonSet.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.tick;
            this.buttonSet.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSet.Location = new System.Drawing.Point(482, 198);
            this.buttonSet.Name = "buttonSet";
            this.buttonSet.Size = new System.Drawing.Size(75, 28);
            this.buttonSet.TabIndex = 7;
            this.buttonSet.Text = "Set";
            this.buttonSet.UseVisualStyleBackColor = true;
            this.buttonSet.Click += new System.EventHandler(this.buttonSet_Click);
            // 
            // listViewAlarmEvents
            // 
            this.listViewAlarmEvents.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.listViewAlarmEvents.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader8});
            this.listViewAlarmEvents.ContextMenuStrip = this.contextMenuStripAlarm;
            this.listViewAlarmEvents.FullRowSelect = true;
            this.listViewAlarmEvents.GridLines = true;
            this.listViewAlarmEvents.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewAlarmEvents.Location = new System.Drawing.Point(22, 381);
            this.listViewAlarmEvents.Name = "listViewAlarmEvents";
            this.listViewAlarmEvents.Size = new System.Drawing.Size(454, 79);
            this.listViewAlarmEvents.TabIndex = 13;
            this.listViewAlarmEvents.UseCompatibleStateImageBehavior = false;
            this.listViewAlarmEvents.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "CEID Description";
            this.columnHeader5.Width = 250;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "CEID";
            this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader6.Width = 90;
            // 
            // columnHeader8
            // 
            this.columnHeader8.Text = "Occurs";
            this.columnHeader8.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader8.Width = 110;
            // 
            // buttonDeleteEventFromAlarm
            // 
            this.buttonDeleteEventFromAlarm.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.lightning_delete;
            this.buttonDeleteEventFromAlarm.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonDeleteEventFromAlarm.Location = new System.Drawing.Point(482, 412);
            this.buttonDeleteEventFromAlarm.Name = "buttonDeleteEventFromAlarm";
            this.buttonDeleteEventFromAlarm.Size = new System.Drawing.Size(75, 28);
            this.buttonDeleteEventFromAlarm.TabIndex = 15;
            this.buttonDeleteEventFromAlarm.Text = "Delete";
            this.buttonDeleteEventFromAlarm.UseVisualStyleBackColor = true;
            this.buttonDeleteEventFromAlarm.Click += new System.EventHandler(this.buttonDeleteEventFromAlarm_Click);
            // 
            // buttonAddEventToAlarm
            // 
            this.buttonAddEventToAlarm.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.lightning_add;
            this.buttonAddEventToAlarm.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonAddEventToAlarm.Location = new System.Drawing.Point(482, 378);
            this.buttonAddEventToAlarm.Name = "buttonAddEventToAlarm";
            this.buttonAddEventToAlarm.Size = new System.Drawing.Size(75, 28);
            this.buttonAddEventToAlarm.TabIndex = 14;
            this.buttonAddEventToAlarm.Text = "Add";
            this.buttonAddEventToAlarm.UseVisualStyleBackColor = true;
            this.buttonAddEventToAlarm.Click += new System.EventHandler(this.buttonAddEventToAlarm_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.arrow_refresh_small;
            this.buttonRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonRefresh.Location = new System.Drawing.Point(482, 266);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(75, 28);
            this.buttonRefresh.TabIndex = 20;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // AlarmForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonDeleteEventFromAlarm);
            this.Controls.Add(this.buttonAddEventToAlarm);
            this.Controls.Add(this.listViewAlarmEvents);
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.buttonDelete);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonClear);
            this.Controls.Add(this.buttonSet);
            this.Controls.Add(this.listViewAlarm);
            this.Name = "AlarmForm";
            this.Title = "Alarms";
            this.Load += new System.EventHandler(this.AlarmForm_Load);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.listViewAlarm, 0);
            this.Controls.SetChildIndex(this.buttonSet, 0);
            this.Controls.SetChildIndex(this.buttonClear, 0);
            this.Controls.SetChildIndex(this.buttonAdd, 0);
            this.Controls.SetChildIndex(this.buttonDelete, 0);
            this.Controls.SetChildIndex(this.buttonEdit, 0);
            this.Controls.SetChildIndex(this.listViewAlarmEvents, 0);
            this.Controls.SetChildIndex(this.buttonAddEventToAlarm, 0);
            this.Controls.SetChildIndex(this.buttonDeleteEventFromAlarm, 0);
            this.Controls.SetChildIndex(this.buttonRefresh, 0);
            this.contextMenuStripAlarm.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ListView listViewAlarm;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.Button buttonClear;
        private System.Windows.Forms.Button buttonSet;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonEdit;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripAlarm;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEnable;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDisable;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAdd;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDelete;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSet;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemClear;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ListView listViewAlarmEvents;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader8;
        private System.Windows.Forms.ToolStripMenuItem addEventToolStripMenuItem;
        private System.Windows.Forms.Button buttonDeleteEventFromAlarm;
        private System.Windows.Forms.Button buttonAddEventToAlarm;
        private System.Windows.Forms.Button buttonRefresh;
    }
}

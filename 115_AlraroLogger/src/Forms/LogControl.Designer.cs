using Alraro.Common;
using Alraro.Logger.Forms.Data;

namespace Alraro.Logger.Forms
{
    partial class LogControl
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timerConnect = new System.Windows.Forms.Timer(this.components);
            this.tabControl_Main = new System.Windows.Forms.TabControl();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tabControl_Compare = new System.Windows.Forms.TabControl();
            this.panel_Extras = new System.Windows.Forms.Panel();
            this.button_Search = new System.Windows.Forms.Button();
            this.label_LowLevel = new ToggleLabel();
            this.label_Debug = new ToggleLabel();
            this.label_Info = new ToggleLabel();
            this.label_Warning = new ToggleLabel();
            this.label_Error = new ToggleLabel();
            this.contextMenuStrip_TabControl = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem_Compare = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem_Remove = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel_Extras.SuspendLayout();
            this.contextMenuStrip_TabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerConnect
            // 
            this.timerConnect.Enabled = true;
            this.timerConnect.Interval = 2000;
            this.timerConnect.Tick += new System.EventHandler(this.timerConnect_Tick);
            // 
            // tabControl_Main
            // 
            this.tabControl_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl_Main.Location = new System.Drawing.Point(0, 0);
            this.tabControl_Main.Name = "tabControl_Main";
            this.tabControl_Main.SelectedIndex = 0;
            this.tabControl_Main.ShowToolTips = true;
            this.tabControl_Main.Size = new System.Drawing.Size(646, 186);
            this.tabControl_Main.TabIndex = 1;
            this.tabControl_Main.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl_Selected);
            this.tabControl_Main.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabControl_Main_MouseUp);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tabControl_Main);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl_Compare);
            this.splitContainer1.Panel2Collapsed = true;
            this.splitContainer1.Size = new System.Drawing.Size(650, 190);
            this.splitContainer1.SplitterDistance = 441;
            this.splitContainer1.TabIndex = 2;
            // 
            // tabControl_Compare
            // 
            this.tabControl_Compare.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl_Compare.Location = new System.Drawing.Point(0, 0);
            this.tabControl_Compare.Name = "tabControl_Compare";
            this.tabControl_Compare.SelectedIndex = 0;
            this.tabControl_Compare.Size = new System.Drawing.Size(92, 96);
            this.tabControl_Compare.TabIndex = 6;
            this.tabControl_Compare.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl_Selected);
            this.tabControl_Compare.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabControl_Compare_MouseUp);
            this.tabControl_Compare.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabControl_Compare_MouseUp);
            // 
            // panel_Extras
            // 
            this.panel_Extras.Controls.Add(this.button_Search);
            this.panel_Extras.Controls.Add(this.label_LowLevel);
            this.panel_Extras.Controls.Add(this.label_Debug);
            this.panel_Extras.Controls.Add(this.label_Info);
            this.panel_Extras.Controls.Add(this.label_Warning);
            this.panel_Extras.Controls.Add(this.label_Error);
            this.panel_Extras.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_Extras.Location = new System.Drawing.Point(0, 190);
            this.panel_Extras.Name = "panel_Extras";
            this.panel_Extras.Size = new System.Drawing.Size(650, 35);
            this.panel_Extras.TabIndex = 2;
            // 
            // button_Search
            // 
            this.button_Search.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Search.Image = global::Alraro.Logger.Properties.Resources.magnifier;
            this.button_Search.Location = new System.Drawing.Point(612, 6);
            this.button_Search.Name = "button_Search";
            this.button_Search.Size = new System.Drawing.Size(35, 23);
            this.button_Search.TabIndex = 2;
            this.button_Search.UseVisualStyleBackColor = true;
            this.button_Search.Click += new System.EventHandler(this.button_Search_Click);
            // 
            // label_LowLevel
            // 
            this.label_LowLevel.BackColor = System.Drawing.SystemColors.Control;
            this.label_LowLevel.Image = global::Alraro.Logger.Properties.Resources.application_osx;
            this.label_LowLevel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_LowLevel.Location = new System.Drawing.Point(282, 6);
            this.label_LowLevel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label_LowLevel.Name = "label_LowLevel";
            this.label_LowLevel.Padding = new System.Windows.Forms.Padding(3);
            this.label_LowLevel.Size = new System.Drawing.Size(85, 23);
            this.label_LowLevel.TabIndex = 5;
            this.label_LowLevel.Text = "LowLevel";
            this.label_LowLevel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_LowLevel.IsCheckedChanged += new System.EventHandler(this.toggleLabel_IsCheckedChanged);
            // 
            // label_Debug
            // 
            this.label_Debug.BackColor = System.Drawing.SystemColors.Control;
            this.label_Debug.Image = global::Alraro.Logger.Properties.Resources.application_xp_terminal;
            this.label_Debug.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_Debug.Location = new System.Drawing.Point(206, 6);
            this.label_Debug.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label_Debug.Name = "label_Debug";
            this.label_Debug.Padding = new System.Windows.Forms.Padding(3);
            this.label_Debug.Size = new System.Drawing.Size(70, 23);
            this.label_Debug.TabIndex = 4;
            this.label_Debug.Text = "Debug";
            this.label_Debug.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_Debug.IsCheckedChanged += new System.EventHandler(this.toggleLabel_IsCheckedChanged);
            // 
            // label_Info
            // 
            this.label_Info.Image = global::Alraro.Logger.Properties.Resources.information;
            this.label_Info.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_Info.Location = new System.Drawing.Point(145, 6);
            this.label_Info.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label_Info.Name = "label_Info";
            this.label_Info.Padding = new System.Windows.Forms.Padding(3);
            this.label_Info.Size = new System.Drawing.Size(55, 23);
            this.label_Info.TabIndex = 3;
            this.label_Info.Text = "Info";
            this.label_Info.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_Info.IsCheckedChanged += new System.EventHandler(this.toggleLabel_IsCheckedChanged);
            // 
            // label_Warning
            // 
            this.label_Warning.BackColor = System.Drawing.SystemColors.Control;
            this.label_Warning.Image = global::Alraro.Logger.Properties.Resources.warning;
            this.label_Warning.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_Warning.Location = new System.Drawing.Point(64, 6);
            this.label_Warning.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label_Warning.Name = "label_Warning";
            this.label_Warning.Padding = new System.Windows.Forms.Padding(3);
            this.label_Warning.Size = new System.Drawing.Size(75, 23);
            this.label_Warning.TabIndex = 2;
            this.label_Warning.Text = "Warning";
            this.label_Warning.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_Warning.IsCheckedChanged += new System.EventHandler(this.toggleLabel_IsCheckedChanged);
            // 
            // label_Error
            // 
            this.label_Error.BackColor = System.Drawing.SystemColors.Control;
            this.label_Error.Image = global::Alraro.Logger.Properties.Resources.exclamation;
            this.label_Error.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label_Error.Location = new System.Drawing.Point(3, 6);
            this.label_Error.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            this.label_Error.Name = "label_Error";
            this.label_Error.Padding = new System.Windows.Forms.Padding(3);
            this.label_Error.Size = new System.Drawing.Size(55, 23);
            this.label_Error.TabIndex = 1;
            this.label_Error.Text = "Error";
            this.label_Error.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.label_Error.IsCheckedChanged += new System.EventHandler(this.toggleLabel_IsCheckedChanged);
            // 
            // contextMenuStrip_TabControl
            // 
            this.contextMenuStrip_TabControl.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem_Compare,
            this.toolStripMenuItem_Remove});
            this.contextMenuStrip_TabControl.Name = "contextMenuStrip_TabControl";
            this.contextMenuStrip_TabControl.Size = new System.Drawing.Size(124, 48);
            // 
            // toolStripMenuItem_Compare
            // 
            this.toolStripMenuItem_Compare.Name = "toolStripMenuItem_Compare";
            this.toolStripMenuItem_Compare.Size = new System.Drawing.Size(123, 22);
            this.toolStripMenuItem_Compare.Text = "&Compare";
            this.toolStripMenuItem_Compare.Click += new System.EventHandler(this.toolStripMenuItem_Compare_Click);
            // 
            // toolStripMenuItem_Remove
            // 
            this.toolStripMenuItem_Remove.Name = "toolStripMenuItem_Remove";
            this.toolStripMenuItem_Remove.Size = new System.Drawing.Size(123, 22);
            this.toolStripMenuItem_Remove.Text = "&Remove";
            this.toolStripMenuItem_Remove.Click += new System.EventHandler(this.toolStripMenuItem_Remove_Click);
            // 
            // LogControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel_Extras);
            this.DoubleBuffered = true;
            this.Name = "LogControl";
            this.Size = new System.Drawing.Size(650, 225);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.LogControl_PreviewKeyDown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.panel_Extras.ResumeLayout(false);
            this.contextMenuStrip_TabControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Timer timerConnect;
        private System.Windows.Forms.TabControl tabControl_Main;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Panel panel_Extras;
        private ToggleLabel label_Error;
        private ToggleLabel label_LowLevel;
        private ToggleLabel label_Debug;
        private ToggleLabel label_Info;
        private ToggleLabel label_Warning;
        private System.Windows.Forms.Button button_Search;
        private System.Windows.Forms.TabControl tabControl_Compare;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_TabControl;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Compare;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem_Remove;
    }
}

/*
 * Shows the variables in the main form's equipment configuration on three tabs (status variables,
 * data variables, equipment constants), and lets the user add, edit and delete them. One ListView
 * is moved between the tab pages. Its Tag holds the Type assigned to the selected tab, and
 * filling, adding and editing all read that Tag to decide which classification to show or which
 * variable class to build. Load and tab changes set the Tag before FillVariablesList rebuilds the
 * rows from VariableCollection, and a completed change rebuilds them again. Context menu items and
 * item activation reach the same button handlers through virtual On methods, while read-only mode
 * hides Add and Delete and detaches the context menu.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Alraro.Talranix.SecsLib.Gem.DataCollection;
using Alraro.Talranix.SecsLib.Gem.Behavior;
using Alraro.Talranix.SecsLib.Communication;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.GemCC
{
	/// <summary>
	/// A GemCcForm whose rows are rebuilt from the shared configuration rather than kept as
	/// separate state.
	/// </summary>
	public class VariablesForm : GemCcForm
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The single list shared by all three tabs; its Tag is the Type of the tab currently
		/// showing it.
		/// </summary>
		private System.Windows.Forms.ListView listViewVariable;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.Button buttonEdit;
		private System.Windows.Forms.Button buttonDelete;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripStatusVariable;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemAdd;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemDelete;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemEdit;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Button buttonRefresh;
		
		public VariablesForm()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// The page Tags must match the tab order (status, data, constant), because later code
		/// reads them back by SelectedIndex. The list's Tag must be set before FillVariablesList,
		/// which branches on it. In read-only mode the Edit button is relabelled but still opens
		/// the dialog.
		/// </summary>
		void VariablesForm_Load(object sender, System.EventArgs e)
		{
			this.tabControl1.TabPages[0].Tag = typeof(StatusVariable);
			this.tabControl1.TabPages[1].Tag = typeof(DataVariable);
			this.tabControl1.TabPages[2].Tag = typeof(EquipmentConstant);
			
			// Adding the list to a page moves it away from its current parent; clearing first
			// leaves it as that page's only control.
			this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Controls.Clear();
			this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Controls.Add(this.listViewVariable);
			this.listViewVariable.Tag = this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Tag;
			
			this.FillVariablesList();

			if (Program.ReadOnly)
			{
				this.buttonAdd.Visible = false; 
				this.buttonDelete.Visible = false;
				this.buttonEdit.Text = "Details";
				this.listViewVariable.ContextMenuStrip = null;
			}
		}
		
		/// <summary>
		/// Maps the list's Tag to a VariableType, so any Tag other than the status or data Type,
		/// including null, selects EC. It then adds one row per matching variable with the columns
		/// name, VId, format description, value and unit. The row's Tag keeps the VariableItem
		/// itself, which the edit and delete handlers read back.
		/// </summary>
		private void FillVariablesList()
		{
			this.listViewVariable.Items.Clear();
			ICollection<VariableItem> list = MainForm.GetInstace().EqConfig.VariableCollection.Values;
			
			VariableType varType;
			
			if (this.listViewVariable.Tag == typeof(StatusVariable))
				varType = VariableType.SV;
			else if (this.listViewVariable.Tag == typeof(DataVariable))
				varType = VariableType.DV;
			else
				varType = VariableType.EC;			
			
			foreach(VariableItem item in list)
			{
				if (item.Classification == varType)
				{
					ListViewItem listItem = new ListViewItem(item.Name);
					listItem.Tag = item;
					listItem.SubItems.Add(item.VId.Value.ToString());
					// Reads ItemAttribute from the item's format Type, including inherited ones,
					// and shows the first one's TypeDescriptor.
					object[] formatAttribute = item.Format.GetCustomAttributes(typeof(ItemAttribute), true); 
					if (formatAttribute.Length > 0)
					{
						ItemAttribute description = formatAttribute[0] as ItemAttribute; 
						if (description != null)
							listItem.SubItems.Add(description.TypeDescriptor);
					} 
					listItem.SubItems.Add(item.Value.ToString());
					listItem.SubItems.Add(item.Unit);
					this.listViewVariable.Items.Add(listItem);
				}
			}
		}
		
		/// <summary>
		/// The dialog is prefilled with CreateNewVid's id. After OK, the name must not be blank,
		/// the id must parse as a ushort (0 to 65535) and the id must be free. Example: "70000"
		/// overflows ushort.Parse, so only the catch's "Invalid variable" appears and nothing is
		/// added.
		/// </summary>
		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			AddVariableForm addVariable = new AddVariableForm(this.listViewVariable.Tag as Type, GemVariableItem.CustomVariableItem);
			addVariable.Id = MainForm.GetInstace().EqConfig.CreateNewVid().ToString();
			if (addVariable.ShowDialog() == DialogResult.OK)
			{
				try
				{
					if (addVariable.Description.Trim().Length <= 0)
					{
						MessageBox.Show("Invalid variable name");
						// The bare exception only jumps to the catch, so the user sees the
						// specific message followed by the generic one.
						throw new Exception();
					}
					
					ushort statusVariableId = ushort.Parse(addVariable.Id);
					if (!MainForm.GetInstace().EqConfig.IsFreeVid(new UInt4Item(statusVariableId)))
					{
						MessageBox.Show("Variable ID already exists");
						throw new Exception();
					}
					
					Item value = Item.CreateItem(addVariable.Format, addVariable.Value);
					
					// The class created follows the current tab's Type, with any other Tag falling
					// to EquipmentConstant as in FillVariablesList.
					if (this.listViewVariable.Tag == typeof(StatusVariable))
					{
						StatusVariable newItem = new StatusVariable(statusVariableId, addVariable.Description, addVariable.Unit, value, GemVariableItem.CustomVariableItem);
						MainForm.GetInstace().EqConfig.VariableCollection.Add(newItem);
					}
					else if (this.listViewVariable.Tag == typeof(DataVariable))
					{
						DataVariable newItem = new DataVariable(statusVariableId, addVariable.Description, addVariable.Unit, value, GemVariableItem.CustomVariableItem);
						MainForm.GetInstace().EqConfig.VariableCollection.Add(newItem);
					}
					else
					{
						EquipmentConstant newItem = new EquipmentConstant(statusVariableId, addVariable.Description, addVariable.Unit, value, GemVariableItem.CustomVariableItem);
						MainForm.GetInstace().EqConfig.VariableCollection.Add(newItem);
					}
					
					this.FillVariablesList();
				}
				catch
				{
					MessageBox.Show("Invalid variable");
				}
			}
		}
		
		/// <summary>
		/// Opens one dialog per selected row, in selection order, each prefilled from that row's
		/// VariableItem. Cancelling one dialog moves on to the next row.
		/// </summary>
		private void buttonEdit_Click(object sender, System.EventArgs e)
		{
			AddVariableForm addVariable = new AddVariableForm(this.listViewVariable.Tag as Type, GemVariableItem.CustomVariableItem);
			
			if (this.listViewVariable.SelectedItems.Count > 0)
			{
				addVariable.ButtonName = "Apply";
				addVariable.Text = "Edit  Variable";
				foreach(ListViewItem item in this.listViewVariable.SelectedItems)
				{
					VariableItem varItem = (VariableItem)item.Tag;
					addVariable.Description = varItem.Name;
					addVariable.Id = varItem.VId.Value.ToString();
					addVariable.Unit = varItem.Unit;
					// A list value becomes each element's ToString followed by ';'. For example,
					// elements printing "1" and "2" give "1;2;". The list's element format comes
					// from its first element, so an empty list leaves FormatList unset.
					if (varItem.Value.TypeDescriptor == "L")
					{
						int numberOfList = (varItem.Value as ListItem).Items.Count;
						string listValue = "";
						foreach(Item i in (varItem.Value as ListItem).Items)
						{
							listValue += i.ToString();
							listValue += ";";
						}
						
						addVariable.Value = listValue;
						if (numberOfList > 0)
							addVariable.FormatList = (varItem.Value as ListItem).Items[0].TypeDescriptor;
					}
					else
					{
						addVariable.Value = varItem.Value.ToString();
					}
					addVariable.Format = varItem.Value.TypeDescriptor;
					addVariable.GemType = varItem.Qualifier;
					addVariable.MinMaxEnabled = varItem.EnableMinMax;
					if (varItem.MinValue != null)
						addVariable.MinValue = varItem.MinValue.ToString();
					else 
						addVariable.MinValue = "";
					if (varItem.MaxValue != null)
						addVariable.MaxValue = varItem.MaxValue.ToString();
					else
						addVariable.MaxValue = "";
					

					if (addVariable.ShowDialog() == DialogResult.OK)
					{
						try
						{
							UInt4Item newVid = VariableItem.CreateVId(addVariable.Id);
							// Only a changed id text triggers the free-id check. Example: current
							// id 1001 and dialog text "1001" skip it.
							if (addVariable.Id != varItem.VId.Value.ToString() && !MainForm.GetInstace().EqConfig.IsFreeVid(newVid))
							{
								MessageBox.Show("Variable ID already exists");
								throw new Exception();
							}
							// If any CreateItem call throws, control reaches the catch before
							// varItem is modified. Min and max are built with the variable's own
							// format.
							Item newMinValue = Item.CreateItem(addVariable.Format, addVariable.MinValue);
							Item newMaxValue = Item.CreateItem(addVariable.Format, addVariable.MaxValue);
							// For list-format variables the current value is kept here, because
							// the dialog's Value text is read as a size below.
							Item newValue = varItem.Format == typeof(ListItem) ? varItem.Value : Item.CreateItem(addVariable.Format, addVariable.Value);
							varItem.Name = addVariable.Description;
							// The name is assigned before Update, and the remaining fields after
							// it. A failure past this point leaves a partly changed variable.
							MainForm.GetInstace().EqConfig.VariableCollection.Update(varItem, newVid);
							varItem.Unit = addVariable.Unit;
							varItem.EnableMinMax = addVariable.MinMaxEnabled;
							if (varItem.Format == typeof(ListItem))
							{
								int size;
								// Example: Value "5" replaces the list with a new ListItem of
								// FormatList and size 5. "1;2;" or "0" leave the list unchanged.
								if (int.TryParse(addVariable.Value, out size) && size > 0)
								{
									varItem.Value = new ListItem(addVariable.FormatList, size);
								}			
							}
							else
							{						
								varItem.Value = newValue;
							}
							varItem.MinValue = newMinValue;
							varItem.MaxValue = newMaxValue;
							
							// The dialog's raw Value text is what gets sent, even for list
							// variables.
							MainForm.GetInstace().GemController.SetVariable(newVid.Value, addVariable.Value);
							
							this.FillVariablesList();
						}
						catch
						{
							MessageBox.Show("Invalid variable");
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
		/// Deletes selected custom variables after confirmation. Non-custom ones are reported and
		/// skipped. The first variable referenced by any event report stops the whole loop with no
		/// refill, so variables removed earlier in the loop stay removed but still appear until the
		/// next fill.
		/// </summary>
		private void buttonDelete_Click(object sender, System.EventArgs e)
		{
			if (this.listViewVariable.SelectedItems.Count > 0)
			{
				if (MessageBox.Show("Are you sure to delete the selected variable(s)?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
					return;
				EventReportCollection eventReportCollection = MainForm.GetInstace().EqConfig.EventReportCollection;
				
				foreach(ListViewItem item in this.listViewVariable.SelectedItems)
				{
					VariableItem varItem = (VariableItem)item.Tag;
					
					if (varItem.Qualifier != GemVariableItem.CustomVariableItem)
					{
						MessageBox.Show("GEM variables may not be deleted");
						continue;
					}
					
					foreach (EventReport eventReport in eventReportCollection.Values)
					{
						if (eventReport.Variables.Contains(varItem.VId))
						{
							MessageBox.Show("Variable is used by a Event Report", "Error");
							return;
						}
					}
					MainForm.GetInstace().EqConfig.VariableCollection.Remove(varItem.VId);
				}
				this.FillVariablesList();
			}
			else
			{
				MessageBox.Show("No item(s) selecetd");
			}
		}
		
		void ToolStripMenuItemAddClick(object sender, EventArgs e)
		{
			OnAddEvent(sender, e);
		}
		
		void ToolStripMenuItemEditClick(object sender, EventArgs e)
		{
			OnEditEvent(sender, e);
		}
		
		void ToolStripMenuItemDeleteClick(object sender, EventArgs e)
		{
			OnDeleteEvent(sender, e);
		}
		/// <summary>
		/// Right-click with a selection enables every menu item except the one tagged "add"; with
		/// no selection, only that one is enabled. Every menu item needs a non-null Tag. The result
		/// is the same however many rows are selected.
		/// </summary>
		void ListViewStatusVariableMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right && !Program.ReadOnly)
			{
				if (this.listViewVariable.SelectedItems.Count > 0)
				{
					foreach(ListViewItem item in this.listViewVariable.SelectedItems)
					{
						foreach(ToolStripMenuItem menuItem in this.listViewVariable.ContextMenuStrip.Items)
						{
							if (menuItem.Tag.ToString() != "add")
								menuItem.Enabled = true;
							else
								menuItem.Enabled = false;
						}
					}
				}
				else
				{
					foreach(ToolStripMenuItem menuItem in this.listViewVariable.ContextMenuStrip.Items)
					{
						if (menuItem.Tag.ToString() != "add")
							menuItem.Enabled = false;
						else
							menuItem.Enabled = true;
					}
				}
			}
		}
		void ListViewStatusVariableItemActivate(object sender, EventArgs e)
		{
			OnEditEvent(sender, e);
		}
		
		/// <summary>
		/// The menu items and item activation go through these overridable methods, but the buttons
		/// are wired straight to the handlers.
		/// </summary>
		protected virtual void OnAddEvent(object sender, EventArgs e)
		{
			this.buttonAdd_Click(sender, e);
		}
		
		protected virtual void OnEditEvent(object sender, EventArgs e)
		{
			this.buttonEdit_Click(sender, e);
		}
		
		protected virtual void OnDeleteEvent(object sender, EventArgs e)
		{
			this.buttonDelete_Click(sender, e);
		}
		/// <summary>
		/// Only the first two column headers are renamed. Until a tab change, the headers keep the
		/// designer's text.
		/// </summary>
		void TabControl1SelectedIndexChanged(object sender, EventArgs e)
		{
			this.listViewVariable.Tag = this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Tag;
			if (this.listViewVariable.Tag == typeof(StatusVariable))
			{
				this.listViewVariable.Columns[1].Text = "SVID";
				this.listViewVariable.Columns[0].Text = "SVID Description";
			}
			else if (this.listViewVariable.Tag == typeof(DataVariable))
			{
				this.listViewVariable.Columns[1].Text = "DVID";
				this.listViewVariable.Columns[0].Text = "DVID Description";
			}
			else
			{
				this.listViewVariable.Columns[1].Text = "ECID";
				this.listViewVariable.Columns[0].Text = "ECID Description";
			}
			
			this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Controls.Clear();
			this.tabControl1.TabPages[this.tabControl1.SelectedIndex].Controls.Add(this.listViewVariable);
			
			this.FillVariablesList();
		}
		/// <summary>
		/// Rebuilds the rows so that changes made to the configuration elsewhere become visible.
		/// </summary>
		void ButtonRefreshClick(object sender, EventArgs e)
		{
			this.FillVariablesList();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns the context menu, which was created with it.
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The list view is first placed on the form itself; Load moves it into the selected tab
		/// page.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.listViewVariable = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
			this.contextMenuStripStatusVariable = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.buttonEdit = new System.Windows.Forms.Button();
			this.buttonDelete = new System.Windows.Forms.Button();
			this.buttonAdd = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.contextMenuStripStatusVariable.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// listViewVariable
			// 
			this.listViewVariable.Activation = System.Windows.Forms.ItemActivation.TwoClick;
			this.listViewVariable.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
									this.columnHeader1,
									this.columnHeader2,
									this.columnHeader3,
									this.columnHeader4,
									this.columnHeader5});
			this.listViewVariable.ContextMenuStrip = this.contextMenuStripStatusVariable;
			this.listViewVariable.FullRowSelect = true;
			this.listViewVariable.GridLines = true;
			this.listViewVariable.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewVariable.Location = new System.Drawing.Point(0, 0);
			this.listViewVariable.Name = "listViewVariable";
			this.listViewVariable.Size = new System.Drawing.Size(455, 311);
			this.listViewVariable.TabIndex = 3;
			this.listViewVariable.UseCompatibleStateImageBehavior = false;
			this.listViewVariable.View = System.Windows.Forms.View.Details;
			this.listViewVariable.ItemActivate += new System.EventHandler(this.ListViewStatusVariableItemActivate);
			this.listViewVariable.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ListViewStatusVariableMouseUp);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "SVID Name";
			this.columnHeader1.Width = 190;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "SVID";
			this.columnHeader2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Format";
			this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeader3.Width = 80;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Value";
			this.columnHeader4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "Unit";
			this.columnHeader5.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// contextMenuStripStatusVariable
			// 
			this.contextMenuStripStatusVariable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
									this.toolStripMenuItemAdd,
									this.toolStripMenuItemEdit,
									this.toolStripMenuItemDelete});
			this.contextMenuStripStatusVariable.Name = "contextMenuStripEnableEvent";
			this.contextMenuStripStatusVariable.Size = new System.Drawing.Size(108, 70);
			// 
			// toolStripMenuItemAdd
			// 
			this.toolStripMenuItemAdd.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.table_add;
			this.toolStripMenuItemAdd.Name = "toolStripMenuItemAdd";
			this.toolStripMenuItemAdd.Size = new System.Drawing.Size(107, 22);
			this.toolStripMenuItemAdd.Tag = "add";
			this.toolStripMenuItemAdd.Text = "Add";
			this.toolStripMenuItemAdd.Click += new System.EventHandler(this.ToolStripMenuItemAddClick);
			// 
			// toolStripMenuItemEdit
			// 
			this.toolStripMenuItemEdit.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.table_edit;
			this.toolStripMenuItemEdit.Name = "toolStripMenuItemEdit";
			this.toolStripMenuItemEdit.Size = new System.Drawing.Size(107, 22);
			this.toolStripMenuItemEdit.Tag = "editEvent";
			this.toolStripMenuItemEdit.Text = "Edit";
			this.toolStripMenuItemEdit.Click += new System.EventHandler(this.ToolStripMenuItemEditClick);
			// 
			// toolStripMenuItemDelete
			// 
			this.toolStripMenuItemDelete.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.table_delete;
			this.toolStripMenuItemDelete.Name = "toolStripMenuItemDelete";
			this.toolStripMenuItemDelete.Size = new System.Drawing.Size(107, 22);
			this.toolStripMenuItemDelete.Tag = "deleteEvent";
			this.toolStripMenuItemDelete.Text = "Delete";
			this.toolStripMenuItemDelete.Click += new System.EventHandler(this.ToolStripMenuItemDeleteClick);
			// 
			// buttonEdit
			// 
			this.buttonEdit.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.table_edit;
			this.buttonEdit.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonEdit.Location = new System.Drawing.Point(492, 124);
			this.buttonEdit.Name = "buttonEdit";
			this.buttonEdit.Size = new System.Drawing.Size(75, 28);
			this.buttonEdit.TabIndex = 17;
			this.buttonEdit.Text = "Edit";
			this.buttonEdit.UseVisualStyleBackColor = true;
			this.buttonEdit.Click += new System.EventHandler(this.buttonEdit_Click);
			// 
			// buttonDelete
			// 
			this.buttonDelete.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.table_delete;
			this.buttonDelete.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonDelete.Location = new System.Drawing.Point(492, 158);
			this.buttonDelete.Name = "buttonDelete";
			this.buttonDelete.Size = new System.Drawing.Size(75, 28);
			this.buttonDelete.TabIndex = 16;
			this.buttonDelete.Text = "Delete";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
			// 
			// buttonAdd
			// 
			this.buttonAdd.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.table_add;
			this.buttonAdd.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonAdd.Location = new System.Drawing.Point(492, 90);
			this.buttonAdd.Name = "buttonAdd";
			this.buttonAdd.Size = new System.Drawing.Size(75, 28);
			this.buttonAdd.TabIndex = 15;
			this.buttonAdd.Text = "Add";
			this.buttonAdd.UseVisualStyleBackColor = true;
			this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(22, 67);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(464, 342);
			this.tabControl1.TabIndex = 18;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.TabControl1SelectedIndexChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(456, 316);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Status Variables";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(456, 316);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Data Variables";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// tabPage3
			// 
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage3.Size = new System.Drawing.Size(456, 316);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Equipment Constant";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// buttonRefresh
			// 
			this.buttonRefresh.Image = global::Alraro.Talranix.SecsLib.GemCC.Properties.Resources.arrow_refresh_small;
			this.buttonRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.buttonRefresh.Location = new System.Drawing.Point(492, 228);
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.Size = new System.Drawing.Size(75, 28);
			this.buttonRefresh.TabIndex = 19;
			this.buttonRefresh.Text = "Refresh";
			this.buttonRefresh.UseVisualStyleBackColor = true;
			this.buttonRefresh.Click += new System.EventHandler(this.ButtonRefreshClick);
			// 
			// VariablesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonRefresh);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.buttonEdit);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonAdd);
			this.Controls.Add(this.listViewVariable);
			this.Name = "VariablesForm";
			this.Title = "Variables";
			this.Load += new System.EventHandler(this.VariablesForm_Load);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.listViewVariable, 0);
			this.Controls.SetChildIndex(this.buttonAdd, 0);
			this.Controls.SetChildIndex(this.buttonDelete, 0);
			this.Controls.SetChildIndex(this.buttonEdit, 0);
			this.Controls.SetChildIndex(this.tabControl1, 0);
			this.Controls.SetChildIndex(this.buttonRefresh, 0);
			this.contextMenuStripStatusVariable.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}

/*
 * Lets the user view and edit per-module logging severities held by a LoggingCoordinator. When
 * shown, it builds a tree from the coordinator's Severities: dotted module names are split into
 * nested nodes under a root node that stands for the empty name, and each node carries a
 * TreeNodeInfo with its effective severity and flags. Clicking a node opens a drop-down over it,
 * and picking a severity applies it to that node and cascades it to descendants that have no
 * severity of their own. Add, Reset and Show All edit the tree, and nodes flagged as changed are
 * written back as SetSeverity or ResetSeverity calls only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PRIDALIN.Core.IO
{
    public class LoggingConfigurator : Form
    {
        /// <summary>
        /// Backing field for Instance; while it is null, the getter falls back to
        /// LoggingCoordinator.Instance.
        /// </summary>
        private LoggingCoordinator coordinator;

        /// <summary>
        /// Display name of the node for the empty module name. It is turned back into an empty
        /// string when saving, and the Reset button is kept disabled for it.
        /// </summary>
        private const string RootModuleName = "<Root>";

        /// <summary>
        /// Per-node state in TreeNode.Tag. Severity is the effective level, Configured means the
        /// node has its own level rather than an inherited one, and Changed means it must be
        /// written back on OK.
        /// </summary>
        class TreeNodeInfo
        {
            public TreeNodeInfo(LoggingSeverity severity)
            {
                Severity = severity;
                Changed = false;
                Configured = false;
            }

            public LoggingSeverity Severity { get; set; }
            public bool Changed { get; set; }
            public bool Configured { get; set; }
        }

        /// <summary>
        /// Tree view that edits a node's severity through a temporary ComboBox placed over the
        /// clicked node. At most one such box exists at a time, held in comboBox.
        /// </summary>
        class ComboBoxTreeView : TreeView
        {
            private ComboBox comboBox;

            /// <summary>
            /// Builds a new depth-first pre-order list on every read, so each parent comes before
            /// its children.
            /// </summary>
            public IEnumerable<TreeNode> AllNodes
            {
                get
                {
                    var result = new List<TreeNode>();
                    AddChildNodes(Nodes, result);
                    return result;
                }
            }

            private static void AddChildNodes(TreeNodeCollection inList, ICollection<TreeNode> outlist)
            {
                foreach (TreeNode node in inList)
                {
                    outlist.Add(node);
                    AddChildNodes(node.Nodes, outlist);
                }
            }

            protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
            {
                if (comboBox != null)
                {
                    // A click inside the open box belongs to the box itself. Any other click
                    // closes it without applying a choice.
                    if (comboBox.Bounds.Contains(e.X, e.Y))
                        return;
                    HideComboBox(false);
                }

                // Clicks outside the node's label, such as on the expand glyph or the empty part
                // of the row, do not open the box.
                if (!e.Node.Bounds.Contains(e.X, e.Y))
                    return;

                comboBox = new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList
                };
                var graphics = comboBox.CreateGraphics();
                float width = 0;
                // Items are built from SeverityList in its order, so an item's index is also its
                // index into SeverityList, which HideComboBox relies on. The widest measured item
                // sets the box width.
                foreach (var severity in SeverityList)
                {
                    var item = string.Format("{0} ({1})", e.Node.Name, severity);
                    var itemWidth = graphics.MeasureString(item, comboBox.Font).Width;
                    if (itemWidth > width)
                        width = itemWidth;
                    comboBox.Items.Add(item);
                }
                comboBox.MaxDropDownItems = comboBox.Items.Count;
                // The node text uses the same "Name (severity)" format as the items, so an exact
                // match preselects the node's current level.
                comboBox.SelectedIndex = comboBox.FindStringExact(e.Node.Text);
                Controls.Add(comboBox);
                var x = e.Node.Bounds.X - 1;
                var w = (int)width + 20;
                // Clips the box so its right edge stays 2 pixels inside the tree. For example,
                // with x = 30, a widest item of 150 (w = 170) and a tree width of 180, the limit
                // is 178, so w shrinks by 22 to 148.
                if (x + w > Bounds.Width - 2)
                    w -= (x + w) - (Bounds.Width - 2);
                comboBox.SetBounds(x, e.Node.Bounds.Y - 2, w, e.Node.Bounds.Height);
                comboBox.SelectedValueChanged += ComboBoxSelectedValueChanged;
                comboBox.DropDownClosed += ComboBoxDropDownClosed;
                comboBox.Show();
                base.OnNodeMouseClick(e);
            }

            /// <summary>
            /// The box sits at fixed coordinates, so scrolling would leave it away from its node.
            /// It is closed without applying.
            /// </summary>
            protected override void OnMouseWheel(MouseEventArgs e)
            {
                HideComboBox(false);
                base.OnMouseWheel(e);
            }

            private void ComboBoxDropDownClosed(object sender, EventArgs e)
            {
                HideComboBox(true);
            }

            private void ComboBoxSelectedValueChanged(object sender, EventArgs e)
            {
                HideComboBox(true);
            }

            /// <summary>
            /// Tears down the box. When update is true, it then applies the chosen severity to
            /// SelectedNode, forcing it onto that node and cascading it to unconfigured
            /// descendants.
            /// </summary>
            public void HideComboBox(bool update)
            {
                if (comboBox == null)
                    return;
                // Handlers are detached first so that hiding or closing the drop-down below cannot
                // call back into this method.
                comboBox.SelectedValueChanged -= ComboBoxSelectedValueChanged;
                comboBox.DropDownClosed -= ComboBoxDropDownClosed;
                var currentText = string.Empty;
                if (comboBox.SelectedItem != null)
                    currentText = comboBox.SelectedItem.ToString();
                // The choice is read before the box is disposed. Its index maps straight to
                // SeverityList.
                var severity = SeverityList[comboBox.SelectedIndex];
                comboBox.Hide();
                comboBox.DroppedDown = false;
                Controls.Remove(comboBox);
                comboBox.Dispose();
                comboBox = null;
                if (!update || SelectedNode == null)
                    return;
                var info = SelectedNode.Tag as TreeNodeInfo;
                if (info != null)
                {
                    // A node becomes changed and configured when the picked entry differs from
                    // the text it already shows; closing on the same entry keeps its flags.
                    if (SelectedNode.Text != currentText)
                        info.Changed = info.Configured = true;
                }
                UpdateNodeSeverities(SelectedNode, severity, true);
            }

            /// <summary>
            /// Sets the node's text, and its Severity when it has a TreeNodeInfo, then recurses
            /// into children without force. A node without a TreeNodeInfo still gets new text, and
            /// its children are still visited.
            /// </summary>
            public void UpdateNodeSeverities(TreeNode treeNode, LoggingSeverity loggingSeverity, bool force = false)
            {
                var info = treeNode.Tag as TreeNodeInfo;
                if (info != null)
                {
                    if (!force)
                    {
                        // Without force, a node that is configured or changed keeps its level, and
                        // because this returns before the recursion, its whole subtree is left
                        // alone too.
                        if (info.Changed || info.Configured)
                            return;
                    }
                    info.Severity = loggingSeverity;
                }
                treeNode.Text = string.Format("{0} ({1})", treeNode.Name, loggingSeverity);
                foreach (TreeNode node in treeNode.Nodes)
                {
                    UpdateNodeSeverities(node, loggingSeverity);
                }
            }
        }

        #region MS Windows Form Designer

        public LoggingConfigurator()
        {
            InitializeComponent();
            // Sorting keeps siblings in name order, wherever they are added.
            treeViewSeverities.Sorted = true;
        }

        #region IDisposable

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonReset;
        private System.Windows.Forms.TextBox textBoxModule;
        private System.Windows.Forms.Button buttonAdd;
        private System.Windows.Forms.Button buttonShowAllModules;
        private ComboBoxTreeView treeViewSeverities;

        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonReset = new System.Windows.Forms.Button();
            this.textBoxModule = new System.Windows.Forms.TextBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonShowAllModules = new System.Windows.Forms.Button();
            this.treeViewSeverities = new PRIDALIN.Core.IO.LoggingConfigurator.ComboBoxTreeView();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(205, 335);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(124, 335);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonReset
            // 
            this.buttonReset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonReset.Enabled = false;
            this.buttonReset.Location = new System.Drawing.Point(13, 335);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(75, 23);
            this.buttonReset.TabIndex = 3;
            this.buttonReset.Text = "Reset";
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.ButtonResetClick);
            // 
            // textBoxModule
            // 
            this.textBoxModule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxModule.Location = new System.Drawing.Point(13, 309);
            this.textBoxModule.Name = "textBoxModule";
            this.textBoxModule.Size = new System.Drawing.Size(75, 20);
            this.textBoxModule.TabIndex = 1;
            this.textBoxModule.TextChanged += new System.EventHandler(this.TextBoxModuleTextChanged);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(95, 305);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.ButtonAddClick);
            // 
            // buttonShowAllModules
            // 
            this.buttonShowAllModules.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowAllModules.Location = new System.Drawing.Point(205, 305);
            this.buttonShowAllModules.Name = "buttonShowAllModules";
            this.buttonShowAllModules.Size = new System.Drawing.Size(75, 23);
            this.buttonShowAllModules.TabIndex = 6;
            this.buttonShowAllModules.Text = "Show All";
            this.buttonShowAllModules.UseVisualStyleBackColor = true;
            this.buttonShowAllModules.Click += new System.EventHandler(this.ButtonShowAllModulesClick);
            // 
            // treeViewSeverities
            // 
            this.treeViewSeverities.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.treeViewSeverities.FullRowSelect = true;
            this.treeViewSeverities.Location = new System.Drawing.Point(13, 13);
            this.treeViewSeverities.Name = "treeViewSeverities";
            this.treeViewSeverities.Size = new System.Drawing.Size(267, 286);
            this.treeViewSeverities.TabIndex = 7;
            this.treeViewSeverities.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewSeveritiesAfterSelect);
            // 
            // LoggingConfigurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(292, 370);
            this.Controls.Add(this.treeViewSeverities);
            this.Controls.Add(this.buttonShowAllModules);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.textBoxModule);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 200);
            this.Name = "LoggingConfigurator";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set Logging Severities";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Properties and Event Handlers

        /// <summary>
        /// Builds a new list on each read. Its order defines the mapping from combo box index to
        /// severity.
        /// </summary>
        private static List<LoggingSeverity> SeverityList
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return new List<LoggingSeverity>
                    {
                        LoggingSeverity.Nothing,
                        LoggingSeverity.UserError,
                        LoggingSeverity.UserWarning,
                        LoggingSeverity.UserMessage,
                        LoggingSeverity.SoftwareError,
                        LoggingSeverity.SoftwareWarning,
                        LoggingSeverity.SoftwareMessage,
                        LoggingSeverity.SoftwareTracing,
                        LoggingSeverity.SoftwareTiming,
                    };
            }
        }

        /// <summary>
        /// An injected coordinator takes precedence. If both it and LoggingCoordinator.Instance are
        /// null, loading and saving do nothing.
        /// </summary>
        public LoggingCoordinator Instance
        {
            get
            {
                return coordinator ?? (coordinator = LoggingCoordinator.Instance);
            }
            set
            {
                coordinator = value;
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch on every showing and re-enables Show All, so edits not
        /// saved with OK are discarded.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            treeViewSeverities.Nodes.Clear();
            buttonShowAllModules.Enabled = true;

            if (Instance == null)
                return;

            TreeNode rootNode = null;

            foreach (var item in Instance.Severities)
            {
                var s = item.Key;
                var severity = item.Value;
                // The empty module name is the root. Its severity is marked as configured.
                if (string.IsNullOrEmpty(s))
                {
                    rootNode = AddNewNode(treeViewSeverities.Nodes, RootModuleName, severity, true, false);
                }
                else
                {
                    if (rootNode == null)
                    {
                        rootNode = new TreeNode();
                        treeViewSeverities.Nodes.Add(rootNode);
                    }
                    AddModule(rootNode, s, severity);
                }
            }
            treeViewSeverities.ExpandAll();
        }

        /// <summary>
        /// Walks or creates one node per dot-separated segment. Existing nodes are matched by Name
        /// among direct children only, and the walk tracks the severity of the deepest node found
        /// so far.
        /// </summary>
        private static void AddModule(TreeNode rootNode, string moduleName, LoggingSeverity? loggingSeverity)
        {
            var subModules = moduleName.Split(".".ToCharArray());
            var subNodes = rootNode.Nodes;
            var currentSeverity = ((TreeNodeInfo)rootNode.Tag).Severity;
            for (var i = 0; i < subModules.Length; i ++)
            {
                var subModule = subModules[i];
                // Only a single match is followed. With zero matches, or with several duplicates,
                // a new node is added.
                var nodes = subNodes.Find(subModule, false);
                if (nodes.Length == 1)
                {
                    subNodes = nodes[0].Nodes;
                    currentSeverity = ((TreeNodeInfo)nodes[0].Tag).Severity;
                }
                else
                {
                    // Only a newly created last segment gets the given severity and is marked
                    // configured. Intermediate nodes inherit. For example, under a root at
                    // UserWarning, "Net.Http" at SoftwareError creates Net (UserWarning, not
                    // configured) and Http (SoftwareError, configured). A last segment that
                    // already exists is left as it is.
                    var configured = i == subModules.Length - 1 && loggingSeverity.HasValue;
                    var severity = currentSeverity;
                    if (configured)
                        severity = loggingSeverity.Value;
                    subNodes = AddNewNode(subNodes, subModule, severity, configured, false).Nodes;
                }
            }
        }

        /// <summary>
        /// Creates a node whose Name is the bare segment, used as the key by Find and when
        /// rebuilding the full name, and whose text shows the severity.
        /// </summary>
        private static TreeNode AddNewNode(TreeNodeCollection nodes, string subModule, LoggingSeverity severity, bool configured, bool changed)
        {
            var node = new TreeNode
            {
                Name = subModule,
                Text = string.Format("{0} ({1})", subModule, severity),
                Tag = new TreeNodeInfo(severity)
                {
                    Configured = configured,
                    Changed = changed,
                },
            };
            nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Writes back only on OK. Each changed node's full dotted name is rebuilt from its
        /// ancestors, leaving out the top-level node.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (DialogResult != DialogResult.OK) 
                return;

            if (Instance == null)
                return;

            foreach (var node in treeViewSeverities.AllNodes)
            {
                var info = node.Tag as TreeNodeInfo;
                if (info == null || !info.Changed)
                    continue;

                var moduleName = node.Name;
                for (var parent = node.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.Parent == null)
                        // This is the invisible root node. Do not add this to the name. 
                        break;
                    moduleName = parent.Name + "." + moduleName;
                }
                if (moduleName == RootModuleName)
                {
                    moduleName = string.Empty;
                }
                // A configured node stores its own level. A node cleared with Reset has its stored
                // level removed.
                if (info.Configured)
                {
                    Instance.SetSeverity(moduleName, info.Severity);
                }
                else
                    Instance.ResetSeverity(moduleName);
            }

        }

        /// <summary>
        /// Any open box is closed without applying.
        /// </summary>
        private void ButtonAddClick(object sender, EventArgs e)
        {
            if (treeViewSeverities.SelectedNode == null)
                return;
            treeViewSeverities.HideComboBox(false);
            var parentInfo = treeViewSeverities.SelectedNode.Tag as TreeNodeInfo;
            if (parentInfo == null)
                return;
            // The new child inherits the parent's level and is neither configured nor changed, so
            // it is not saved unless a severity is then picked for it.
            AddNewNode(treeViewSeverities.SelectedNode.Nodes, textBoxModule.Text, parentInfo.Severity, false, false);
            treeViewSeverities.SelectedNode.Expand();
            textBoxModule.Text = string.Empty;
        }

        /// <summary>
        /// Makes the selected node inherit again. It is flagged as changed but not configured, so
        /// OK leads to ResetSeverity for it.
        /// </summary>
        private void ButtonResetClick(object sender, EventArgs e)
        {
            if (treeViewSeverities.SelectedNode == null)
                return;
            // Top-level nodes have no parent level to fall back to.
            if (treeViewSeverities.SelectedNode.Parent == null)
                return;
            TreeNodeInfo info = treeViewSeverities.SelectedNode.Tag as TreeNodeInfo;
            if (info == null)
                return;
            var parentInfo = treeViewSeverities.SelectedNode.Parent.Tag as TreeNodeInfo;
            if (parentInfo == null)
                return;
            treeViewSeverities.HideComboBox(false);
            info.Changed = true;
            info.Configured = false;
            // Forced, so the node itself takes the parent's level. Descendants follow unless they
            // are configured or changed.
            treeViewSeverities.UpdateNodeSeverities(treeViewSeverities.SelectedNode, parentInfo.Severity, true);
        }

        /// <summary>
        /// Adds every known module that is missing, as unconfigured nodes that inherit their level,
        /// under the first top-level node.
        /// </summary>
        private void ButtonShowAllModulesClick(object sender, EventArgs e)
        {
            // Disabled until the next showing, since OnShown re-enables it.
            buttonShowAllModules.Enabled = false;
            foreach (var item in Instance.KnownModules)
            {
                AddModule(treeViewSeverities.Nodes[0], item, null);
            }
            treeViewSeverities.ExpandAll();
        }

        /// <summary>
        /// Add is enabled only when a name has been typed and a node is selected to become its
        /// parent.
        /// </summary>
        private void TextBoxModuleTextChanged(object sender, EventArgs e)
        {
            buttonAdd.Enabled = false;
            if (string.IsNullOrEmpty(textBoxModule.Text))
                return;
            if (treeViewSeverities.SelectedNode == null)
                return;
            buttonAdd.Enabled = true;
        }

        /// <summary>
        /// Reset is enabled for any selected node except the one named as the root.
        /// </summary>
        private void TreeViewSeveritiesAfterSelect(object sender, TreeViewEventArgs e)
        {
            buttonReset.Enabled = false;
            if (treeViewSeverities.SelectedNode == null)
                return;
            if (treeViewSeverities.SelectedNode.Name == RootModuleName)
                return;
            buttonReset.Enabled = true;
        }

        #endregion
    }
}

/*
 * Holds the single GEM Control Center window. The private constructor resolves the two setting
 * paths against the program folder, starts the controller and loads its configuration. It then
 * builds the menu, the status strip and a page list whose selection swaps the page shown in the
 * fill panel. Pages reach the window through GetInstace and report edits through OnDataChanged,
 * which sets an unsaved flag and adds a star to the caption; SaveConfiguration clears both and
 * notifies the event page. Closing asks to save only when the flag is set and the program is not
 * read-only, and after close the controller and the log manager are disposed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Properties;
using Alraro.Talranix.SecsLib.Gem;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// The GEM Control Center window: starts a GemController on the configured GEM configuration
    /// (EqConfigFile) and communication settings (CommConfig), shows the pages that edit the
    /// configuration, and saves it. Relative setting paths are taken from the program folder.
    /// </summary>
    public class MainForm : Form
    {
        private const string Caption = "GEM Control Center";
        private static MainForm instance;

        /// <summary>
        /// Kept as a field, unlike the other pages, because SaveConfiguration must tell this page
        /// that the data were saved.
        /// </summary>
        private readonly EventForm eventForm;
        private readonly Panel panelPage = new Panel { Dock = DockStyle.Fill };
        private readonly ListBox listBoxPages = new ListBox { Dock = DockStyle.Left, Width = 150, IntegralHeight = false };
        private readonly ToolStripStatusLabel labelComm = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel labelControl = new ToolStripStatusLabel();
        /// <summary>
        /// True from an OnDataChanged call until the next save, and read only when the window
        /// closes.
        /// </summary>
        private bool dataChanged;

        public static MainForm GetInstace()
        {
            // Without the early assignment in the constructor, a page calling this during
            // construction would find null here and build a second window.
            if (instance == null)
                instance = new MainForm();
            return instance;
        }

        /// <summary>
        /// The running controller; the pages set alarms, raise events and set variables on it.
        /// </summary>
        public IGemController GemController { get; private set; }

        /// <summary>
        /// The controller's equipment configuration, which the pages edit in place.
        /// </summary>
        public EquipmentConfiguration EqConfig { get; private set; }

        private MainForm()
        {
            // The pages call GetInstace() while they load.
            instance = this;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // The settings are overwritten in memory with full paths; Path.Combine returns the
            // second part unchanged when it is already rooted, so absolute settings stay as they
            // are.
            Settings.Default["EqConfigFile"] = Path.Combine(dir, Settings.Default.EqConfigFile);
            Settings.Default["CommConfig"] = Path.Combine(dir, Settings.Default.CommConfig);
            GemController = new GemController();
            // Loaded here so EqConfig is already set before any page is created below.
            UpdateEqConfigFromService();

            Text = Caption;
            ClientSize = new Size(900, 620);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            ToolStripItem save = file.DropDownItems.Add("&Save configuration", null, (s, e) => SaveConfiguration());
            // In read-only mode the save item is hidden, and OnFormClosing skips its prompt as
            // well, so the configuration is never saved from the menu or on close.
            save.Visible = !Program.ReadOnly;
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            ToolStripMenuItem comm = new ToolStripMenuItem("&Communication");
            comm.DropDownItems.Add("&Enable", null, (s, e) => GemController.EnableCommunication());
            comm.DropDownItems.Add("&Disable", null, (s, e) => GemController.DisableCommunication());
            ToolStripMenuItem control = new ToolStripMenuItem("C&ontrol");
            control.DropDownItems.Add("Online &remote", null, (s, e) => GemController.ChangeControlState(GemControlState.OnlineRemote));
            control.DropDownItems.Add("Online &local", null, (s, e) => GemController.ChangeControlState(GemControlState.OnlineLocal));
            control.DropDownItems.Add("&Offline", null, (s, e) => GemController.ChangeControlState(GemControlState.EquipmentOffline));
            menu.Items.AddRange(new ToolStripItem[] { file, comm, control });

            StatusStrip status = new StatusStrip();
            status.Items.Add(labelComm);
            status.Items.Add(labelControl);
            if (GemController.IsDemoLicense())
                status.Items.Add(new ToolStripStatusLabel("Demo license"));

            eventForm = new EventForm();
            // Each page object itself is the list item: DisplayMember "Title" makes the list show
            // its title, and the selection handler casts the selected item back to a Control.
            foreach (GemCcForm page in new GemCcForm[] { new AlarmForm(), eventForm, new ReportForm(), new VariablesForm(), new RemoteCommandForm() })
            {
                page.Dock = DockStyle.Fill;
                listBoxPages.Items.Add(page);
            }
            listBoxPages.DisplayMember = "Title";
            listBoxPages.SelectedIndexChanged += (s, e) =>
            {
                // Clearing first keeps only one page in the panel; Controls.Clear does not dispose
                // the removed page, so it keeps its state until it is selected again.
                panelPage.Controls.Clear();
                panelPage.Controls.Add((Control)listBoxPages.SelectedItem);
            };

            Controls.Add(panelPage);
            Controls.Add(listBoxPages);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Setting the index raises SelectedIndexChanged, so the alarm page is shown at start.
            listBoxPages.SelectedIndex = 0;

            GemController.CommStateChangedEvent += (s, e) => ShowState();
            GemController.ControlStateChangedEvent += (s, e) => ShowState();
            // Fills the labels with the starting state, since no change event may arrive.
            ShowState();
        }

        /// <summary>
        /// Takes the configuration again from the controller.
        /// </summary>
        public void UpdateEqConfigFromService()
        {
            EqConfig = EquipmentConfiguration.Instance.GetEqConfig();
        }

        /// <summary>
        /// Marks the configuration as changed and not yet saved.
        /// </summary>
        public void OnDataChanged()
        {
            // Repeated calls just set the same flag and caption again.
            dataChanged = true;
            Text = Caption + " *";
        }

        private void SaveConfiguration()
        {
            EqConfig.SaveEqConfig();
            dataChanged = false;
            Text = Caption;
            // The event page is the only page told about a save.
            eventForm.OnDataSaved();
        }

        /// <summary>
        /// Controller events come from its threads.
        /// </summary>
        private void ShowState()
        {
            if (InvokeRequired)
            {
                // BeginInvoke queues the same method on the UI thread without waiting, so the
                // controller's thread is not held up by the window.
                BeginInvoke(new Action(ShowState));
                return;
            }
            labelComm.Text = GemController.IsCommunicating() ? "Communicating" : "Not communicating";
            labelControl.Text = GemController.GetControlState().ToString();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (dataChanged && !Program.ReadOnly)
            {
                // Yes saves and then closes, No closes without saving, and Cancel keeps the window
                // open.
                DialogResult answer = MessageBox.Show("Save the changed configuration?", Caption, MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                if (answer == DialogResult.Yes)
                    SaveConfiguration();
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Disposed after the base handling, once closing can no longer be cancelled.
            GemController.Dispose();
            // Its writer thread would keep the process alive.
            LogManager.GetInstance().Dispose();
        }
    }
}

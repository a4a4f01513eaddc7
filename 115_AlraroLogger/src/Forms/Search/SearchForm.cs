/*
 * Searches one LogTabPage of the linked LogControl for a text, forward or back, selects the found
 * row and reports a miss in the label. Find picks the page through GetSearchPage and brings its
 * tab to the front. It leaves the start row to the page's own selection, so repeated Next presses
 * step on from the last hit.
 */
using System;
using System.Windows.Forms;
using Alraro.Logger.Forms.Data;

namespace Alraro.Logger.Forms.Search
{
    /// <summary>
    /// Search window of a LogControl: finds the next or previous row holding a text, in the
    /// current logger's page or in the "General" page that holds all loggers.
    /// </summary>
    internal class SearchForm : Form
    {
        private readonly TextBox textBox_Search = new TextBox();
        private readonly ComboBox comboBox_Place = new ComboBox();
        private readonly Label label_Result = new Label();

        public LogControl LogControl { get; set; }

        public SearchForm()
        {
            Text = "Search";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new System.Drawing.Size(330, 90);

            textBox_Search.SetBounds(8, 8, 314, 20);
            comboBox_Place.SetBounds(8, 36, 150, 21);
            comboBox_Place.DropDownStyle = ComboBoxStyle.DropDownList;
            // The list offers every SearchPlaces value, and SelectedItem is read back as that
            // enum.
            comboBox_Place.DataSource = Enum.GetValues(typeof(SearchPlaces));
            var buttonPrevious = new Button { Text = "Previous" };
            buttonPrevious.SetBounds(166, 35, 75, 23);
            buttonPrevious.Click += (s, e) => FindPrevious();
            var buttonNext = new Button { Text = "Next" };
            buttonNext.SetBounds(247, 35, 75, 23);
            buttonNext.Click += (s, e) => FindNext();
            label_Result.SetBounds(8, 66, 314, 18);

            Controls.AddRange(new Control[] { textBox_Search, comboBox_Place, buttonPrevious, buttonNext, label_Result });
            // Enter runs FindNext.
            AcceptButton = buttonNext;
        }

        public void FindNext()
        {
            Find(true);
        }

        public void FindPrevious()
        {
            Find(false);
        }

        private void Find(bool forward)
        {
            LogTabPage page = GetSearchPage();
            // An empty text or a missing page ends the search without touching the label.
            if (page == null || textBox_Search.Text.Length == 0)
                return;

            ((TabControl)page.Parent).SelectedTab = page;
            // The page starts from its selected row, which SelectRow sets on a hit, so each call
            // continues from the previous one.
            int index = page.Find(textBox_Search.Text, forward);
            if (index >= 0)
                page.SelectRow(index);

            // Cleared on a hit; otherwise it names the searched text as not found.
            label_Result.Text = index >= 0 ? "" : "\"" + textBox_Search.Text + "\" not found";
        }

        private LogTabPage GetSearchPage()
        {
            if (LogControl == null)
                return null;

            // Searches the whole control tree by name, and the first match is taken as the main
            // tab control.
            var tabControls = LogControl.Controls.Find("tabControl_Main", true);
            if (tabControls.Length == 0)
                return null;

            var main = (TabControl)tabControls[0];
            // CurrentLogger searches whatever tab the main control shows.
            if ((SearchPlaces)comboBox_Place.SelectedItem == SearchPlaces.CurrentLogger)
                return main.SelectedTab as LogTabPage;

            // For the General place, a General tab in a compare tab control wins over the main
            // one. Tabs are matched by their text.
            foreach (var control in LogControl.Controls.Find("tabControl_Compare", true))
                foreach (TabPage page in ((TabControl)control).TabPages)
                    if (page.Text == "General")
                        return page as LogTabPage;

            foreach (TabPage page in main.TabPages)
                if (page.Text == "General")
                    return page as LogTabPage;

            // Null when no General tab exists, and also when the matched tab is not a LogTabPage.
            return null;
        }
    }
}

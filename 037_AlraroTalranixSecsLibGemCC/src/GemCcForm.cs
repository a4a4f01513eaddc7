using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Alraro.Talranix.SecsLib.GemCC
{
    /// <summary>
    /// Base of the GemCC pages (alarms, events, reports, variables, remote commands): a title
    /// with a line (groupBox1) under it. The main form shows one page at a time.
    /// </summary>
    public class GemCcForm : UserControl
    {
        protected GroupBox groupBox1;
        private Label labelTitle;

        public GemCcForm()
        {
            labelTitle = new Label();
            groupBox1 = new GroupBox();
            SuspendLayout();
            labelTitle.AutoSize = true;
            labelTitle.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold);
            labelTitle.Location = new Point(17, 17);
            labelTitle.Name = "labelTitle";
            groupBox1.Location = new Point(21, 50);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(540, 3);
            groupBox1.TabStop = false;
            Controls.Add(labelTitle);
            Controls.Add(groupBox1);
            Name = "GemCcForm";
            Size = new Size(600, 460);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The page title shown above the line.
        /// </summary>
        [Category("Appearance")]
        public string Title
        {
            get { return labelTitle.Text; }
            set { labelTitle.Text = value; }
        }
    }
}

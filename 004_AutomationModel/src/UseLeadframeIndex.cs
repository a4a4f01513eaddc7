/*
 * Models a matrix element that selects a leadframe index. The index is held in Column, Row is
 * pinned to 1, and Description cannot be changed through this type. The edit control shows the
 * shared pattern editor, disabled for reference, beside a separate editor bound to this entry for
 * the PerformAlignment flag.
 */
using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    [Serializable]
    public class UseLeadframeIndex : MatrixElementEntry
    {
        [XmlIgnore]
        public override string TypeName { get { return Resources.Use_Leadframe_Index; } }

        #region Properties
        private int _row = 1;
        /// <summary>
        /// The setter ignores its value and stores 1. For example, Row = 5 leaves Row at 1, and so
        /// does loading from XML.
        /// </summary>
        public override int Row { get { return _row; } set { _row = 1; } }

        /// <summary>
        /// Hides the base Description. The getter passes through the base value and the setter
        /// discards anything assigned.
        /// </summary>
        public new string Description { get { return base.Description; } set { } }

        private bool _performAlignment = true;
        public bool PerformAlignment
        {
            get { return _performAlignment; }
            set
            {
                // The change is raised only on a real change, so assigning true while it is
                // already true stays silent.
                if (_performAlignment != value)
                {
                    _performAlignment = value;
                    OnPropertyChanged("PerformAlignment");
                }
            }
        }
        #endregion

        public UseLeadframeIndex()
        {
        }

        public override void Execute(bool safeZHeight = true)
        {
        }

        public override string ToString()
        {
            // The leadframe index shown here is Column, because Row is always 1.
            return string.Format("Use leadframe index, Index: {0}", Column);
        }

        public override System.Windows.UIElement GetEditControl()
        {
            System.Windows.Controls.StackPanel stackpanel = new System.Windows.Controls.StackPanel();
            stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            UserControlEditPattern uc = new UserControlEditPattern(this);
            if (uc != null)
            {
                // The pattern editor is greyed out at a fixed width of 600. The editable controls
                // come from the second control, whose DataContext is this entry.
                uc.IsEnabled = false;
                uc.Width = 600;
                stackpanel.Children.Add(uc);
                stackpanel.Children.Add(new UserControlEditUseLeadframeIndex() { DataContext = this });
                return stackpanel;
            }
            return null;
        }
    }
}

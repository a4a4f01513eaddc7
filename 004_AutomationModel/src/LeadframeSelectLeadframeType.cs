/*
 * Automation step that selects a lead frame type on the tester by name. Execute passes
 * LeadframeType to the tester unchanged, also when it is null. The property notifies only on real
 * changes, and GetEditControl wraps this entry in a view model for its view.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using AutomationModel.ViewModels;
using AutomationModel.Views;
using WELRORA.CondorSigma;

namespace AutomationModel
{
    [Serializable]
    public class LeadframeSelectLeadframeType : AutomationEntry
    {
        #region Fields

        protected string _leadFrameType;

        #endregion

        #region Methods

        public override void Execute(bool safeZHeight = true)
        {
            var tester = GetTester();

            tester.SetSelectedLeadframe(LeadframeType);
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Leadframe_type;
            }
        }

        [XmlIgnore]
        public bool SupportEditAction 
        {
            get
            {
                return true;
            }
        }

        public string LeadframeType
        {
            get
            {
                return _leadFrameType;
            }
            set
            {
                // Setting the same name again raises no notification.
                if (_leadFrameType != value)
                {
                    _leadFrameType = value;
                    OnPropertyChanged("LeadframeType");
                }

            }
        }
                
        #endregion

        #region publicoverride

        public override UIElement GetEditControl()
        {
            // The view is bound to a view model built around this entry, not to the entry itself.
            var vm = new ViewModelLeadframeSelectLeadframeType(this);
            return new ViewLeadframeLeadframeType { DataContext = vm };
        }  

        public override string ToString()
        {
            return string.Format("Leadframe select leadframe type entry, leadframe type : {0}",
                                 LeadframeType);
        }

        #endregion
    }
}

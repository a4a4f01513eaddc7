/*
 * Holds the selection model and the list of leadframe names that the tester's leadframe loader
 * provides for choosing a leadframe type.
 */
using AutomationModel.Entries;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelLeadframeSelectLeadframeType : SimpleINotifyPropertyChangedImplementation
    {
        public List<string> LeadframeTypes { get; set; }
        public LeadframeSelectLeadframeType LeadframeSelectLeadframeType { get; set; }

        public ViewModelLeadframeSelectLeadframeType(LeadframeSelectLeadframeType leadframeSelectLeadframeType)
        {
            LeadframeSelectLeadframeType = leadframeSelectLeadframeType;

            var tester = LeadframeSelectLeadframeType.GetTester();

            try
            {
                // If reading the names fails, the exception is handled here, LeadframeTypes stays
                // null and the view model is still constructed.
                LeadframeTypes = tester.LeadframeLoader.GetNamesOfLeadframes();
            }
            catch(Exception ex)
            {
                ex.HandleException();
            }
        }
    }
}

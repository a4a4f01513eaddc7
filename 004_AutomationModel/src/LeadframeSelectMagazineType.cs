/*
 * Obsolete entry that holds only a magazine type name and has no Execute override of its own;
 * Convert turns it into a LeadframeSelectLeadframeType step.
 */
using System;
using AutomationModel.Entries;

namespace AutomationModel
{
    [Serializable]
    public class LeadframeSelectMagazineType : AutomationEntry, IObsoletedAutomationEntry
    {
        #region Fields

        private string _magazineType;

        #endregion

        #region Properties

        public string MagazineType
        {
            get
            {
                return _magazineType;
            }
            set
            {
                if (_magazineType != value)
                {
                    _magazineType = value;
                    OnPropertyChanged("MagazineType");
                }

            }
        }

        #endregion

        #region IObsoletedAutomationEntry

        public AutomationEntry Convert()
        {
            // The magazine type name is carried over unchanged as the new entry's LeadframeType.
            return new LeadframeSelectLeadframeType { LeadframeType = MagazineType };
        }

        #endregion
    }
}

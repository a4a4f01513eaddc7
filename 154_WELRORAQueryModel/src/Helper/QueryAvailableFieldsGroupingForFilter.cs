/*
 * Supplies the five field groups offered when filtering the available query fields. Each group
 * pairs a fixed key from the string properties with a localised description from the resources.
 * GetAllQueryGroups fills the list on first call and afterwards returns that same list object. A
 * change a caller makes to the list is therefore seen by every later caller, and descriptions keep
 * the text read at first use.
 */
using System.Collections.Generic;
using WELRORA.QueryModel.Models;

namespace WELRORA.QueryModel.Helper
{
    public sealed class QueryAvailableFieldsGroupingForFilter
    {
        public static QueryAvailableFieldsGroupingForFilter Instance { get; } = new QueryAvailableFieldsGroupingForFilter();

        /// <summary>
        /// These keys are constant and not localised, unlike the group descriptions.
        /// </summary>
        public string All
        {
            get { return "All"; }
        }

        public string Measurement
        {
            get { return "Measurement"; }
        }

        public string Sample
        {
            get { return "Sample"; }
        }

        public string Results
        {
            get { return "Results"; }
        }

        public string Fields
        {
            get { return "Fields"; }
        }

        /// <summary>
        /// Starts empty; an empty list is the signal that the groups still need to be built.
        /// </summary>
        private List<ModelAvailableFieldsGroupingForFilter> _queryGroups = new List<ModelAvailableFieldsGroupingForFilter>();

        public QueryAvailableFieldsGroupingForFilter()
        {
        }

        public List<ModelAvailableFieldsGroupingForFilter> GetAllQueryGroups()
        {
            // Because the check is on Count, a caller clearing the list causes the five groups to
            // be added again on the next call.
            if (_queryGroups.Count == 0)
            {
                _queryGroups.Add(new ModelAvailableFieldsGroupingForFilter { GroupName = All, GroupDescription = Resources.GroupName_All });
                _queryGroups.Add(new ModelAvailableFieldsGroupingForFilter { GroupName = Measurement, GroupDescription = Resources.GroupName_Measurement });
                _queryGroups.Add(new ModelAvailableFieldsGroupingForFilter { GroupName = Sample, GroupDescription = Resources.GroupName_Sample });
                _queryGroups.Add(new ModelAvailableFieldsGroupingForFilter { GroupName = Results, GroupDescription = Resources.GroupName_Results });
                _queryGroups.Add(new ModelAvailableFieldsGroupingForFilter { GroupName = Fields, GroupDescription = Resources.GroupName_Fields });
            }
            return _queryGroups;
        }
    }
}

/*
 * Builds sort expressions from query field names. GetSortingGroupName picks a table prefix by
 * looking for a tag inside the field name. GetSortingFieldName then joins prefix and name, closing
 * the bracket for pivot-table columns. Callers pass the result of the first method into the
 * second.
 */
using WELRORA.CondorSigma;
using WELRORA.QueryModel.Models;

namespace WELRORA.QueryModel.Helper
{
    public static class QuerySortingHelper
    {
        public static string GetSortingGroupName(string fieldname)
        {
            var groupname = string.Empty;

            // Tests run in order and the first match wins. "MEAS_SAMPLE" contains "SAMP" and gets
            // "samples.". "MRES_Result" gets "mres.". Names with no tag, such as "Colour", fall to
            // the pivot-table prefix. A null fieldname throws.
            if (fieldname.Contains("SAMP"))
                groupname = "samples.";
            else if (fieldname.Contains("MEAS"))
                groupname = "meas.";
            else if (fieldname.Contains("MRES"))
                groupname = "mres.";
            else if (fieldname.Contains("CURU"))
                groupname = "curu.";
            else if (fieldname.Contains("MHIS"))
                groupname = "methodHistory.";
            else if (fieldname.Contains("FORM"))
                groupname = "forms.";
            else if (fieldname.Contains("USER"))
                groupname = "users.";
            else if (fieldname.Contains("SHIS"))
                groupname = "sensorSettingHistory.";
            else if (fieldname.Contains("THIS"))
                groupname = "testerSettingsHistory.";
            else if (fieldname.Contains("RCOD"))
                groupname = "resultCodes.";
            else if (fieldname.Contains("RCGR"))
                groupname = "resultCodeGroups.";
            else if (fieldname.Contains("MACR"))
                groupname = "automations.";
            else
                groupname = "fieldsPivotTable.[";

            return groupname;
        }

        public static string GetSortingFieldName(string fieldname, string groupname)
        {
            // This field ignores the group and sorts on a computed expression instead.
            if (fieldname == "CURU_CurrentUserUnit_UnitPicture")
            {
                return "MRES_Result * MRES_Correlation";
            }
            // An opening bracket marks the pivot-table prefix. "mres." with "MRES_Result" gives
            // "mres.MRES_Result"; "fieldsPivotTable.[" with "Colour" gives
            // "fieldsPivotTable.[Colour]".
            if (!groupname.Contains("["))
            {
                return $"{groupname}{fieldname}";
            }
            else
            {
                return $"{groupname}{fieldname}]";
            }
        }
    }
}

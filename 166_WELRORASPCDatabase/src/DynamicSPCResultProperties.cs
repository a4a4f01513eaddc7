using System.Collections.Generic;
using System.Dynamic;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.CondorSigma;

namespace WELRORA.SPCDatabase
{
    public static class DynamicSPCResultProperties
    {
        // create result dynamic object based on SPC Results - generation of dynamic columns named after the test result type
        public static ExpandoObject SPCMeasurementResultsToExpandoObject(IList<ISPCMeasurementResult> list)
        {
            // A null or empty list yields null rather than an empty object, so callers must check
            // for null before reading columns.
            if (list == null || list.Count == 0)
            {
                return null;
            }
            dynamic expObj = new ExpandoObject(); // dynamic object creation
            foreach (ISPCMeasurementResult spcMeasurementResult in list)
            {
                // Null entries are skipped, so they add no column.
                if (spcMeasurementResult == null)
                {
                    continue;
                }
                // The column name is the enum name of ResultNr. A number with no matching enum
                // member becomes its digits as the name.
                TestResultType ttype = (TestResultType)spcMeasurementResult.ResultNr;
                Utils45.DynamicProperties.AddProperty(expObj, ttype.ToString(), spcMeasurementResult);  // add property to result dynamic object
            }
            return expObj;
        }

        // create result dynamic object based on SPC Samples - generation of dynamic columns with names "{Utils45.DynamicProperties.FieldColumnNamePreset}{fieldNr}"
        public static ExpandoObject SPCSampleFieldsToExpandoObject(IList<ISPCSampleFields> list)
        {
            if (list == null || list.Count == 0)
            {
                return null;
            }
            dynamic expObj = new ExpandoObject(); // dynamic object creation
            foreach (ISPCSampleFields spcSamplesFields in list)
            {
                if (spcSamplesFields == null)
                {
                    continue;
                }
                // Each column is named from the preset plus FieldNr, so column names depend on
                // field numbers, not list position.
                Utils45.DynamicProperties.AddProperty(expObj, $"{Utils45.DynamicProperties.FieldColumnNamePreset}{spcSamplesFields.FieldItems.FieldNr}", spcSamplesFields);  // add property to result dynamic object
            }
            return expObj;
        }
    }
}

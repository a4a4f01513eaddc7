using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using WELRORA.XceedDatagridExtensions;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Grid columns for the fields of a form: the value of the field in the sample's dynamic form
    /// columns (named Field_(field nr)), in the measurement grid through the measurement's sample.
    /// Columns of one form are merged under the form's name.
    /// </summary>
    public static class TestScreenFormColumnData
    {
        private static string FieldColumnName(ISPCFormFields formfield)
        {
            return $"SampleFormFields.{Utils45.DynamicProperties.FieldColumnNamePreset}{formfield.FieldNr}.FieldItems.ItemValue";
        }

        public static XceedColumnData GetMeasurementColumnForFormField(ISPCFormFields formfield, string formName)
        {
            return new XceedColumnData
            {
                FieldName = "Sample." + FieldColumnName(formfield),
                Title = formfield.FieldReference?.Name,
                MergedColumnFieldName = formName,
                MergedColumnTitle = formName
            };
        }

        public static XceedColumnData GetSampleColumnForFormField(ISPCFormFields formfield, string formName)
        {
            return new XceedColumnData
            {
                FieldName = FieldColumnName(formfield),
                Title = formfield.FieldReference?.Name,
                MergedColumnFieldName = formName,
                MergedColumnTitle = formName
            };
        }
    }
}

/*
 * Holds one host variable, the field names it fills, whether it is required, and its current
 * value.
 */
namespace WELRORA.MapToFieldNamesService.Models
{
    public class ModelVariableToFieldMappings
    {
        public string VariableNameFromHost { get; set; }

        public string[] FieldNamesInTool { get; set; }

        public bool Required { get; set; }

        public string Value { get; set; }

        public bool IsValueSet { get; set; }
    }
}

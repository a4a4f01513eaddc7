namespace WELRORA.DatabaseFunctionality
{
    /// <summary>
    /// The control a form field (FIELD_Fields.FIELD_Control) is entered with; the stored numbers are
    /// those of <see cref="WELRORA.SharedClasses.FieldControlTypesMagicNumbers"/>. 0 is the field
    /// with no control chosen, which the form accepts any text for (168 FormFieldsWithFieldItems).
    /// </summary>
    public enum Field_Control : byte
    {
        Field_NotSelected = WELRORA.SharedClasses.FieldControlTypesMagicNumbers.SelectAddText
    }
}

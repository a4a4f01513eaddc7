namespace WELRORA.SharedClasses
{
    /// <summary>
    /// Links a field to a form. FormNr and FieldNr form the key and cannot be set, and LineNr gives
    /// the field's order on the form.
    /// </summary>
    public interface ISPCFormFields
    {
        int FormNr { get; }

        int FieldNr { get; }

        int LineNr { get; set; }

        // this is an extra field which could be used to link
        // barcode input to form fields. The first line with a barcodeparser (lowest linenr) which matches
        // the barcode gets assigned the barcode.
        byte[] BarcodeParser { get; set; }

        ISPCFields FieldReference { get; }
    }
}

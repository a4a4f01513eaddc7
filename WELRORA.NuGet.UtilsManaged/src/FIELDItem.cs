namespace WELRORA.NuGet.UtilsManaged
{
    /// <summary>An item (value) of a sample field: field number, item number and its value.</summary>
    public class FIELDItem
    {
        public int FieldNr { get; set; }
        public int ItemNr { get; set; }
        public string FieldValue { get; set; }
    }
}

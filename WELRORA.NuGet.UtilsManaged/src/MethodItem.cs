namespace WELRORA.NuGet.UtilsManaged
{
    /// <summary>A method as listed for selection: its number, name and order number.</summary>
    public class MethodItem
    {
        public int MethodNr { get; set; }
        public string MethodName { get; set; }
        public int OrderNr { get; set; }
    }
}

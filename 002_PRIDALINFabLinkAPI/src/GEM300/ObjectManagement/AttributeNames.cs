namespace PRIDALIN.FabLink.API.GEM300.ObjectManagement
{
    /// <summary>
    /// Contains constant attribute names of objects.
    /// </summary>
    public static class AttributeNames
    {
        /// <summary>
        /// The object identifier
        /// </summary>
        public static readonly string ObjectIdentifier = "ObjID";
    }
}

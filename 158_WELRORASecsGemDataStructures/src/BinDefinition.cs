namespace WELRORA.SecsGemDataStructures
{
    /// <summary>
    /// A bin definition
    /// </summary>
    public class BinDefinition
    {
        /// <summary>
        /// The bincode
        /// </summary>
        public char Bincode { get; set; }

        /// <summary>
        /// The bin name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The description
        /// </summary>
        public string Description { get; set; }
    }
}

/*
 * Holds one alarm entry: its code as binary, its ID as an integer and its text as ASCII.
 */
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.Data.Messages.MessageDatasets
{
    public class ListAlarmDataItem
    {
        /// <summary>
        /// All three properties stay null until they are set.
        /// </summary>
        public BinaryItem Alcd { get; set; }
        public IntegerItem Alid { get; set; }
        public AsciiItem Altx { get; set; }
    }
}

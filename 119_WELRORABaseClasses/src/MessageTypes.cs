/*
 * Lists three message kinds, Msg, Warning and Error, as 0–2.
 */
using System.Xml.Serialization;
using System.IO.IsolatedStorage;


namespace WELRORA.BaseClasses
{
    public enum MessageTypes
    {
        /// <summary>
        /// Explicit values keep each number fixed even if members get reordered.
        /// </summary>
        Msg = 0, Warning = 1, Error = 2
    }
}

/*
 * Lists the ushort-backed encoding codes for two-byte character items.
 */
namespace Alraro.Talranix.SecsLib.Items
{
    #region CharacterCodeItem

    public enum Char2ItemEncoding : ushort
    {
        Unicode = 1,
        UTF8 = 2,
        Ascii7Bit = 3
    }

    #endregion CharacterCodeItem
}

/*
 * Holds one compile-time byte constant, the fill character.
 */
using WELRORA.Interfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public class ClarionSpecificStuff
    {
        public const byte ClarionFillCharacter = 32;
    }
}

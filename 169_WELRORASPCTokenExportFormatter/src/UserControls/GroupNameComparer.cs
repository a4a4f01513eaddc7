/*
 * Treats two tokens as equal when their Group strings match, whatever their other fields. Null
 * groups hash to 0, so comparisons that use this comparer keep one token per group.
 */
using System.Collections.Generic;

namespace WELRORA.SPCTokenExportFormatter.UserControls
{
    class GroupNameComparer : IEqualityComparer<Token>
    {
        #region IEqualityComparer<Token> メンバ

        public bool Equals(Token x, Token y)
        {
            if (x.Group == y.Group)
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(Token token)
        {
            if (token.Group == null)
            {
                return 0;
            }

            return token.Group.GetHashCode();
        }

        #endregion
    }
}

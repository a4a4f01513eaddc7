using System;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma;

/// <summary>
/// Help methods to define predicates to return True or false
/// </summary>
class Predicates
{
    /// <summary>
    /// Matches methods whose method type has exactly this name; the comparison is case sensitive.
    /// </summary>
    public static Predicate<IMethod> ByMethodTypeName(string typename)
    {
        return delegate (IMethod mtype)
        {
            return (mtype.MethodType.Name == typename);
        };
    }

    public static Predicate<MethodTypeCache> ByMethodTypeClassName(string classname)
    {
        return delegate (MethodTypeCache cache)
        {
            if (cache.MethodTypeClass == classname)
            {
                return true;
            }
            return false;
        };
    }

    /// <summary>
    /// Predicate by resultcodegrupnr in <see cref="RCGR_ResultcodeGroups"/>
    /// </summary>
    /// <param name="groupnr"></param>
    /// <returns></returns>
    public static Predicate<RCGR_ResultcodeGroups> ByResultcodeGroupNr(int? groupnr)
    {
        // A null group number matches only groups whose number is also null.
        return delegate (RCGR_ResultcodeGroups rcgr)
        {
            return (rcgr.RCGR_ResultcodeGroupNr == groupnr);
        };
    }

    /// <summary>
    /// Predicate by control type number in <see cref="FieldControlType"/>
    /// </summary>
    public static Predicate<FieldControlType> ByControlType(byte controltypenr)
    {
        return delegate (FieldControlType type)
        {
            return (type.FieldControlTypeNr == controltypenr);
        };
    }
}

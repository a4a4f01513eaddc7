/*
 * User control that lists its UI elements together with the authorisations they need.
 */
using System.Collections.Generic;
using WELRORA.SharedClasses.Users;

namespace WELRORA.CondorSigma
{
    public interface IUserControlWithAuthorisations
    {
        List<UIAuthorisation> GetUIElementsWithAuthorizations();
    }
}

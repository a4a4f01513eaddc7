using System.Collections.Generic;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// Gives the user-right settings (UIAuthorisation) of the elements of a user control, found by
    /// the control's name.
    /// </summary>
    public interface IAuthorizableUserControlFinder
    {
        List<UIAuthorisation> GetUserControlAuthorisations(string userControlName);
    }
}

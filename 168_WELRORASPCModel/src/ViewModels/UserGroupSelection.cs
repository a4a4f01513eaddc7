/*
 * Pairs a BaseSelection entry with the user group it stands for.
 */
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
    public class UserGroupSelection : BaseSelection
    {
        public ISPCUserGroups SPCUserGroup { get; set; }
    }
}

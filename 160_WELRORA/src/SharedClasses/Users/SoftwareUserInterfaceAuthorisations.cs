using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses.Users
{
    /// <summary>
    /// The authorisations the running software applies: every element the user controls offer
    /// for authorisation, with the states of the logged-on user's group.
    /// </summary>
    public class SoftwareUserInterfaceAuthorisations : UserInterfaceAuthorisations, ISoftwareUserInterfaceAuthorisations
    {
        public void ClearAuthorisations()
        {
            Authorisations.Clear();
        }

        public void AddUserControlAuthorisations(List<UIAuthorisation> uiAuthorisations)
        {
            Authorisations.AddRange(uiAuthorisations);
        }

        /// <summary>
        /// Hides every element (no user logged on).
        /// </summary>
        public void HideSoftwareAuthorisations()
        {
            foreach (var authorisation in Authorisations)
                authorisation.UAVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes every element visible and enabled.
        /// </summary>
        public void ResetSoftwareAuthorisations()
        {
            foreach (var authorisation in Authorisations)
            {
                authorisation.UAVisibility = Visibility.Visible;
                authorisation.UAEnabled = true;
            }
        }

        public List<UIAuthorisation> CopyUserInterfaceAuthorisationsFromSoftware()
        {
            return Authorisations.Select(a => a.CopyAuthorisation()).ToList();
        }

        /// <summary>
        /// A copy of the software's entries, each taking the visibility and enabled state of the
        /// group's entry for the same control and element. Stored group entries carry no texts
        /// or images, so these come from the software; entries the software no longer offers
        /// are dropped.
        /// </summary>
        public List<UIAuthorisation> SyncGroupAuthorisationsWithSoftwareAuthorisations(UserInterfaceAuthorisations groupAuthorisations)
        {
            var result = CopyUserInterfaceAuthorisationsFromSoftware();
            foreach (var authorisation in result)
            {
                var groupAuthorisation = FindSame(groupAuthorisations, authorisation);
                if (groupAuthorisation != null)
                {
                    authorisation.UAVisibility = groupAuthorisation.UAVisibility;
                    authorisation.UAEnabled = groupAuthorisation.UAEnabled;
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the group's level and states into the software's entries in place; an element
        /// the group holds no entry for is visible and enabled.
        /// </summary>
        public void SyncSoftwareAuthorisationsWithGroupAuthorisations(UserInterfaceAuthorisations groupAuthorisations)
        {
            Level = groupAuthorisations.Level;
            foreach (var authorisation in Authorisations)
            {
                var groupAuthorisation = FindSame(groupAuthorisations, authorisation);
                authorisation.UAVisibility = groupAuthorisation?.UAVisibility ?? Visibility.Visible;
                authorisation.UAEnabled = groupAuthorisation?.UAEnabled ?? true;
            }
        }

        private static UIAuthorisation FindSame(UserInterfaceAuthorisations authorisations, UIAuthorisation authorisation)
        {
            return authorisations.Authorisations.FirstOrDefault(a => a.UCName == authorisation.UCName && a.UAName == authorisation.UAName);
        }
    }
}

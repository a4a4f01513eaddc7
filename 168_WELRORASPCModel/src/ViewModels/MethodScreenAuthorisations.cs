/*
 * Holds the methods screen's UI authorisation, which is a single entry,
 * DisableUsergroupsFilterSelection, and exposes a shared Instance. SetDefaults builds the default
 * entry. GetAllAuthorisations returns copies of fresh defaults. SetAuthorisationsFromList applies
 * stored entries through Clone. CheckIfAutorized reports a warning when a check fails.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using WELRORA.SharedClasses.Users;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    public sealed class MethodScreenAuthorisations : SimpleINotifyPropertyChangedImplementation
    {
        List<UIAuthorisation> _authorisations;

        public UIAuthorisation DisableUsergroupsFilterSelection { get; private set; }

        public MethodScreenAuthorisations()
        {
            // _authorisations is always null during construction, so the defaults are built every
            // time.
            if (_authorisations == null)
                SetDefaults();
        }

        /// <summary>
        /// Singleton instance of the MethodScreenAtuhorisations object
        /// </summary>
        public static MethodScreenAuthorisations Instance { get; } = new MethodScreenAuthorisations();

        private void SetDefaults()
        {
            DisableUsergroupsFilterSelection = new UIAuthorisation("ViewMethods", "DisableUsergroupsFilterSelection", Resources.MethodsScreenAuthorisation_ControlName, "CheckBox", Resources.MethodsScreenAuthorisation_DisableUsergroupsFilterSelection, (Image)null);
        }

        public void SetAuthorisationsFromList(List<UIAuthorisation> authorisations)
        {
            foreach(var auth in authorisations)
            {
                // Entries are matched by UAName, and any entry with another name is ignored.
                if (auth.UAName == "DisableUsergroupsFilterSelection")
                    auth.Clone(DisableUsergroupsFilterSelection);
            }
        }

        public List<UIAuthorisation> GetAllAuthorisations()
        {
            // SetDefaults runs first, so this replaces the property with a new default and drops
            // whatever SetAuthorisationsFromList had applied. The returned list holds a copy, not
            // the live object.
            SetDefaults();
            _authorisations = new List<UIAuthorisation>()
            {
                 DisableUsergroupsFilterSelection.CopyAuthorisation()
            };
            return _authorisations;
        }

        public bool CheckIfAutorized(UIAuthorisation authorisation)
        {
            // On failure, a warning that includes the authorisation's UAText is reported before
            // false is returned.
            if (authorisation.IsAuthorized()) return true;
            Utils.ReportProgress(string.Format(Resources.ViewModelMethodScreen_AuthorizationWarningMessage, authorisation.UAText));
            return false;
        }
    }
}

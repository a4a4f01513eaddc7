/*
 * Defines the UI authorisations for the query overview screen and moves them between the screen
 * and a stored list. Eight UIAuthorisation properties each describe one button or menu item by a
 * fixed key and a localised description. SetDefaults builds them, and the constructor calls it so
 * every property is set before use. GetAllAuthorisations resets them to defaults and returns
 * copies. SetAuthorisationsFromList matches incoming entries to properties by UAName.
 * CanUserEditReports is a separate bindable flag.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using WELRORA.SharedClasses.Users;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.QueryModel.Helper
{
    public sealed class QueryAuthorisationsHelper : SimpleINotifyPropertyChangedImplementation
    {
        /// <summary>
        /// Shared instance; the constructor is public, so other instances can exist, each with its
        /// own entries.
        /// </summary>
        public static QueryAuthorisationsHelper Instance { get; } = new QueryAuthorisationsHelper();

        /// <summary>
        /// The private setters mean only SetDefaults reassigns these properties, and it raises no
        /// change notification when it does.
        /// </summary>
        public UIAuthorisation ChangeQuery { get; private set; }

        public UIAuthorisation InsertQuery { get; private set; }

        public UIAuthorisation DeleteQuery { get; private set; }

        public UIAuthorisation ImportQuery { get; private set; }

        public UIAuthorisation ExportQuery { get; private set; }

        public UIAuthorisation DeleteMeasurement { get; private set; }

        public UIAuthorisation ImportMeasurements { get; private set; }

        public UIAuthorisation ChangePrefilter { get; private set; }

        private bool _canUserEditReports;
        public bool CanUserEditReports
        {
            get { return _canUserEditReports; }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises no event.
                if (_canUserEditReports != value)
                {
                    _canUserEditReports = value;
                    OnPropertyChanged("CanUserEditReports");
                }
            }
        }

        /// <summary>
        /// Holds the list last returned by GetAllAuthorisations; it is null until the first call.
        /// </summary>
        private List<UIAuthorisation> _authorisations;

        public List<UIAuthorisation> GetAllAuthorisations()
        {
            // Defaults are rebuilt first, so the returned list holds default values rather than
            // whatever SetAuthorisationsFromList applied earlier, and the eight properties become
            // new objects.
            SetDefaults();

            // Copies are returned, so a caller editing the list leaves the properties unchanged;
            // the list order is fixed by this initialiser.
            _authorisations = new List<UIAuthorisation>
            {
                ChangeQuery.CopyAuthorisation(),
                InsertQuery.CopyAuthorisation(),
                DeleteQuery.CopyAuthorisation(),
                ImportQuery.CopyAuthorisation(),
                ExportQuery.CopyAuthorisation(),
                DeleteMeasurement.CopyAuthorisation(),
                ImportMeasurements.CopyAuthorisation(),
                ChangePrefilter.CopyAuthorisation()
            };
            return _authorisations;
        }

        public QueryAuthorisationsHelper()
        {
            // The field is always null on a new instance, so SetDefaults runs in every
            // construction.
            if (_authorisations == null)
            {
                SetDefaults();
            }
        }

        private void SetDefaults()
        {
            // The second argument of each entry equals a case label in SetAuthorisationsFromList,
            // so renaming one requires renaming the other; the cast on null selects the
            // constructor overload that takes an Image.
            ChangeQuery = new UIAuthorisation("ViewUserControlQueriesOverview", "ChangeQuery", 
                Resources.QueryScreenAuthorisations_ControlName, "Button", Resources.QueryScreenAuthorisations_ChangeQuery, (Image)null);
            InsertQuery = new UIAuthorisation("ViewUserControlQueriesOverview", "InsertQuery", 
                Resources.QueryScreenAuthorisations_ControlName, "Button", Resources.QueryScreenAuthorisations_InsertQuery, (Image)null);
            DeleteQuery = new UIAuthorisation("ViewUserControlQueriesOverview", "DeleteQuery", 
                Resources.QueryScreenAuthorisations_ControlName, "Button", Resources.QueryScreenAuthorisations_DeleteQuery, (Image)null);
            ImportQuery = new UIAuthorisation("ViewUserControlQueriesOverview", "ImportQuery", 
                Resources.QueryScreenAuthorisations_ControlName, "Button", Resources.QueryScreenAuthorisations_ImportQuery, (Image)null);
            ExportQuery = new UIAuthorisation("ViewUserControlQueriesOverview", "ExportQuery", 
                Resources.QueryScreenAuthorisations_ControlName, "Button", Resources.QueryScreenAuthorisations_ExportQuery, (Image)null);
            // The two measurement entries pass "MenuItem" instead of "Button" as the control kind.
            DeleteMeasurement = new UIAuthorisation("ViewUserControlQueriesOverview", "DeleteMeasurement", 
                Resources.QueryScreenAuthorisations_ControlName, "MenuItem", Resources.QueryScreenAuthorisations_DeleteMeasurement, (Image)null);
            ImportMeasurements = new UIAuthorisation("ViewUserControlQueriesOverview", "ImportMeasurements", 
                Resources.QueryScreenAuthorisations_ControlName, "MenuItem", Resources.QueryScreenAuthorisations_ImportMeasurements, (Image)null);
            ChangePrefilter = new UIAuthorisation("ViewUserControlQueriesOverview", "ChangePrefilter", 
                Resources.QueryScreenAuthorisations_ControlName, "Button", Resources.QueryScreenAuthorisations_ChangePrefilter, (Image)null);
        }

        /// <summary>
        /// A null list throws when enumerated; an empty list leaves every property unchanged.
        /// </summary>
        public void SetAuthorisationsFromList(List<UIAuthorisation> authorisations)
        {
            foreach (var authorisation in authorisations)
            {
                // Entries with an unknown UAName are skipped silently; if a name appears twice,
                // both entries reach Clone in list order.
                switch (authorisation.UAName)
                {
                    case "ChangeQuery":
                        authorisation.Clone(ChangeQuery);
                        break;
                    case "InsertQuery":
                        authorisation.Clone(InsertQuery);
                        break;
                    case "DeleteQuery":
                        authorisation.Clone(DeleteQuery);
                        break;
                    case "ImportQuery":
                        authorisation.Clone(ImportQuery);
                        break;
                    case "ExportQuery":
                        authorisation.Clone(ExportQuery);
                        break;
                    case "DeleteMeasurement":
                        authorisation.Clone(DeleteMeasurement);
                        break;
                    case "ImportMeasurements":
                        authorisation.Clone(ImportMeasurements);
                        break;
                    case "ChangePrefilter":
                        authorisation.Clone(ChangePrefilter);
                        break;
                }
            }
        }
    }
}

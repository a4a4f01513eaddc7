/*
 * Wraps an Entity Framework ObjectContext that gives typed access to the entity sets of one
 * conceptual container and to a group of database function imports. Each public ObjectSet property
 * creates its set on first read through CreateObjectSet and caches it in a private field, so later
 * reads in the same context return the same instance and share the context's change tracking. The
 * AddTo methods attach new entities to a named entity set in the Added state, and nothing reaches
 * the database until SaveChanges is called on the context. The function wrappers turn optional
 * arguments into ObjectParameter objects, sending a typed null where a value is missing, and run
 * the import through ExecuteFunction. A context must be built through one of the constructors
 * before any set or function is used, and all of them share that context's connection and state.
 */
using System;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// Each constructor passes the same default container name and turns on lazy loading, so the
    /// three differ only in how the connection is supplied. The entity set names used as string
    /// literals further down are resolved inside that default container, which is why they carry no
    /// container prefix.
    /// </summary>
    public class SPCDatabaseEntities : ObjectContext
    {
        /// <summary>
        /// The "name=" form tells the context to look up a connection string with that name in the
        /// application configuration. That entry must exist and must carry the model metadata as
        /// well as the provider connection, or the context cannot connect.
        /// </summary>
        public SPCDatabaseEntities() : base("name=SPCDatabaseEntities", "SPCDatabaseEntities")
        {
            // With lazy loading on, reading a navigation property of a tracked entity loads its
            // related rows on first access. That read issues a query, so it needs this context to
            // still be alive and not disposed when the property is touched.
            this.ContextOptions.LazyLoadingEnabled = true;        
    }
    /// <summary>
    /// Takes a full entity connection string from the caller instead of a configuration name. The
    /// string must still describe both the model metadata and the store connection, and the
    /// container name stays fixed to the same default.
    /// </summary>
    public SPCDatabaseEntities(string connectionString) :
            base(connectionString, "SPCDatabaseEntities")
        {
            // Lazy loading is set in every constructor, so a context behaves the same way no
            // matter how it was created.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Runs queries and function imports over an EntityConnection the caller has already built,
        /// instead of creating one from a string.
        /// </summary>
        public SPCDatabaseEntities(System.Data.Entity.Core.EntityClient.EntityConnection connection) :
           base(connection, "SPCDatabaseEntities")
        {
            // Set here too, so this overload keeps the same loading behaviour as the other two.
            this.ContextOptions.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// Cache fields for the entity set properties below. Each field stays null until its
        /// property is first read, and the created set is then reused for the life of this context.
        /// </summary>
        private ObjectSet<CURU_CurrentUserUnits> _CURU_CurrentUserUnits;
        private ObjectSet<FFLD_FormFields> _FFLD_FormFields;
        private ObjectSet<FIELD_Fields> _FIELD_Fields;
        private ObjectSet<FITM_FieldItems> _FITM_FieldItems;
        private ObjectSet<FITS_FieldItemsNotForTester> _FITS_FieldItemsNotForTester;
        private ObjectSet<FORM_Forms> _FORM_Forms;
        private ObjectSet<FOTS_FormsNotForTester> _FOTS_FormsNotForTester;
        private ObjectSet<MACR_AutomationEntries> _MACR_AutomationEntries;
        private ObjectSet<MACR_Automations> _MACR_Automations;
        private ObjectSet<MACR_Fiducial> _MACR_Fiducial;
        private ObjectSet<MACR_FiducialEntries> _MACR_FiducialEntries;
        private ObjectSet<MACR_PatternEntries> _MACR_PatternEntries;
        private ObjectSet<MACR_Patterns> _MACR_Patterns;
        private ObjectSet<MACR_SampleDefinitions> _MACR_SampleDefinitions;
        private ObjectSet<MATS_AutomationsNotForTester> _MATS_AutomationsNotForTester;
        /// <summary>
        /// Backs MEAS_Measurements. Like every field here, it is only ever written by its own
        /// property getter.
        /// </summary>
        private ObjectSet<MEAS_Measurements> _MEAS_Measurements;
        private ObjectSet<MEFO_MethodFormSettings> _MEFO_MethodFormSettings;
        private ObjectSet<MEGR_MethodGroups> _MEGR_MethodGroups;
        private ObjectSet<METH_Methods> _METH_Methods;
        private ObjectSet<METS_MethodsNotForTester> _METS_MethodsNotForTester;
        private ObjectSet<MEUG_MethodsNotForUserGroup> _MEUG_MethodsNotForUserGroup;
        private ObjectSet<MGRP_MethodGroups> _MGRP_MethodGroups;
        private ObjectSet<MHIS_MethodHistory> _MHIS_MethodHistory;
        private ObjectSet<MRES_MeasurementResults> _MRES_MeasurementResults;
        private ObjectSet<MSEN_MethodNotInSensor> _MSEN_MethodNotInSensor;
        private ObjectSet<QUER_Queries> _QUER_Queries;
        private ObjectSet<RCGR_ResultcodeGroups> _RCGR_ResultcodeGroups;
        private ObjectSet<RCOD_Resultcodes> _RCOD_Resultcodes;
        private ObjectSet<SAMP_Samples> _SAMP_Samples;
        private ObjectSet<SHIS_SensorSettingHistory> _SHIS_SensorSettingHistory;
        private ObjectSet<SITM_SampleFieldItems> _SITM_SampleFieldItems;
        private ObjectSet<SSET_SensorSetting> _SSET_SensorSetting;
        private ObjectSet<THIS_TesterSettingHistory> _THIS_TesterSettingHistory;
        private ObjectSet<TSET_TesterSetting> _TSET_TesterSetting;
        private ObjectSet<UGRP_UserGroups> _UGRP_UserGroups;
        private ObjectSet<UHIS_UserHistory> _UHIS_UserHistory;
        private ObjectSet<USER_Users> _USER_Users;
        /// <summary>
        /// The View_ types get cache fields, set properties and AddTo methods in exactly the same
        /// way as the other entity types.
        /// </summary>
        private ObjectSet<View_FIELD_FITM> _View_FIELD_FITM;
        private ObjectSet<View_FIELD_FITM_SITM> _View_FIELD_FITM_SITM;
        private ObjectSet<View_FIELDS> _View_FIELDS;
        private ObjectSet<View_METH_Methods> _View_METH_Methods;
        private ObjectSet<View_Query> _View_Query;
        /// <summary>
        /// This field is declared after the View_ fields and breaks their alphabetical order. Its
        /// position has no effect on behaviour.
        /// </summary>
        private ObjectSet<MRPO_MeasurementPositions> _MRPO_MeasurementPositions;

        /// <summary>
        /// Each set property follows the same pattern. The string passed to CreateObjectSet is the
        /// entity set name in the default container, and it must match the model exactly, or the
        /// first read of the property fails.
        /// </summary>
        public ObjectSet<CURU_CurrentUserUnits> CURU_CurrentUserUnits
        {
            get
            {
                // Null means the set has not been created yet in this context, so only the first
                // read pays the cost of creating it.
                if ((this._CURU_CurrentUserUnits == null))
                {
                    // CreateObjectSet builds a query root bound to this context. Data is not
                    // loaded when the set is created, only when a query over it is enumerated.
                    this._CURU_CurrentUserUnits = base.CreateObjectSet<CURU_CurrentUserUnits>("CURU_CurrentUserUnits");
                }
                // Returns the cached instance, so code that holds or compares the set sees the
                // same object on each read.
                return this._CURU_CurrentUserUnits;
            }
        }

        public ObjectSet<FFLD_FormFields> FFLD_FormFields
        {
            get
            {
                if ((this._FFLD_FormFields == null))
                {
                    this._FFLD_FormFields = base.CreateObjectSet<FFLD_FormFields>("FFLD_FormFields");
                }
                return this._FFLD_FormFields;
            }
        }

        public ObjectSet<FIELD_Fields> FIELD_Fields
        {
            get
            {
                if ((this._FIELD_Fields == null))
                {
                    this._FIELD_Fields = base.CreateObjectSet<FIELD_Fields>("FIELD_Fields");
                }
                return this._FIELD_Fields;
            }
        }

        public ObjectSet<FITM_FieldItems> FITM_FieldItems
        {
            get
            {
                if ((this._FITM_FieldItems == null))
                {
                    this._FITM_FieldItems = base.CreateObjectSet<FITM_FieldItems>("FITM_FieldItems");
                }
                return this._FITM_FieldItems;
            }
        }

        public ObjectSet<FITS_FieldItemsNotForTester> FITS_FieldItemsNotForTester
        {
            get
            {
                if ((this._FITS_FieldItemsNotForTester == null))
                {
                    this._FITS_FieldItemsNotForTester = base.CreateObjectSet<FITS_FieldItemsNotForTester>("FITS_FieldItemsNotForTester");
                }
                return this._FITS_FieldItemsNotForTester;
            }
        }

        public ObjectSet<FORM_Forms> FORM_Forms
        {
            get
            {
                if ((this._FORM_Forms == null))
                {
                    this._FORM_Forms = base.CreateObjectSet<FORM_Forms>("FORM_Forms");
                }
                return this._FORM_Forms;
            }
        }

        public ObjectSet<FOTS_FormsNotForTester> FOTS_FormsNotForTester
        {
            get
            {
                if ((this._FOTS_FormsNotForTester == null))
                {
                    this._FOTS_FormsNotForTester = base.CreateObjectSet<FOTS_FormsNotForTester>("FOTS_FormsNotForTester");
                }
                return this._FOTS_FormsNotForTester;
            }
        }

        /// <summary>
        /// The MACR_ sets share a prefix but are separate entity sets, each with its own cache
        /// field, name literal and AddTo method.
        /// </summary>
        public ObjectSet<MACR_AutomationEntries> MACR_AutomationEntries
        {
            get
            {
                if ((this._MACR_AutomationEntries == null))
                {
                    this._MACR_AutomationEntries = base.CreateObjectSet<MACR_AutomationEntries>("MACR_AutomationEntries");
                }
                return this._MACR_AutomationEntries;
            }
        }

        public ObjectSet<MACR_Automations> MACR_Automations
        {
            get
            {
                if ((this._MACR_Automations == null))
                {
                    this._MACR_Automations = base.CreateObjectSet<MACR_Automations>("MACR_Automations");
                }
                return this._MACR_Automations;
            }
        }

        public ObjectSet<MACR_Fiducial> MACR_Fiducial
        {
            get
            {
                if ((this._MACR_Fiducial == null))
                {
                    this._MACR_Fiducial = base.CreateObjectSet<MACR_Fiducial>("MACR_Fiducial");
                }
                return this._MACR_Fiducial;
            }
        }

        public ObjectSet<MACR_FiducialEntries> MACR_FiducialEntries
        {
            get
            {
                if ((this._MACR_FiducialEntries == null))
                {
                    this._MACR_FiducialEntries = base.CreateObjectSet<MACR_FiducialEntries>("MACR_FiducialEntries");
                }
                return this._MACR_FiducialEntries;
            }
        }

        public ObjectSet<MACR_PatternEntries> MACR_PatternEntries
        {
            get
            {
                if ((this._MACR_PatternEntries == null))
                {
                    this._MACR_PatternEntries = base.CreateObjectSet<MACR_PatternEntries>("MACR_PatternEntries");
                }
                return this._MACR_PatternEntries;
            }
        }

        public ObjectSet<MACR_Patterns> MACR_Patterns
        {
            get
            {
                if ((this._MACR_Patterns == null))
                {
                    this._MACR_Patterns = base.CreateObjectSet<MACR_Patterns>("MACR_Patterns");
                }
                return this._MACR_Patterns;
            }
        }

        public ObjectSet<MACR_SampleDefinitions> MACR_SampleDefinitions
        {
            get
            {
                if ((this._MACR_SampleDefinitions == null))
                {
                    this._MACR_SampleDefinitions = base.CreateObjectSet<MACR_SampleDefinitions>("MACR_SampleDefinitions");
                }
                return this._MACR_SampleDefinitions;
            }
        }

        public ObjectSet<MATS_AutomationsNotForTester> MATS_AutomationsNotForTester
        {
            get
            {
                if ((this._MATS_AutomationsNotForTester == null))
                {
                    this._MATS_AutomationsNotForTester = base.CreateObjectSet<MATS_AutomationsNotForTester>("MATS_AutomationsNotForTester");
                }
                return this._MATS_AutomationsNotForTester;
            }
        }

        /// <summary>
        /// A query on this set goes to the database. Entities added through AddToMEAS_Measurements
        /// but not yet saved are tracked by the context, yet they are not returned by such a query
        /// until SaveChanges has stored them.
        /// </summary>
        public ObjectSet<MEAS_Measurements> MEAS_Measurements
        {
            get
            {
                if ((this._MEAS_Measurements == null))
                {
                    this._MEAS_Measurements = base.CreateObjectSet<MEAS_Measurements>("MEAS_Measurements");
                }
                return this._MEAS_Measurements;
            }
        }

        public ObjectSet<MEFO_MethodFormSettings> MEFO_MethodFormSettings
        {
            get
            {
                if ((this._MEFO_MethodFormSettings == null))
                {
                    this._MEFO_MethodFormSettings = base.CreateObjectSet<MEFO_MethodFormSettings>("MEFO_MethodFormSettings");
                }
                return this._MEFO_MethodFormSettings;
            }
        }

        public ObjectSet<MEGR_MethodGroups> MEGR_MethodGroups
        {
            get
            {
                if ((this._MEGR_MethodGroups == null))
                {
                    this._MEGR_MethodGroups = base.CreateObjectSet<MEGR_MethodGroups>("MEGR_MethodGroups");
                }
                return this._MEGR_MethodGroups;
            }
        }

        public ObjectSet<METH_Methods> METH_Methods
        {
            get
            {
                if ((this._METH_Methods == null))
                {
                    this._METH_Methods = base.CreateObjectSet<METH_Methods>("METH_Methods");
                }
                return this._METH_Methods;
            }
        }

        public ObjectSet<METS_MethodsNotForTester> METS_MethodsNotForTester
        {
            get
            {
                if ((this._METS_MethodsNotForTester == null))
                {
                    this._METS_MethodsNotForTester = base.CreateObjectSet<METS_MethodsNotForTester>("METS_MethodsNotForTester");
                }
                return this._METS_MethodsNotForTester;
            }
        }

        public ObjectSet<MEUG_MethodsNotForUserGroup> MEUG_MethodsNotForUserGroup
        {
            get
            {
                if ((this._MEUG_MethodsNotForUserGroup == null))
                {
                    this._MEUG_MethodsNotForUserGroup = base.CreateObjectSet<MEUG_MethodsNotForUserGroup>("MEUG_MethodsNotForUserGroup");
                }
                return this._MEUG_MethodsNotForUserGroup;
            }
        }

        public ObjectSet<MGRP_MethodGroups> MGRP_MethodGroups
        {
            get
            {
                if ((this._MGRP_MethodGroups == null))
                {
                    this._MGRP_MethodGroups = base.CreateObjectSet<MGRP_MethodGroups>("MGRP_MethodGroups");
                }
                return this._MGRP_MethodGroups;
            }
        }

        public ObjectSet<MHIS_MethodHistory> MHIS_MethodHistory
        {
            get
            {
                if ((this._MHIS_MethodHistory == null))
                {
                    this._MHIS_MethodHistory = base.CreateObjectSet<MHIS_MethodHistory>("MHIS_MethodHistory");
                }
                return this._MHIS_MethodHistory;
            }
        }

        /// <summary>
        /// Same create-once path. MRES_MeasurementResults and MEAS_Measurements are distinct sets,
        /// so each keeps its own cached ObjectSet.
        /// </summary>
        public ObjectSet<MRES_MeasurementResults> MRES_MeasurementResults
        {
            get
            {
                if ((this._MRES_MeasurementResults == null))
                {
                    this._MRES_MeasurementResults = base.CreateObjectSet<MRES_MeasurementResults>("MRES_MeasurementResults");
                }
                return this._MRES_MeasurementResults;
            }
        }

        public ObjectSet<MSEN_MethodNotInSensor> MSEN_MethodNotInSensor
        {
            get
            {
                if ((this._MSEN_MethodNotInSensor == null))
                {
                    this._MSEN_MethodNotInSensor = base.CreateObjectSet<MSEN_MethodNotInSensor>("MSEN_MethodNotInSensor");
                }
                return this._MSEN_MethodNotInSensor;
            }
        }

        public ObjectSet<QUER_Queries> QUER_Queries
        {
            get
            {
                if ((this._QUER_Queries == null))
                {
                    this._QUER_Queries = base.CreateObjectSet<QUER_Queries>("QUER_Queries");
                }
                return this._QUER_Queries;
            }
        }

        public ObjectSet<RCGR_ResultcodeGroups> RCGR_ResultcodeGroups
        {
            get
            {
                if ((this._RCGR_ResultcodeGroups == null))
                {
                    this._RCGR_ResultcodeGroups = base.CreateObjectSet<RCGR_ResultcodeGroups>("RCGR_ResultcodeGroups");
                }
                return this._RCGR_ResultcodeGroups;
            }
        }

        public ObjectSet<RCOD_Resultcodes> RCOD_Resultcodes
        {
            get
            {
                if ((this._RCOD_Resultcodes == null))
                {
                    this._RCOD_Resultcodes = base.CreateObjectSet<RCOD_Resultcodes>("RCOD_Resultcodes");
                }
                return this._RCOD_Resultcodes;
            }
        }

        public ObjectSet<SAMP_Samples> SAMP_Samples
        {
            get
            {
                if ((this._SAMP_Samples == null))
                {
                    this._SAMP_Samples = base.CreateObjectSet<SAMP_Samples>("SAMP_Samples");
                }
                return this._SAMP_Samples;
            }
        }

        public ObjectSet<SHIS_SensorSettingHistory> SHIS_SensorSettingHistory
        {
            get
            {
                if ((this._SHIS_SensorSettingHistory == null))
                {
                    this._SHIS_SensorSettingHistory = base.CreateObjectSet<SHIS_SensorSettingHistory>("SHIS_SensorSettingHistory");
                }
                return this._SHIS_SensorSettingHistory;
            }
        }

        public ObjectSet<SITM_SampleFieldItems> SITM_SampleFieldItems
        {
            get
            {
                if ((this._SITM_SampleFieldItems == null))
                {
                    this._SITM_SampleFieldItems = base.CreateObjectSet<SITM_SampleFieldItems>("SITM_SampleFieldItems");
                }
                return this._SITM_SampleFieldItems;
            }
        }

        public ObjectSet<SSET_SensorSetting> SSET_SensorSetting
        {
            get
            {
                if ((this._SSET_SensorSetting == null))
                {
                    this._SSET_SensorSetting = base.CreateObjectSet<SSET_SensorSetting>("SSET_SensorSetting");
                }
                return this._SSET_SensorSetting;
            }
        }

        public ObjectSet<THIS_TesterSettingHistory> THIS_TesterSettingHistory
        {
            get
            {
                if ((this._THIS_TesterSettingHistory == null))
                {
                    this._THIS_TesterSettingHistory = base.CreateObjectSet<THIS_TesterSettingHistory>("THIS_TesterSettingHistory");
                }
                return this._THIS_TesterSettingHistory;
            }
        }

        public ObjectSet<TSET_TesterSetting> TSET_TesterSetting
        {
            get
            {
                if ((this._TSET_TesterSetting == null))
                {
                    this._TSET_TesterSetting = base.CreateObjectSet<TSET_TesterSetting>("TSET_TesterSetting");
                }
                return this._TSET_TesterSetting;
            }
        }

        public ObjectSet<UGRP_UserGroups> UGRP_UserGroups
        {
            get
            {
                if ((this._UGRP_UserGroups == null))
                {
                    this._UGRP_UserGroups = base.CreateObjectSet<UGRP_UserGroups>("UGRP_UserGroups");
                }
                return this._UGRP_UserGroups;
            }
        }

        public ObjectSet<UHIS_UserHistory> UHIS_UserHistory
        {
            get
            {
                if ((this._UHIS_UserHistory == null))
                {
                    this._UHIS_UserHistory = base.CreateObjectSet<UHIS_UserHistory>("UHIS_UserHistory");
                }
                return this._UHIS_UserHistory;
            }
        }

        public ObjectSet<USER_Users> USER_Users
        {
            get
            {
                if ((this._USER_Users == null))
                {
                    this._USER_Users = base.CreateObjectSet<USER_Users>("USER_Users");
                }
                return this._USER_Users;
            }
        }

        /// <summary>
        /// The View_ sets are queried like any other set and use the same create-once caching.
        /// </summary>
        public ObjectSet<View_FIELD_FITM> View_FIELD_FITM
        {
            get
            {
                if ((this._View_FIELD_FITM == null))
                {
                    this._View_FIELD_FITM = base.CreateObjectSet<View_FIELD_FITM>("View_FIELD_FITM");
                }
                return this._View_FIELD_FITM;
            }
        }

        public ObjectSet<View_FIELD_FITM_SITM> View_FIELD_FITM_SITM
        {
            get
            {
                if ((this._View_FIELD_FITM_SITM == null))
                {
                    this._View_FIELD_FITM_SITM = base.CreateObjectSet<View_FIELD_FITM_SITM>("View_FIELD_FITM_SITM");
                }
                return this._View_FIELD_FITM_SITM;
            }
        }
        /// <summary>
        /// Same lazy pattern, keyed by the literal set name "View_FIELDS".
        /// </summary>
        public ObjectSet<View_FIELDS> View_FIELDS
        {
            get
            {
                if ((this._View_FIELDS == null))
                {
                    this._View_FIELDS = base.CreateObjectSet<View_FIELDS>("View_FIELDS");
                }
                return this._View_FIELDS;
            }
        }
        public ObjectSet<View_METH_Methods> View_METH_Methods
        {
            get
            {
                if ((this._View_METH_Methods == null))
                {
                    this._View_METH_Methods = base.CreateObjectSet<View_METH_Methods>("View_METH_Methods");
                }
                return this._View_METH_Methods;
            }
        }
        public ObjectSet<View_Query> View_Query
        {
            get
            {
                if ((this._View_Query == null))
                {
                    this._View_Query = base.CreateObjectSet<View_Query>("View_Query");
                }
                return this._View_Query;
            }
        }

        /// <summary>
        /// Set property for MRPO_MeasurementPositions, following the same create-once pattern. It
        /// is the last property, matching the field declared last.
        /// </summary>
        public ObjectSet<MRPO_MeasurementPositions> MRPO_MeasurementPositions
        {
            get
            {
                if ((this._MRPO_MeasurementPositions == null))
                {
                    this._MRPO_MeasurementPositions = base.CreateObjectSet<MRPO_MeasurementPositions>("MRPO_MeasurementPositions");
                }
                return this._MRPO_MeasurementPositions;
            }
        }

        /// <summary>
        /// Each AddTo method hands the entity to AddObject with the set name written as a literal.
        /// That literal must name the same set the matching property reads, or the entity is
        /// tracked under another set or the call fails.
        /// </summary>
        public void AddToCURU_CurrentUserUnits(CURU_CurrentUserUnits cURU_CurrentUserUnits)
        {
            // AddObject puts the entity in the Added state, and it is inserted on the next
            // SaveChanges. Passing null throws instead of adding anything.
            base.AddObject("CURU_CurrentUserUnits", cURU_CurrentUserUnits);
        }

        public void AddToFFLD_FormFields(FFLD_FormFields fFLD_FormFields)
        {
            base.AddObject("FFLD_FormFields", fFLD_FormFields);
        }

        public void AddToFIELD_Fields(FIELD_Fields fIELD_Fields)
        {
            base.AddObject("FIELD_Fields", fIELD_Fields);
        }

        public void AddToFITM_FieldItems(FITM_FieldItems fITM_FieldItems)
        {
            base.AddObject("FITM_FieldItems", fITM_FieldItems);
        }

        public void AddToFITS_FieldItemsNotForTester(FITS_FieldItemsNotForTester fITS_FieldItemsNotForTester)
        {
            base.AddObject("FITS_FieldItemsNotForTester", fITS_FieldItemsNotForTester);
        }

        public void AddToFORM_Forms(FORM_Forms fORM_Forms)
        {
            base.AddObject("FORM_Forms", fORM_Forms);
        }

        public void AddToFOTS_FormsNotForTester(FOTS_FormsNotForTester fOTS_FormsNotForTester)
        {
            base.AddObject("FOTS_FormsNotForTester", fOTS_FormsNotForTester);
        }

        public void AddToMACR_AutomationEntries(MACR_AutomationEntries mACR_AutomationEntries)
        {
            base.AddObject("MACR_AutomationEntries", mACR_AutomationEntries);
        }

        public void AddToMACR_Automations(MACR_Automations mACR_Automations)
        {
            base.AddObject("MACR_Automations", mACR_Automations);
        }

        public void AddToMACR_Fiducial(MACR_Fiducial mACR_Fiducial)
        {
            base.AddObject("MACR_Fiducial", mACR_Fiducial);
        }

        public void AddToMACR_FiducialEntries(MACR_FiducialEntries mACR_FiducialEntries)
        {
            base.AddObject("MACR_FiducialEntries", mACR_FiducialEntries);
        }

        public void AddToMACR_PatternEntries(MACR_PatternEntries mACR_PatternEntries)
        {
            base.AddObject("MACR_PatternEntries", mACR_PatternEntries);
        }

        public void AddToMACR_Patterns(MACR_Patterns mACR_Patterns)
        {
            base.AddObject("MACR_Patterns", mACR_Patterns);
        }

        public void AddToMACR_SampleDefinitions(MACR_SampleDefinitions mACR_SampleDefinitions)
        {
            base.AddObject("MACR_SampleDefinitions", mACR_SampleDefinitions);
        }

        public void AddToMATS_AutomationsNotForTester(MATS_AutomationsNotForTester mATS_AutomationsNotForTester)
        {
            base.AddObject("MATS_AutomationsNotForTester", mATS_AutomationsNotForTester);
        }

        /// <summary>
        /// Adds a measurement to the set read by MEAS_Measurements. Until SaveChanges runs, the new
        /// entity exists only in this context's state manager.
        /// </summary>
        public void AddToMEAS_Measurements(MEAS_Measurements mEAS_Measurements)
        {
            base.AddObject("MEAS_Measurements", mEAS_Measurements);
        }

        public void AddToMEFO_MethodFormSettings(MEFO_MethodFormSettings mEFO_MethodFormSettings)
        {
            base.AddObject("MEFO_MethodFormSettings", mEFO_MethodFormSettings);
        }

        public void AddToMEGR_MethodGroups(MEGR_MethodGroups mEGR_MethodGroups)
        {
            base.AddObject("MEGR_MethodGroups", mEGR_MethodGroups);
        }

        public void AddToMETH_Methods(METH_Methods mETH_Methods)
        {
            base.AddObject("METH_Methods", mETH_Methods);
        }

        public void AddToMETS_MethodsNotForTester(METS_MethodsNotForTester mETS_MethodsNotForTester)
        {
            base.AddObject("METS_MethodsNotForTester", mETS_MethodsNotForTester);
        }

        public void AddToMEUG_MethodsNotForUserGroup(MEUG_MethodsNotForUserGroup mEUG_MethodsNotForUserGroup)
        {
            base.AddObject("MEUG_MethodsNotForUserGroup", mEUG_MethodsNotForUserGroup);
        }

        public void AddToMGRP_MethodGroups(MGRP_MethodGroups mGRP_MethodGroups)
        {
            base.AddObject("MGRP_MethodGroups", mGRP_MethodGroups);
        }

        public void AddToMHIS_MethodHistory(MHIS_MethodHistory mHIS_MethodHistory)
        {
            base.AddObject("MHIS_MethodHistory", mHIS_MethodHistory);
        }

        public void AddToMRES_MeasurementResults(MRES_MeasurementResults mRES_MeasurementResults)
        {
            base.AddObject("MRES_MeasurementResults", mRES_MeasurementResults);
        }

        public void AddToMSEN_MethodNotInSensor(MSEN_MethodNotInSensor mSEN_MethodNotInSensor)
        {
            base.AddObject("MSEN_MethodNotInSensor", mSEN_MethodNotInSensor);
        }

        public void AddToQUER_Queries(QUER_Queries qUER_Queries)
        {
            base.AddObject("QUER_Queries", qUER_Queries);
        }

        public void AddToRCGR_ResultcodeGroups(RCGR_ResultcodeGroups rCGR_ResultcodeGroups)
        {
            base.AddObject("RCGR_ResultcodeGroups", rCGR_ResultcodeGroups);
        }

        public void AddToRCOD_Resultcodes(RCOD_Resultcodes rCOD_Resultcodes)
        {
            base.AddObject("RCOD_Resultcodes", rCOD_Resultcodes);
        }

        public void AddToSAMP_Samples(SAMP_Samples sAMP_Samples)
        {
            base.AddObject("SAMP_Samples", sAMP_Samples);
        }

        public void AddToSHIS_SensorSettingHistory(SHIS_SensorSettingHistory sHIS_SensorSettingHistory)
        {
            base.AddObject("SHIS_SensorSettingHistory", sHIS_SensorSettingHistory);
        }

        public void AddToSITM_SampleFieldItems(SITM_SampleFieldItems sITM_SampleFieldItems)
        {
            base.AddObject("SITM_SampleFieldItems", sITM_SampleFieldItems);
        }

        public void AddToSSET_SensorSetting(SSET_SensorSetting sSET_SensorSetting)
        {
            base.AddObject("SSET_SensorSetting", sSET_SensorSetting);
        }

        public void AddToTHIS_TesterSettingHistory(THIS_TesterSettingHistory tHIS_TesterSettingHistory)
        {
            base.AddObject("THIS_TesterSettingHistory", tHIS_TesterSettingHistory);
        }

        public void AddToTSET_TesterSetting(TSET_TesterSetting tSET_TesterSetting)
        {
            base.AddObject("TSET_TesterSetting", tSET_TesterSetting);
        }

        public void AddToUGRP_UserGroups(UGRP_UserGroups uGRP_UserGroups)
        {
            base.AddObject("UGRP_UserGroups", uGRP_UserGroups);
        }

        public void AddToUHIS_UserHistory(UHIS_UserHistory uHIS_UserHistory)
        {
            base.AddObject("UHIS_UserHistory", uHIS_UserHistory);
        }

        public void AddToUSER_Users(USER_Users uSER_Users)
        {
            base.AddObject("USER_Users", uSER_Users);
        }

        /// <summary>
        /// View types are added through AddObject in the same way as the other entity types.
        /// </summary>
        public void AddToView_FIELD_FITM(View_FIELD_FITM view_FIELD_FITM)
        {
            base.AddObject("View_FIELD_FITM", view_FIELD_FITM);
        }

        public void AddToView_FIELD_FITM_SITM(View_FIELD_FITM_SITM view_FIELD_FITM_SITM)
        {
            base.AddObject("View_FIELD_FITM_SITM", view_FIELD_FITM_SITM);
        }

        public void AddToView_FIELDS(View_FIELDS view_FIELDS)
        {
            base.AddObject("View_FIELDS", view_FIELDS);
        }

        public void AddToView_METH_Methods(View_METH_Methods view_METH_Methods)
        {
            base.AddObject("View_METH_Methods", view_METH_Methods);
        }

        public void AddToView_Query(View_Query view_Query)
        {
            base.AddObject("View_Query", view_Query);
        }

        /// <summary>
        /// Same AddObject call, targeting the set read by the MRPO_MeasurementPositions property.
        /// </summary>
        public void AddToMRPO_MeasurementPositions(MRPO_MeasurementPositions mRPO_MeasurementPositions)
        {
            base.AddObject("MRPO_MeasurementPositions", mRPO_MeasurementPositions);
        }

        /// <summary>
        /// Runs the StoreMeasurementDateTimes function import and returns the int produced by
        /// ExecuteFunction, which is the number of rows affected. Every argument is optional, and a
        /// missing one is sent as a typed null.
        /// </summary>
        public int StoreMeasurementDateTimes(Nullable<int> sampnr, Nullable<int> measnr, Nullable<global::System.DateTimeOffset> startdate, Nullable<global::System.DateTimeOffset> enddate)
        {

            // For example, sampnr = 12 gives a parameter holding 12. With sampnr = null, the
            // parameter is declared as int with no value, which the provider sends as a database
            // NULL.
            var sampnrParameter = sampnr.HasValue ?
                new ObjectParameter("sampnr", sampnr) :
                new ObjectParameter("sampnr", typeof(int));

            // Same pattern for the measurement number. Each argument is tested on its own, so any
            // mix of present and missing values is allowed.
            var measnrParameter = measnr.HasValue ?
                new ObjectParameter("measnr", measnr) :
                new ObjectParameter("measnr", typeof(int));

            // The date parameters are typed as DateTimeOffset, so the offset travels with the
            // value in both the value and the null case.
            var startdateParameter = startdate.HasValue ?
                new ObjectParameter("startdate", startdate) :
                new ObjectParameter("startdate", typeof(global::System.DateTimeOffset));

            // A missing enddate still produces a parameter typed DateTimeOffset. The import
            // therefore always receives all four parameters.
            var enddateParameter = enddate.HasValue ?
                new ObjectParameter("enddate", enddate) :
                new ObjectParameter("enddate", typeof(global::System.DateTimeOffset));

            // The parameters are matched to the import's declared parameters by the names given to
            // each ObjectParameter. Those names must match the model.
            return base.ExecuteFunction("StoreMeasurementDateTimes", sampnrParameter, measnrParameter, startdateParameter, enddateParameter);
        }

        /// <summary>
        /// Runs the LockSample function import with one optional sample number. A null samplenr is
        /// still passed, as an int-typed null, rather than left out.
        /// </summary>
        public int LockSample(Nullable<int> samplenr)
        {

            var samplenrParameter = samplenr.HasValue ?
                new ObjectParameter("samplenr", samplenr) :
                new ObjectParameter("samplenr", typeof(int));

            // The returned int is the affected-row count from ExecuteFunction, not a value
            // computed by this method.
            return base.ExecuteFunction("LockSample", samplenrParameter);
        }

        /// <summary>
        /// Unlike the other wrappers, the caller builds the ObjectParameter and keeps the reference
        /// to it. Any value the function writes back into it can then be read from its Value
        /// property after this call returns.
        /// </summary>
        public int GetDBVersion(ObjectParameter databaseversion)
        {

            // No null handling happens here. The given ObjectParameter is forwarded as it is, so
            // its name and type must already match the import's parameter.
            return base.ExecuteFunction("GetDBVersion", databaseversion);
        }

        /// <summary>
        /// The diagram wrappers all share one shape. Reference-type arguments are checked with !=
        /// null, Nullable ones with HasValue, and each missing argument becomes a parameter
        /// carrying only its CLR type.
        /// </summary>
        public int sp_alterdiagram(string diagramname, Nullable<int> owner_id, Nullable<int> version, byte[] definition)
        {

            // Strings use a != null test because string is a reference type. An empty string is
            // not null, so it is passed as a value.
            var diagramnameParameter = diagramname != null ?
                new ObjectParameter("diagramname", diagramname) :
                new ObjectParameter("diagramname", typeof(string));

            // owner_id is an int?, so HasValue decides between a value parameter and an int-typed
            // null.
            var owner_idParameter = owner_id.HasValue ?
                new ObjectParameter("owner_id", owner_id) :
                new ObjectParameter("owner_id", typeof(int));

            // version follows the same rule. For example, version = 0 is passed as the value 0,
            // not as a null.
            var versionParameter = version.HasValue ?
                new ObjectParameter("version", version) :
                new ObjectParameter("version", typeof(int));

            // A null byte array becomes a parameter typed byte[] with no value. A non-null array
            // is passed as it is, including a zero-length one.
            var definitionParameter = definition != null ?
                new ObjectParameter("definition", definition) :
                new ObjectParameter("definition", typeof(byte[]));

            // Passes all four parameters, and the returned int is the affected-row count.
            return base.ExecuteFunction("sp_alterdiagram", diagramnameParameter, owner_idParameter, versionParameter, definitionParameter);
        }

        /// <summary>
        /// Builds the same four parameters as sp_alterdiagram; only the import it runs is
        /// different.
        /// </summary>
        public int sp_creatediagram(string diagramname, Nullable<int> owner_id, Nullable<int> version, byte[] definition)
        {

            var diagramnameParameter = diagramname != null ?
                new ObjectParameter("diagramname", diagramname) :
                new ObjectParameter("diagramname", typeof(string));

            var owner_idParameter = owner_id.HasValue ?
                new ObjectParameter("owner_id", owner_id) :
                new ObjectParameter("owner_id", typeof(int));

            var versionParameter = version.HasValue ?
                new ObjectParameter("version", version) :
                new ObjectParameter("version", typeof(int));

            // As in sp_alterdiagram, a missing definition is sent as a byte[]-typed null.
            var definitionParameter = definition != null ?
                new ObjectParameter("definition", definition) :
                new ObjectParameter("definition", typeof(byte[]));

            // Returns the affected-row count reported for the sp_creatediagram import.
            return base.ExecuteFunction("sp_creatediagram", diagramnameParameter, owner_idParameter, versionParameter, definitionParameter);
        }

        /// <summary>
        /// Takes only the diagram name and the owner id, and both may be null.
        /// </summary>
        public int sp_dropdiagram(string diagramname, Nullable<int> owner_id)
        {

            var diagramnameParameter = diagramname != null ?
                new ObjectParameter("diagramname", diagramname) :
                new ObjectParameter("diagramname", typeof(string));

            var owner_idParameter = owner_id.HasValue ?
                new ObjectParameter("owner_id", owner_id) :
                new ObjectParameter("owner_id", typeof(int));

            // Returns the affected-row count reported by ExecuteFunction.
            return base.ExecuteFunction("sp_dropdiagram", diagramnameParameter, owner_idParameter);
        }

        /// <summary>
        /// Returns rows rather than a count: the generic ExecuteFunction materializes each row as
        /// an sp_helpdiagramdefinition_Result.
        /// </summary>
        public ObjectResult<sp_helpdiagramdefinition_Result> sp_helpdiagramdefinition(string diagramname, Nullable<int> owner_id)
        {

            var diagramnameParameter = diagramname != null ?
                new ObjectParameter("diagramname", diagramname) :
                new ObjectParameter("diagramname", typeof(string));

            var owner_idParameter = owner_id.HasValue ?
                new ObjectParameter("owner_id", owner_id) :
                new ObjectParameter("owner_id", typeof(int));

            // The returned ObjectResult can be enumerated only once. Copy it into a list if it has
            // to be read more than once.
            return base.ExecuteFunction<sp_helpdiagramdefinition_Result>("sp_helpdiagramdefinition", diagramnameParameter, owner_idParameter);
        }

        /// <summary>
        /// Uses the same parameter handling as sp_helpdiagramdefinition and returns
        /// sp_helpdiagrams_Result rows.
        /// </summary>
        public ObjectResult<sp_helpdiagrams_Result> sp_helpdiagrams(string diagramname, Nullable<int> owner_id)
        {

            var diagramnameParameter = diagramname != null ?
                new ObjectParameter("diagramname", diagramname) :
                new ObjectParameter("diagramname", typeof(string));

            var owner_idParameter = owner_id.HasValue ?
                new ObjectParameter("owner_id", owner_id) :
                new ObjectParameter("owner_id", typeof(int));

            // As above, the result is single-pass and has to be enumerated while the context is
            // still alive.
            return base.ExecuteFunction<sp_helpdiagrams_Result>("sp_helpdiagrams", diagramnameParameter, owner_idParameter);
        }

        /// <summary>
        /// Takes two strings, the current name and the new one, and each is null-checked on its
        /// own.
        /// </summary>
        public int sp_renamediagram(string diagramname, Nullable<int> owner_id, string new_diagramname)
        {

            var diagramnameParameter = diagramname != null ?
                new ObjectParameter("diagramname", diagramname) :
                new ObjectParameter("diagramname", typeof(string));

            var owner_idParameter = owner_id.HasValue ?
                new ObjectParameter("owner_id", owner_id) :
                new ObjectParameter("owner_id", typeof(int));

            // A null new_diagramname is sent as a string-typed null, not as an empty string.
            var new_diagramnameParameter = new_diagramname != null ?
                new ObjectParameter("new_diagramname", new_diagramname) :
                new ObjectParameter("new_diagramname", typeof(string));

            // Passes three parameters and returns the affected-row count.
            return base.ExecuteFunction("sp_renamediagram", diagramnameParameter, owner_idParameter, new_diagramnameParameter);
        }

        /// <summary>
        /// Runs an import that takes no parameters, so no ObjectParameter objects are built.
        /// </summary>
        public int sp_upgraddiagrams()
        {

            // The returned int is the affected-row count from ExecuteFunction.
            return base.ExecuteFunction("sp_upgraddiagrams");
        }
    }
}

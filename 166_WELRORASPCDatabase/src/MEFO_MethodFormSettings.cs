/*
 * Maps one row of the SPCDatabaseModel MEFO_MethodFormSettings entity onto an Entity Framework
 * EntityObject keyed by MEFO_MethodNr and MEFO_FormNr together, and exposes the same values again
 * through ISPCMethodFormSettings. Each scalar setter works in a fixed order: it runs its partial
 * Changing hook, reports the coming change to tracking, stores the value, reports the finished
 * change and runs the Changed hook. The METH_Methods members reach the related method through the
 * entity's relationship manager rather than a field. The interface properties at the end forward
 * to the MEFO_ properties and then raise a second PropertyChanged under the interface name.
 */
namespace WELRORA.SPCDatabase
{
using System;
    using System.ComponentModel;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Data.Entity;
    using System.Xml.Serialization;

using System.Runtime.Serialization;
    using System.Runtime.CompilerServices;
using WELRORA.SharedClasses;

[Serializable()]
    [DataContract(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MEFO_MethodFormSettings")]
    public partial class MEFO_MethodFormSettings : EntityObject, ISPCMethodFormSettings
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new MEFO_MethodFormSettings object.
        /// </summary>
        /// <param name="mEFO_MethodNr">Initial value of the MEFO_MethodNr property.</param>
        /// <param name="mEFO_FormNr">Initial value of the MEFO_FormNr property.</param>
        /// <param name="mEFO_ShowAllSamples">Initial value of the MEFO_ShowAllSamples property.</param>
        /// <param name="mEFO_NrOfRepeats">Initial value of the MEFO_NrOfRepeats property.</param>
        public static MEFO_MethodFormSettings CreateMEFO_MethodFormSettings(int mEFO_MethodNr, int mEFO_FormNr, bool mEFO_ShowAllSamples, int mEFO_NrOfRepeats)
        {
            // Only the four non-nullable columns are filled here; both settings blobs start as
            // null and the METH_Methods reference stays unset until it is assigned or loaded.
            MEFO_MethodFormSettings mEFO_MethodFormSettings = new MEFO_MethodFormSettings();
            // A new instance already holds 0 in its key fields, so passing 0 hits the key setter's
            // equality guard and raises no change events; the field just stays 0.
            mEFO_MethodFormSettings.MEFO_MethodNr = mEFO_MethodNr;
            mEFO_MethodFormSettings.MEFO_FormNr = mEFO_FormNr;
            mEFO_MethodFormSettings.MEFO_ShowAllSamples = mEFO_ShowAllSamples;
            mEFO_MethodFormSettings.MEFO_NrOfRepeats = mEFO_NrOfRepeats;
            return mEFO_MethodFormSettings;
        }

        #endregion
    
        #region Primitive Properties
    
        /// <summary>
        /// EntityKeyProperty on both this and MEFO_FormNr makes the pair the entity key, so the
        /// model tells rows apart by method number and form number together.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int MEFO_MethodNr
        {
            get
            {
                return _MEFO_MethodNr;
            }
            set
            {
                // Only the two key setters compare before writing; assigning the current number
                // raises neither the Changing nor the Changed notification.
                if (_MEFO_MethodNr != value)
                {
                    OnMEFO_MethodNrChanging(value);
                    // ReportPropertyChanging has to come before the field write and
                    // ReportPropertyChanged after it, so change tracking sees the old value first
                    // and the new one afterwards.
                    ReportPropertyChanging("MEFO_MethodNr");
                    _MEFO_MethodNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEFO_MethodNr");
                    OnMEFO_MethodNrChanged();
                }
            }
        }
        private int _MEFO_MethodNr;
        /// <summary>
        /// Calls to these partial hooks compile away unless another part of this partial class
        /// gives them a body.
        /// </summary>
        partial void OnMEFO_MethodNrChanging(int value);
        partial void OnMEFO_MethodNrChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember()]
        public int MEFO_FormNr
        {
            get
            {
                return _MEFO_FormNr;
            }
            set
            {
                if (_MEFO_FormNr != value)
                {
                    OnMEFO_FormNrChanging(value);
                    ReportPropertyChanging("MEFO_FormNr");
                    _MEFO_FormNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MEFO_FormNr");
                    OnMEFO_FormNrChanged();
                }
            }
        }
        private int _MEFO_FormNr;
        partial void OnMEFO_FormNrChanging(int value);
        partial void OnMEFO_FormNrChanged();
    
        /// <summary>
        /// Nullable binary column with no equality guard, so every assignment raises change
        /// notifications, even one that passes the same array again.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] MEFO_TestScreenSettings
        {
            get
            {
                return StructuralObject.GetValidValue(_MEFO_TestScreenSettings);
            }
            set
            {
                OnMEFO_TestScreenSettingsChanging(value);
                ReportPropertyChanging("MEFO_TestScreenSettings");
                // The true argument lets SetValidValue accept null, matching IsNullable=true on
                // the column.
                _MEFO_TestScreenSettings = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MEFO_TestScreenSettings");
                OnMEFO_TestScreenSettingsChanged();
            }
        }
        private byte[] _MEFO_TestScreenSettings;
        partial void OnMEFO_TestScreenSettingsChanging(byte[] value);
        partial void OnMEFO_TestScreenSettingsChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMember()]
        public byte[] MEFO_SPCSettings
        {
            get
            {
                return StructuralObject.GetValidValue(_MEFO_SPCSettings);
            }
            set
            {
                OnMEFO_SPCSettingsChanging(value);
                ReportPropertyChanging("MEFO_SPCSettings");
                _MEFO_SPCSettings = StructuralObject.SetValidValue(value, true);
                ReportPropertyChanged("MEFO_SPCSettings");
                OnMEFO_SPCSettingsChanged();
            }
        }
        private byte[] _MEFO_SPCSettings;
        partial void OnMEFO_SPCSettingsChanging(byte[] value);
        partial void OnMEFO_SPCSettingsChanged();
    
        /// <summary>
        /// Non-key, non-nullable flag whose setter notifies on every assignment; the ShowAllSamples
        /// wrapper below avoids that by comparing first.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public bool MEFO_ShowAllSamples
        {
            get
            {
                return _MEFO_ShowAllSamples;
            }
            set
            {
                OnMEFO_ShowAllSamplesChanging(value);
                ReportPropertyChanging("MEFO_ShowAllSamples");
                _MEFO_ShowAllSamples = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEFO_ShowAllSamples");
                OnMEFO_ShowAllSamplesChanged();
            }
        }
        private bool _MEFO_ShowAllSamples;
        partial void OnMEFO_ShowAllSamplesChanging(bool value);
        partial void OnMEFO_ShowAllSamplesChanged();
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember()]
        public int MEFO_NrOfRepeats
        {
            get
            {
                return _MEFO_NrOfRepeats;
            }
            set
            {
                OnMEFO_NrOfRepeatsChanging(value);
                ReportPropertyChanging("MEFO_NrOfRepeats");
                _MEFO_NrOfRepeats = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("MEFO_NrOfRepeats");
                OnMEFO_NrOfRepeatsChanged();
            }
        }
        private int _MEFO_NrOfRepeats;
        partial void OnMEFO_NrOfRepeatsChanging(int value);
        partial void OnMEFO_NrOfRepeatsChanged();

        #endregion
    
        #region Navigation Properties
    
        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related method out of XML and SOAP output, while
        /// DataMember keeps it in data-contract serialization, where IsReference=true on the class
        /// lets this link and the method's collection point at each other without endless nesting.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember()]
        [EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_MEFO_MethodFormSettings_METH_Methods", "METH_Methods")]
        public METH_Methods METH_Methods
        {
            get
            {
                // The relationship is found by its model name and target role; Value is the
                // related METH_Methods object, or null while none is attached or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<METH_Methods>("SPCDatabaseModel.FK_MEFO_MethodFormSettings_METH_Methods", "METH_Methods").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<METH_Methods>("SPCDatabaseModel.FK_MEFO_MethodFormSettings_METH_Methods", "METH_Methods").Value = value;
            }
        }
    
        [Browsable(false)]
        [DataMember()]
        public EntityReference<METH_Methods> METH_MethodsReference
        {
            get
            {
                // Hands back the EntityReference itself, which carries loading and relationship
                // state, not only the related object.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<METH_Methods>("SPCDatabaseModel.FK_MEFO_MethodFormSettings_METH_Methods", "METH_Methods");
            }
            set
            {
                // A null assignment is ignored, so this setter can attach a reference but never
                // clear it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<METH_Methods>("SPCDatabaseModel.FK_MEFO_MethodFormSettings_METH_Methods", "METH_Methods", value);
                }
            }
        }

        #endregion

        #region ISPCMethodFormSettings Members

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so a call from inside the
        /// FormNr setter raises PropertyChanged for "FormNr".
        /// </summary>
        private void OnSPCMethodFormSettingsPropertyChanged([CallerMemberName] string name = "")
        {
            OnPropertyChanged(name);
        }

        public int MethodNr
        {
            get { return MEFO_MethodNr; }
            // The inner MEFO_MethodNr setter already reports a change under "MEFO_MethodNr"; the
            // extra call adds PropertyChanged for "MethodNr" so listeners that bind the interface
            // name are told as well.
            set { if (MEFO_MethodNr != value) { MEFO_MethodNr = value; OnSPCMethodFormSettingsPropertyChanged(); } }
        }

        public int FormNr
        {
            get { return MEFO_FormNr; }
            // Example: changing FormNr from 3 to 5 raises PropertyChanging and PropertyChanged for
            // "MEFO_FormNr" and then PropertyChanged for "FormNr"; setting 5 again does nothing at
            // all.
            set { if (MEFO_FormNr != value) { MEFO_FormNr = value; OnSPCMethodFormSettingsPropertyChanged(); } }
        }

        public bool ShowAllSamples
        {
            get { return MEFO_ShowAllSamples; }
            // Here the comparison matters more than for the keys: without it, every assignment
            // would reach MEFO_ShowAllSamples, whose setter notifies even when the value is
            // unchanged.
            set { if (MEFO_ShowAllSamples != value) { MEFO_ShowAllSamples = value; OnSPCMethodFormSettingsPropertyChanged(); } }
        }

        public int NrOfRepeats
        {
            get { return MEFO_NrOfRepeats; }
            // Forwards the same way as ShowAllSamples; no range is checked, so zero or negative
            // repeat counts reach the entity unchanged.
            set { if (MEFO_NrOfRepeats != value) { MEFO_NrOfRepeats = value; OnSPCMethodFormSettingsPropertyChanged(); } }
        }

        #endregion
    }
}

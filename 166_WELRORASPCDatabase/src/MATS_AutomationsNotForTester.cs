/*
 * Maps one row of MATS_AutomationsNotForTester as an Entity Framework entity whose only content is
 * a two-part key of automation number and tester setting number. With no other columns and no
 * navigation properties, a row records only that the pair exists. Adding the same pair twice would
 * clash on the key.
 */
namespace WELRORA.SPCDatabase
{
    using System;
    using System.Data.Entity.Core.Objects.DataClasses;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    
    [EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="MATS_AutomationsNotForTester")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class MATS_AutomationsNotForTester : EntityObject
    {
        private int _MATS_AutomationNr;
        private int _MATS_TesterSettingNr;

        /// <summary>
        /// Sets both key parts. A default-constructed object keeps both at 0 until they are
        /// assigned.
        /// </summary>
        public static MATS_AutomationsNotForTester CreateMATS_AutomationsNotForTester(int mATS_AutomationNr, int mATS_TesterSettingNr)
        {
            return new MATS_AutomationsNotForTester() { MATS_AutomationNr = mATS_AutomationNr, MATS_TesterSettingNr = mATS_TesterSettingNr };
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int MATS_AutomationNr
        {
            get
            {
                return _MATS_AutomationNr;
            }
            set
            {
                // The equality guard means reassigning the same number raises no notifications.
                // Changing either key part on an entity the context already tracks is refused by
                // the change tracker.
                if (_MATS_AutomationNr != value)
                {
                    ReportPropertyChanging("MATS_AutomationNr");
                    _MATS_AutomationNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MATS_AutomationNr");
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int MATS_TesterSettingNr
        {
            get
            {
                return _MATS_TesterSettingNr;
            }
            set
            {
                if (_MATS_TesterSettingNr != value)
                {
                    ReportPropertyChanging("MATS_TesterSettingNr");
                    _MATS_TesterSettingNr = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("MATS_TesterSettingNr");
                }
            }
        }
    }
}

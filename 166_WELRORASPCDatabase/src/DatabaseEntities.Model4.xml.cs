/*
 * Maps two database tables, tester settings and user groups, to Entity Framework EntityObject
 * classes. Each column-backed property reports its change through ReportPropertyChanging and
 * ReportPropertyChanged under its column name. Each class also adds shorter wrapper properties
 * that forward to those columns and then raise OnPropertyChanged under their own name, so one
 * wrapper assignment produces notifications under both names. Dates and times are kept as pairs of
 * nullable integers and converted to and from a DateTimeOffset through DatabaseDateTimeSupport. A
 * Filtered flag in each class lives only in memory and is never mapped to a column.
 */
namespace WELRORA.SPCDatabase {
	using System;
	using System.Data.Entity.Core.Objects;
	using System.Data.Entity.Core.Objects.DataClasses;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;

	using WELRORA.SharedClasses;

	/// <summary>
	/// this table represents a SPC tester setting; this is the performance profile of a single module (SPC tester consist of several modules)
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="TSET_TesterSetting")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class TSET_TesterSetting : EntityObject, ISPCTesterSettings {
		#region Factory Method
	
		/// <summary>
		/// Create a new TSET_TesterSetting object.
		/// </summary>
		/// <param name="tSET_TesterSettingNr">Initial value of the TSET_TesterSettingNr property.</param>
		/// <param name="tSET_TesterSerialNr">Initial value of the TSET_TesterSerialNr property.</param>
		public static TSET_TesterSetting CreateTSET_TesterSetting(global::System.Int32 tSET_TesterSettingNr, global::System.String tSET_TesterSerialNr) {
			// Only the two non-nullable columns are set here; every nullable column stays null
			// until assigned. A new instance holds 0 in the key field, so passing 0 as the number
			// meets the equality guard in the key setter and no change is reported.
			TSET_TesterSetting tSET_TesterSetting = new TSET_TesterSetting();
			tSET_TesterSetting.TSET_TesterSettingNr = tSET_TesterSettingNr;
			tSET_TesterSetting.TSET_TesterSerialNr = tSET_TesterSerialNr;
			return tSET_TesterSetting;
		}
		#endregion
		#region Primitive Properties
	
		/// <summary>
		/// Tester setting identification number; this number identifies a single tester setting in the database and defines the link
		/// between tester settings and samples
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Int32 TSET_TesterSettingNr
		{
			get
			{
				return _TSET_TesterSettingNr;
			}
			set
			{
				// The guard skips reporting when the key is assigned its current value. The other
				// column setters have no such guard and report on every assignment, even an
				// unchanged one.
				if (_TSET_TesterSettingNr != value)
				{
					ReportPropertyChanging("TSET_TesterSettingNr");
					_TSET_TesterSettingNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("TSET_TesterSettingNr");
				}
			}
		}
		private Int32 _TSET_TesterSettingNr;

		/// <summary>
		/// This is the serial number of the tester for which the profile has been derived
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
		[DataMemberAttribute()]
		public String TSET_TesterSerialNr
		{
			get
			{
				return _TSET_TesterSerialNr;
			}
			set
			{
				ReportPropertyChanging("TSET_TesterSerialNr");
				// Passing false marks the column as not nullable, so
				// StructuralObject.SetValidValue rejects a null serial number with an exception
				// before the field is written.
				_TSET_TesterSerialNr = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("TSET_TesterSerialNr");
			}
		}
		private String _TSET_TesterSerialNr;

		/// <summary>
		/// Creation and modification moments are each split over two nullable integer columns, one
		/// for the date and one for the time; CreationDateTime and ModificationDateTime below
		/// combine each pair.
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? TSET_CreationDate
		{
			get
			{
				return _TSET_CreationDate;
			}
			set
			{
				ReportPropertyChanging("TSET_CreationDate");
				_TSET_CreationDate = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TSET_CreationDate");
			}
		}
		private Nullable<Int32> _TSET_CreationDate;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? TSET_CreationTime
		{
			get
			{
				return _TSET_CreationTime;
			}
			set
			{
				ReportPropertyChanging("TSET_CreationTime");
				_TSET_CreationTime = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TSET_CreationTime");
			}
		}
		private Nullable<Int32> _TSET_CreationTime;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? TSET_ModificationDate
		{
			get
			{
				return _TSET_ModificationDate;
			}
			set
			{
				ReportPropertyChanging("TSET_ModificationDate");
				_TSET_ModificationDate = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TSET_ModificationDate");
			}
		}
		private Nullable<Int32> _TSET_ModificationDate;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? TSET_ModificationTime
		{
			get
			{
				return _TSET_ModificationTime;
			}
			set
			{
				ReportPropertyChanging("TSET_ModificationTime");
				_TSET_ModificationTime = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TSET_ModificationTime");
			}
		}
		private Nullable<Int32> _TSET_ModificationTime;

		
		/// <summary>
		/// blob field that represents the profile of the selected module of the tester; the meaning of the profile parameters is
		/// not fully known, so the field is stored as binary data
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public byte[] TSET_TesterObject
		{
			get
			{
				return StructuralObject.GetValidValue(_TSET_TesterObject);
			}
			set
			{
				ReportPropertyChanging("TSET_TesterObject");
				// Passing true allows null, so assigning null to clear the stored profile is
				// accepted.
				_TSET_TesterObject = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("TSET_TesterObject");
			}
		}
		private byte[] _TSET_TesterObject;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public String TSET_TesterDescription
		{
			get
			{
				return _TSET_TesterDescription;
			}
			set
			{
				ReportPropertyChanging("TSET_TesterDescription");
				_TSET_TesterDescription = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("TSET_TesterDescription");
			}
		}
		private String _TSET_TesterDescription;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public String TSET_TesterLocation
		{
			get
			{
				return _TSET_TesterLocation;
			}
			set
			{
				ReportPropertyChanging("TSET_TesterLocation");
				_TSET_TesterLocation = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("TSET_TesterLocation");
			}
		}
		private String _TSET_TesterLocation;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public String TSET_TesterCode
		{
			get
			{
				return _TSET_TesterCode;
			}
			set
			{
				ReportPropertyChanging("TSET_TesterCode");
				_TSET_TesterCode = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("TSET_TesterCode");
			}
		}
		private String _TSET_TesterCode;

		#endregion

		#region Navigation Properties
	
		/// <summary>
		/// XmlIgnore and SoapIgnore keep the sample collection out of XML and SOAP serialization,
		/// while DataMember keeps it in DataContract serialization.
		/// </summary>
		[XmlIgnore]
		[SoapIgnore]
		[DataMemberAttribute()]
		[EdmRelationshipNavigationPropertyAttribute("SPCDatabaseModel", "FK_SAMP_Samples_TSET_TesterSetting", "SAMP_Samples")]
		public EntityCollection<SAMP_Samples> SAMP_Samples
		{
			get
			{
				// The collection is held by the entity's RelationshipManager under the
				// FK_SAMP_Samples_TSET_TesterSetting relationship rather than in a field of this
				// class.
				return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_TSET_TesterSetting", "SAMP_Samples");
			}
			set
			{
				// Assigning null is ignored and the existing collection stays in place; only a
				// non-null value is passed to InitializeRelatedCollection.
				if ((value != null))
				{
					((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<SAMP_Samples>("SPCDatabaseModel.FK_SAMP_Samples_TSET_TesterSetting", "SAMP_Samples", value);
				}
			}
		}

		#endregion

		/// <summary>
		/// CallerMemberName fills in the calling member's name, so a call from the SerialNr setter
		/// raises OnPropertyChanged("SerialNr"). Pass a name explicitly only when a different name
		/// should be reported.
		/// </summary>
		private void OnSPCTesterSettingsPropertyChanged([CallerMemberName]string name = "")
		{
			OnPropertyChanged(name);
		}

		public int TesterSettingNr
		{
			get { return TSET_TesterSettingNr; }
			set
			{
				// Comparing first avoids a wrapper notification when nothing changes. When the
				// value does change, the assignment already reports TSET_TesterSettingNr, and the
				// following call adds TesterSettingNr.
				if(TSET_TesterSettingNr != value)
				{
					TSET_TesterSettingNr = value;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}


		public string SerialNr 
		{
			get { return TSET_TesterSerialNr; }
			set 
			{
				// String != compares content, so assigning an equal string from another instance
				// raises nothing.
				if(TSET_TesterSerialNr != value)
				{
					TSET_TesterSerialNr = value;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}
		
		public DateTimeOffset CreationDateTime
		{
			get 
			{
				// Only the out value of the conversion is used, and it is returned as written,
				// including when either stored column is null. There is no setter, so the creation
				// moment can only be changed through the TSET_ columns.
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.TSET_CreationDate, this.TSET_CreationTime, out DateTimeOffset TestTime); 
				return TestTime;
			}
		}
		
		public DateTimeOffset ModificationDateTime 
		{
			get
			{
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.TSET_ModificationDate, this.TSET_ModificationTime, out DateTimeOffset ModificationDateTime);
				return ModificationDateTime;
			}
			set
			{
				// The current value is rebuilt from the stored columns to compare against the new
				// one. DateTimeOffset.Equals compares instants: setting 10:00 +02:00 when the
				// stored pair converts to 08:00 +00:00 counts as unchanged, and nothing is
				// written.
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.TSET_ModificationDate, this.TSET_ModificationTime, out DateTimeOffset ModificationDateTime);
				if (!ModificationDateTime.Equals(value))
				{
					// The locals share the property names, so the two assignments below need this.
					// to reach the properties. Each assignment raises its own column notifications
					// before the wrapper notification.
					DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out int? TSET_ModificationDate, out int? TSET_ModificationTime);
					this.TSET_ModificationDate = TSET_ModificationDate;
					this.TSET_ModificationTime = TSET_ModificationTime;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}

		public string Description
		{
			get { return TSET_TesterDescription; }
			set
			{
				if (TSET_TesterDescription != value)
				{
					TSET_TesterDescription = value;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}
		
		public string Location
		{
			get { return TSET_TesterLocation; }
			set
			{
				if (TSET_TesterLocation != value)
				{
					TSET_TesterLocation = value;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}
		
		public string Code
		{
			get { return TSET_TesterCode; }
			set
			{
				if (TSET_TesterCode != value)
				{
					TSET_TesterCode = value;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}
		
		public byte[] TesterSetting
		{
			get { return TSET_TesterObject; }
			set
			{
				// There is no equality check, so assigning the same array, or null again, still
				// raises the column notifications and the TesterSetting notification.
				TSET_TesterObject = value;
				OnSPCTesterSettingsPropertyChanged();
			}
		}


		/// <summary>
		/// The flag has no Edm or DataMember attribute, so it is neither stored in the database nor
		/// carried by DataContract serialization. Instances built with a constructor start as true.
		/// DataContract deserialization runs no field initializers, so an instance created that way
		/// starts as false.
		/// </summary>
		private bool _filtered = true;
		public bool Filtered
		{
			get { return _filtered; }
			set
			{
				if (_filtered != value)
				{
					_filtered = value;
					OnSPCTesterSettingsPropertyChanged();
				}
			}
		}
	}
	/// <summary>
	/// this table contains all user groups that can be assigned to user of this DWR
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName="SPCDatabaseModel", Name="UGRP_UserGroups")]
	[Serializable()]
	[DataContractAttribute(IsReference=true)]
	public class UGRP_UserGroups : EntityObject, ISPCUserGroups {
		#region Factory Method
	
		/// <summary>
		/// Create a new UGRP_UserGroups object.
		/// </summary>
		/// <param name="uGRP_UserGroupNr">Initial value of the UGRP_UserGroupNr property.</param>
		public static UGRP_UserGroups CreateUGRP_UserGroups(System.Byte uGRP_UserGroupNr) {
			// Only the key is set; the name, authorisation and date columns stay null until
			// assigned.
			UGRP_UserGroups uGRP_UserGroups = new UGRP_UserGroups();
			uGRP_UserGroups.UGRP_UserGroupNr = uGRP_UserGroupNr;
			return uGRP_UserGroups;
		}
		#endregion
		#region Primitive Properties
	
		/// <summary>
		/// identification number of user group
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
		[DataMemberAttribute()]
		public Byte UGRP_UserGroupNr
		{
			get
			{
				return _UGRP_UserGroupNr;
			}
			set
			{
				// As with the tester setting key, assigning the current group number again reports
				// nothing. The key is a Byte, so group numbers range from 0 to 255.
				if (_UGRP_UserGroupNr != value)
				{
					ReportPropertyChanging("UGRP_UserGroupNr");
					_UGRP_UserGroupNr = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("UGRP_UserGroupNr");
				}
			}
		}
		private Byte _UGRP_UserGroupNr;

		/// <summary>
		/// name of user group
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public String UGRP_UserGroupName
		{
			get
			{
				return _UGRP_UserGroupName;
			}
			set
			{
				ReportPropertyChanging("UGRP_UserGroupName");
				_UGRP_UserGroupName = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("UGRP_UserGroupName");
			}
		}
		private String _UGRP_UserGroupName;

		/// <summary>
		/// system range binary code that describes the authorisations that are granted to this user group
		/// </summary>
		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public byte[] UGRP_Authorisations
		{
			get
			{
				return StructuralObject.GetValidValue(_UGRP_Authorisations);
			}
			set
			{
				ReportPropertyChanging("UGRP_Authorisations");
				// Passing true lets the authorisation code be null, so a group can be stored with
				// no authorisation code at all.
				_UGRP_Authorisations = StructuralObject.SetValidValue(value, true);
				ReportPropertyChanged("UGRP_Authorisations");
			}
		}
		private byte[] _UGRP_Authorisations;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? UGRP_CreationDate
		{
			get
			{
				return _UGRP_CreationDate;
			}
			set
			{
				ReportPropertyChanging("UGRP_CreationDate");
				_UGRP_CreationDate = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("UGRP_CreationDate");
			}
		}
		private Nullable<Int32> _UGRP_CreationDate;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? UGRP_CreationTime
		{
			get
			{
				return _UGRP_CreationTime;
			}
			set
			{
				ReportPropertyChanging("UGRP_CreationTime");
				_UGRP_CreationTime = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("UGRP_CreationTime");
			}
		}
		private Nullable<Int32> _UGRP_CreationTime;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? UGRP_ModificationDate
		{
			get
			{
				return _UGRP_ModificationDate;
			}
			set
			{
				ReportPropertyChanging("UGRP_ModificationDate");
				_UGRP_ModificationDate = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("UGRP_ModificationDate");
			}
		}
		private Nullable<Int32> _UGRP_ModificationDate;

		[EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
		[DataMemberAttribute()]
		public Int32? UGRP_ModificationTime
		{
			get
			{
				return _UGRP_ModificationTime;
			}
			set
			{
				ReportPropertyChanging("UGRP_ModificationTime");
				_UGRP_ModificationTime = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("UGRP_ModificationTime");
			}
		}
		private Nullable<Int32> _UGRP_ModificationTime;

		
		#endregion


		/// <summary>
		/// Follows the same pattern as the tester setting helper: the name of the calling property,
		/// such as UserGroupName, is what OnPropertyChanged receives.
		/// </summary>
		private void OnSPCUserGroupPropertyChanged([CallerMemberName]string name = "")
		{
			OnPropertyChanged(name);
		}

		public byte UserGroupNr
		{
			get { return UGRP_UserGroupNr; }
			set
			{
				if (UGRP_UserGroupNr != value)
				{
					UGRP_UserGroupNr = value;
					OnSPCUserGroupPropertyChanged();
				}
			}
		}

		public string UserGroupName
		{
			get { return UGRP_UserGroupName; }
			set
			{
				if (UGRP_UserGroupName != value)
				{
					UGRP_UserGroupName = value;
					OnSPCUserGroupPropertyChanged();
				}
			}
		}
		
		public DateTimeOffset CreationDateTime
		{
			get 
			{
				// Read-only, like the tester setting version; only the out value of the conversion
				// is returned.
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.UGRP_CreationDate, this.UGRP_CreationTime, out DateTimeOffset TestTime); 
				return TestTime;
			}
		}
		
		public DateTimeOffset ModificationDateTime 
		{
			get
			{
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.UGRP_ModificationDate, this.UGRP_ModificationTime, out DateTimeOffset ModificationDateTime);
				return ModificationDateTime;
			}
			set
			{
				// Mirrors the tester setting setter. The stored pair is converted back and
				// compared by instant, and only a different instant is split into new date and
				// time columns. Each column reports its own change before ModificationDateTime is
				// reported.
				DatabaseDateTimeSupport.DatabaseDateAndTimeToDateTimeOffset(this.UGRP_ModificationDate, this.UGRP_ModificationTime, out DateTimeOffset ModificationDateTime);
				if (!ModificationDateTime.Equals(value))
				{
					DatabaseDateTimeSupport.DateTimeOffsetToIntDatabaseDateIntDatabaseTime(value, out int? UGRP_ModificationDate, out int? UGRP_ModificationTime);
					this.UGRP_ModificationDate = UGRP_ModificationDate;
					this.UGRP_ModificationTime = UGRP_ModificationTime;
					OnSPCUserGroupPropertyChanged();
				}
			}
		}

		
		public byte[] Authorizations
		{
			get { return UGRP_Authorisations; }
			set
			{
				// Every assignment reports a change, even when the same array is given again.
				UGRP_Authorisations = value;
				OnSPCUserGroupPropertyChanged();
			}
		}

		/// <summary>
		/// Memory-only, like the tester setting flag: it starts as true for constructed instances
		/// and is neither persisted nor part of the data contract.
		/// </summary>
		private bool _filtered = true;
		public bool Filtered
		{
			get { return _filtered; }
			set
			{
				if (_filtered != value)
				{
					_filtered = value;
					OnSPCUserGroupPropertyChanged();
				}
			}
		}
	}
}

/*
 * Binds a MUInfoTMU record to the head and ADC given to BaseMU and exposes both through the base
 * members.
 */
namespace WELRORA.CondorDevices
{
	using System;
	using WELRORA.Lib;
	using System.Xml.Serialization;
	
	[Serializable]
	public class TMU : BaseMU, IMeasurementUnit
	{
		public MUInfoTMU MuInfoTMU { get; set; }

		/// <summary>
		/// XmlSerializer needs this parameterless constructor, which leaves info, head and ADC
		/// null.
		/// </summary>
		public TMU() : this(null, null, null)
		{ 
		}

		public TMU(MUInfoTMU info, IHead iHead, IAdc iAdc) : base(iHead, iAdc)
		{
			this.MuInfoTMU = info;
		}


		[XmlIgnoreAttribute]
		public override BaseMUInfo MuInfo
		{
			get { return this.MuInfoTMU; }
		}

		public override MeasurementUnitType MuType
		{
			get { return MeasurementUnitType.TMU; }
		}
	}
}

/*
 * Pairs the head and ADC passed to BaseMU with an MUInfoLMU settings object and reports the LMU
 * unit type; the parameterless constructor passes nulls so serializers can create it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Xml.Schema;
using System.Xml.Serialization;

using WELRORA.Lib;

namespace WELRORA.CondorDevices
{
    [Serializable()]
    public class LMU : BaseMU, IMeasurementUnit
    {
        public MUInfoLMU MuInfoLMU { get; set; }

        public LMU() : this(null, null, null)
        {
        }

        public LMU(MUInfoLMU info, IHead iHead, IAdc iAdc)
            : base(iHead, iAdc)
        {
            this.MuInfoLMU = info;
        }

        /// <summary>
        /// XmlIgnore keeps the serializer from writing the same object twice, since MuInfoLMU
        /// already carries it.
        /// </summary>
        [XmlIgnore]
        public override BaseMUInfo MuInfo
        {
            get { return MuInfoLMU; }
        }

        public override MeasurementUnitType MuType
        {
            get { return MeasurementUnitType.LMU; }
        }

    }
}

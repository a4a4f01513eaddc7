/*
 * Derives sensor properties from the first two characters of a serial number. Prefixes 31, 32 and
 * 33 give foiled shear sensors of 100 gram-force, 1 kilogram-force and 10 kilogram-force. Prefixes
 * 36, 37 and 38 give the same three sensors with a P axis. Any other serial number throws, and
 * IsFoiledSensorAccordingToSerialNumber turns that failure into false.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.SensorAssemblies
{
	[Serializable]
	public class ConfigurationCannotBeDeterminedFromSerialNumberException : WELRORAApplicationException
	{
		public ConfigurationCannotBeDeterminedFromSerialNumberException() { }
		public ConfigurationCannotBeDeterminedFromSerialNumberException(String message) : base(message) { }
		public ConfigurationCannotBeDeterminedFromSerialNumberException(String message, Exception inner) : base(message, inner) { }

		protected ConfigurationCannotBeDeterminedFromSerialNumberException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context) { }
	}


	public class PropertiesBasedOnSerialNumber
	{
		public Boolean IsShear;
		public Boolean HasPAxis;
		public Double NominalValue;
		public Boolean IsFoiled;
		public override String ToString()
		{
			// Divides the newton value back into gram-force, so a shear sensor of 100 gram-force
			// with a P axis that is foiled prints "S100gr ROT foiled"; "?" marks a non-shear
			// sensor and " ?" a sensor that is not foiled.
			return String.Format("{0}{1}gr{2}{3}", 
				IsShear ? "S" : "?",
				NominalValue / SiUnitsBase.NewtonPerGramForce,
				HasPAxis ? " ROT" : "",
				IsFoiled ? " foiled" : " ?");
		}

		private static PropertiesBasedOnSerialNumber SensorPropertiesFromSerialNumber(String serialNumber)
		{
			if (serialNumber == null)
				throw new ConfigurationCannotBeDeterminedFromSerialNumberException("Serialnumber = null");

			// Prefixes are compared as strings, so "3", "34" and an empty string match none of
			// them and reach the throw at the end.
			if (serialNumber.StartsWith("31"))
				return new PropertiesBasedOnSerialNumber() { IsShear = true, HasPAxis = false, NominalValue = SiUnitsBase.FromGramForce(100), IsFoiled = true };
			if (serialNumber.StartsWith("32"))
				return new PropertiesBasedOnSerialNumber() { IsShear = true, HasPAxis = false, NominalValue = SiUnitsBase.FromKiloGramForce(1), IsFoiled = true };
			if (serialNumber.StartsWith("33"))
				return new PropertiesBasedOnSerialNumber() { IsShear = true, HasPAxis = false, NominalValue = SiUnitsBase.FromKiloGramForce(10), IsFoiled = true };
			if (serialNumber.StartsWith("36"))
				return new PropertiesBasedOnSerialNumber() { IsShear = true, HasPAxis = true, NominalValue = SiUnitsBase.FromGramForce(100), IsFoiled = true };
			if (serialNumber.StartsWith("37"))
				return new PropertiesBasedOnSerialNumber() { IsShear = true, HasPAxis = true, NominalValue = SiUnitsBase.FromKiloGramForce(1), IsFoiled = true };
			if (serialNumber.StartsWith("38"))
				return new PropertiesBasedOnSerialNumber() { IsShear = true, HasPAxis = true, NominalValue = SiUnitsBase.FromKiloGramForce(10), IsFoiled = true };
			throw new ConfigurationCannotBeDeterminedFromSerialNumberException(String.Format("Serialnumber = '{0}'", serialNumber));
		}

		/// <summary>
		/// Returns false for null, for an unknown prefix, and for any sensor whose IsFoiled is
		/// false.
		/// </summary>
		internal static Boolean IsFoiledSensorAccordingToSerialNumber(String serialNumber)
		{
			try
			{
				return SensorPropertiesFromSerialNumber(serialNumber).IsFoiled;
			}
			catch (ConfigurationCannotBeDeterminedFromSerialNumberException)
			{ }
			return false;
		}
    }
}

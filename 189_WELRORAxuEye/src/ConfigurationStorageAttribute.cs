/*
 * Marks a property with the storage location for its configuration value, as on DimmableLight's
 * calibration properties.
 */
using System;

namespace WELRORA.xuEye
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConfigurationStorageAttribute : Attribute
	{
		public ConfigurationStorageLocation ConfigurationStorageLocation { get; private set; }

		/// <summary>
		/// Leaves the location at the enum's default value.
		/// </summary>
		public ConfigurationStorageAttribute()
		{
		}

		public ConfigurationStorageAttribute(ConfigurationStorageLocation configurationStorageLocation)
		{
			this.ConfigurationStorageLocation = configurationStorageLocation;
		}
	}
}

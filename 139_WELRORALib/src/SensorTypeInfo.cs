/*
 * Holds a fixed catalogue of sensor types, each pairing an Id with a force category, a display
 * name, and nominal and maximal forces in newtons, and turns an Id into those values.
 * GenerateTableOfPredefinedSensorTypes builds the catalogue once, on first access, into a static
 * dictionary keyed by Id. ListOfPredefinedSensorTypes copies that dictionary's values into a
 * static list, also on first access. GetSensorValuesInNewton looks an Id up and reports success
 * through its return value, handing back zeros, null and Shear for unknown Ids.
 * GetHumanReadableTypeName wraps it to return just the name or "?".
 */
#region Using Directives

using System;
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

#endregion

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[Serializable]
	[ComVisible(false)]
	public class SensorTypeInfo
	{
		/// <summary>
		/// Key of the predefined table, with each row using a distinct multiple of 100 grouped by
		/// category: 100 to 1400 Pull, 2100 to 3400 Shear, 4100 to 5400 Touchdown, 6100 to 7400
		/// Impact.
		/// </summary>
		public int Id { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// These three are private fields rather than properties, so outside code reaches them only
		/// through GetSensorValuesInNewton, and XmlSerializer, which writes public members only,
		/// leaves them out of serialized output.
		/// </summary>
		SensorType SensorType;
		double NominalForce;
		double MaxForce;

		/// <summary>
		/// Cache filled on the first read of TableOfPredefinedSensorTypes and then kept for the
		/// life of the process; every lookup goes through it.
		/// </summary>
		static Dictionary<int, SensorTypeInfo> tableOfPredefinedSensorTypes;
		/// <summary>
		/// Cache for ListOfPredefinedSensorTypes, built from the dictionary's values the first time
		/// that property is read. It holds the same instances as the dictionary, so a change to an
		/// entry's Id or Name through one is seen through the other.
		/// </summary>
		static List<SensorTypeInfo> listOfPredefinedSensorTypes;

		/// <summary>
		/// A list of predefined sensor type informations
		/// </summary>
		[XmlIgnore]
		public static List<SensorTypeInfo> ListOfPredefinedSensorTypes
		{
			get
			{
				// Goes through TableOfPredefinedSensorTypes rather than the field, so the
				// dictionary is generated first if it does not exist yet; later reads return the
				// same list object.
				if(listOfPredefinedSensorTypes == null)
				{
					listOfPredefinedSensorTypes = new List<SensorTypeInfo>();
					foreach (KeyValuePair<int, SensorTypeInfo> item in TableOfPredefinedSensorTypes)
					{
						listOfPredefinedSensorTypes.Add(item.Value);
				}
				}
				return listOfPredefinedSensorTypes;
			}
		}

		/// <summary>
		/// Private lazy accessor: the first read builds the dictionary and every later read returns
		/// the cached one, so GenerateTableOfPredefinedSensorTypes is not rerun once the field is
		/// set.
		/// </summary>
		[XmlIgnore]
		static Dictionary<int, SensorTypeInfo> TableOfPredefinedSensorTypes
		{
			get
			{
				if(tableOfPredefinedSensorTypes == null)
				{
					tableOfPredefinedSensorTypes =  GenerateTableOfPredefinedSensorTypes();
				}
				return tableOfPredefinedSensorTypes;
			}
		}

		/// <summary>
		/// Builds the catalogue from an inline array and indexes it by Id. In the Pull, Shear and
		/// Touchdown rows the maximal force is four times the nominal one, while the Impact rows
		/// set both to the same value.
		/// </summary>
		static Dictionary<int, SensorTypeInfo> GenerateTableOfPredefinedSensorTypes()
		{
			var tableRows = new SensorTypeInfo[]
			{
				new SensorTypeInfo
				{	
					// Example row: Id 100 is named "Pull 100 mN" and stores 0.1 as nominal and 0.4
					// as maximal force, so names given in mN map to fractions of a newton.
					Id = 100,
					SensorType = SensorType.Pull,
					Name = "Pull 100 mN",
					NominalForce = 0.1,
					MaxForce = 0.4
				},
				new SensorTypeInfo
				{	
					Id = 200,
					SensorType = SensorType.Pull,
					Name = "Pull 200 mN",
					NominalForce = 0.2,
					MaxForce = 0.8
				},
				new SensorTypeInfo
				{	
					Id = 300,
					SensorType = SensorType.Pull,
					Name = "Pull 500 mN",
					NominalForce = 0.5,
					MaxForce = 2.0
				},
				new SensorTypeInfo
				{	
					Id = 400,
					SensorType = SensorType.Pull,
					Name = "Pull 1 N",
					NominalForce = 1.0,
					MaxForce = 4.0
				},
				new SensorTypeInfo
				{	
					Id = 500,
					SensorType = SensorType.Pull,
					Name = "Pull 2 N",
					NominalForce = 2.0,
					MaxForce = 8.0
				},
				new SensorTypeInfo
				{	
					Id = 600,
					SensorType = SensorType.Pull,
					Name = "Pull 5 N",
					NominalForce = 5.0,
					MaxForce = 20.0
				},
				new SensorTypeInfo
				{	
					Id = 700,
					SensorType = SensorType.Pull,
					Name = "Pull 10 N",
					NominalForce = 10.0,
					MaxForce = 40.0
				},
				new SensorTypeInfo
				{	
					Id = 800,
					SensorType = SensorType.Pull,
					Name = "Pull 20 N",
					NominalForce = 20.0,
					MaxForce = 80.0
				},
				new SensorTypeInfo
				{	
					Id = 900,
					SensorType = SensorType.Pull,
					Name = "Pull 50 N",
					NominalForce = 50.0,
					MaxForce = 200.0
				},
				new SensorTypeInfo
				{	
					Id = 1000,
					SensorType = SensorType.Pull,
					Name = "Pull 100 N",
					NominalForce = 100.0,
					MaxForce = 400.0
				},
				new SensorTypeInfo
				{	
					Id = 1100,
					SensorType = SensorType.Pull,
					Name = "Pull 200 N",
					NominalForce = 200.0,
					MaxForce = 800.0
				},
				new SensorTypeInfo
				{	
					Id = 1200,
					SensorType = SensorType.Pull,
					Name = "Pull 500 N",
					NominalForce = 500.0,
					MaxForce = 2000.0
				},
				new SensorTypeInfo
				{	
					Id = 1300,
					SensorType = SensorType.Pull,
					Name = "Pull 1 kN",
					NominalForce = 1000.0,
					MaxForce = 4000.0
				},
				new SensorTypeInfo
				{	
					Id = 1400,
					SensorType = SensorType.Pull,
					Name = "Pull 2 kN",
					NominalForce = 2000.0,
					MaxForce = 8000.0
				},
				new SensorTypeInfo
				{	
					Id = 2100,
					SensorType = SensorType.Shear,
					Name = "Shear 100 mN",
					NominalForce = 0.1,
					MaxForce = 0.4
				},
				new SensorTypeInfo
				{	
					Id = 2200,
					SensorType = SensorType.Shear,
					Name = "Shear 200 mN",
					NominalForce = 0.2,
					MaxForce = 0.8
				},
				new SensorTypeInfo
				{	
					Id = 2300,
					SensorType = SensorType.Shear,
					Name = "Shear 500 mN",
					NominalForce = 0.5,
					MaxForce = 2.0
				},
				new SensorTypeInfo
				{	
					Id = 2400,
					SensorType = SensorType.Shear,
					Name = "Shear 1 N",
					NominalForce = 1.0,
					MaxForce = 4.0
				},
				new SensorTypeInfo
				{	
					Id = 2500,
					SensorType = SensorType.Shear,
					Name = "Shear 2 N",
					NominalForce = 2.0,
					MaxForce = 8.0
				},
				new SensorTypeInfo
				{	
					Id = 2600,
					SensorType = SensorType.Shear,
					Name = "Shear 5 N",
					NominalForce = 5.0,
					MaxForce = 20.0
				},
				new SensorTypeInfo
				{	
					Id = 2700,
					SensorType = SensorType.Shear,
					Name = "Shear 10 N",
					NominalForce = 10.0,
					MaxForce = 40.0
				},
				new SensorTypeInfo
				{	
					Id = 2800,
					SensorType = SensorType.Shear,
					Name = "Shear 20 N",
					NominalForce = 20.0,
					MaxForce = 80.0
				},
				new SensorTypeInfo
				{	
					Id = 2900,
					SensorType = SensorType.Shear,
					Name = "Shear 50 N",
					NominalForce = 50.0,
					MaxForce = 200.0
				},
				new SensorTypeInfo
				{	
					Id = 3000,
					SensorType = SensorType.Shear,
					Name = "Shear 100 N",
					NominalForce = 100.0,
					MaxForce = 400.0
				},
				new SensorTypeInfo
				{	
					Id = 3100,
					SensorType = SensorType.Shear,
					Name = "Shear 200 N",
					NominalForce = 200.0,
					MaxForce = 800.0
				},
				new SensorTypeInfo
				{	
					Id = 3200,
					SensorType = SensorType.Shear,
					Name = "Shear 500 N",
					NominalForce = 500.0,
					MaxForce = 2000.0
				},
				new SensorTypeInfo
				{	
					Id = 3300,
					SensorType = SensorType.Shear,
					Name = "Shear 1 kN",
					NominalForce = 1000.0,
					MaxForce = 4000.0
				},
				new SensorTypeInfo
				{	
					Id = 3400,
					SensorType = SensorType.Shear,
					Name = "Shear 2 kN",
					NominalForce = 2000.0,
					MaxForce = 8000.0
				},
				new SensorTypeInfo
				{	
					Id = 4100,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 100 mN",
					NominalForce = 0.1,
					MaxForce = 0.4
				},
				new SensorTypeInfo
				{	
					Id = 4200,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 200 mN",
					NominalForce = 0.2,
					MaxForce = 0.8
				},
				new SensorTypeInfo
				{	
					Id = 4300,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 500 mN",
					NominalForce = 0.5,
					MaxForce = 2.0
				},
				new SensorTypeInfo
				{	
					Id = 4400,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 1 N",
					NominalForce = 1.0,
					MaxForce = 4.0
				},
				new SensorTypeInfo
				{	
					Id = 4500,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 2 N",
					NominalForce = 2.0,
					MaxForce = 8.0
				},
				new SensorTypeInfo
				{	
					Id = 4600,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 5 N",
					NominalForce = 5.0,
					MaxForce = 20.0
				},
				new SensorTypeInfo
				{	
					Id = 4700,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 10 N",
					NominalForce = 10.0,
					MaxForce = 40.0
				},
				new SensorTypeInfo
				{	
					Id = 4800,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 20 N",
					NominalForce = 20.0,
					MaxForce = 80.0
				},
				new SensorTypeInfo
				{	
					Id = 4900,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 50 N",
					NominalForce = 50.0,
					MaxForce = 200.0
				},
				new SensorTypeInfo
				{	
					Id = 5000,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 100 N",
					NominalForce = 100.0,
					MaxForce = 400.0
				},
				new SensorTypeInfo
				{	
					Id = 5100,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 200 N",
					NominalForce = 200.0,
					MaxForce = 800.0
				},
				new SensorTypeInfo
				{	
					Id = 5200,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 500 N",
					NominalForce = 500.0,
					MaxForce = 2000.0
				},
				new SensorTypeInfo
				{	
					Id = 5300,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 1 kN",
					NominalForce = 1000.0,
					MaxForce = 4000.0
				},
				new SensorTypeInfo
				{	
					Id = 5400,
					SensorType = SensorType.Touchdown,
					Name = "Touchdown 2 kN",
					NominalForce = 2000.0,
					MaxForce = 8000.0
				},
				new SensorTypeInfo
				{	
					Id = 6100,
					SensorType = SensorType.Impact,
					Name = "Impact 100 mN",
					NominalForce = 0.1,
					MaxForce = 0.1
				},
				new SensorTypeInfo
				{	
					Id = 6200,
					SensorType = SensorType.Impact,
					Name = "Impact 200 mN",
					NominalForce = 0.2,
					MaxForce = 0.2
				},
				new SensorTypeInfo
				{	
					Id = 6300,
					SensorType = SensorType.Impact,
					Name = "Impact 500 mN",
					NominalForce = 0.5,
					MaxForce = 0.5
				},
				new SensorTypeInfo
				{	
					Id = 6400,
					SensorType = SensorType.Impact,
					Name = "Impact 1 N",
					NominalForce = 1.0,
					MaxForce = 1.0
				},
				new SensorTypeInfo
				{	
					Id = 6500,
					SensorType = SensorType.Impact,
					Name = "Impact 2 N",
					NominalForce = 2.0,
					MaxForce = 2.0
				},
				new SensorTypeInfo
				{	
					Id = 6600,
					SensorType = SensorType.Impact,
					Name = "Impact 5 N",
					NominalForce = 5.0,
					MaxForce = 5.0
				},
				new SensorTypeInfo
				{	
					Id = 6700,
					SensorType = SensorType.Impact,
					Name = "Impact 10 N",
					NominalForce = 10.0,
					MaxForce = 10.0
				},
				new SensorTypeInfo
				{	
					Id = 6800,
					SensorType = SensorType.Impact,
					Name = "Impact 20 N",
					NominalForce = 20.0,
					MaxForce = 20.0
				},
				new SensorTypeInfo
				{	
					Id = 6900,
					SensorType = SensorType.Impact,
					Name = "Impact 50 N",
					NominalForce = 50.0,
					MaxForce = 50.0
				},
				new SensorTypeInfo
				{	
					Id = 7000,
					SensorType = SensorType.Impact,
					Name = "Impact 100 N",
					NominalForce = 100.0,
					MaxForce = 100.0
				},
				new SensorTypeInfo
				{	
					Id = 7100,
					SensorType = SensorType.Impact,
					Name = "Impact 200 N",
					NominalForce = 200.0,
					MaxForce = 200.0
				},
				new SensorTypeInfo
				{	
					Id = 7200,
					SensorType = SensorType.Impact,
					Name = "Impact 500 N",
					NominalForce = 500.0,
					MaxForce = 500.0
				},
				new SensorTypeInfo
				{	
					Id = 7300,
					SensorType = SensorType.Impact,
					Name = "Impact 1 kN",
					NominalForce = 1000.0,
					MaxForce = 1000.0
				},
				new SensorTypeInfo
				{	
					Id = 7400,
					SensorType = SensorType.Impact,
					Name = "Impact 2 kN",
					NominalForce = 2000.0,
					MaxForce = 2000.0
				}
			};
			// The dictionary is filled from the array in a second step so that each row's own Id
			// becomes its key.
			Dictionary<int, SensorTypeInfo> table = new Dictionary<int, SensorTypeInfo>();
			foreach (var line in tableRows)
			{
				// Dictionary.Add throws ArgumentException on a repeated key, so a row reusing an
				// Id makes the first table access fail instead of silently replacing an entry.
				table.Add(line.Id, line);
			}
			return table;
		}

		#region ToString

		/// <summary>
		/// Returns the Name of the predefined row whose Id equals the argument, e.g. 2400 gives
		/// "Shear 1 N"; an unknown Id gives "?" rather than null.
		/// </summary>
		public static string GetHumanReadableTypeName(int V3xSensorType)
		{
			double nominalForce;
			double maxForce;
			string humanReadableTypeName;
			SensorType sensorType;
			// Only the name is used; the other out values are required by the signature and are
			// discarded.
			if (GetSensorValuesInNewton(V3xSensorType, out nominalForce, out maxForce, out humanReadableTypeName, out sensorType))
			{
				return humanReadableTypeName;
			}
			return "?";
		}

		/// <summary>
		/// Make X-Force-Gain absolute values from V3x sensor type
		/// </summary>
		/// <param name="nominalValue">In Newtons</param>
		/// <param name="maximalValue">In Newtons</param>
		public static bool GetSensorValuesInNewton(int V3xSensorType, out double nominalValue, out double maximalValue, out string humanReadableTypeName, out SensorType sensorType)
		{
			// Reading the property generates the table on the first call.
			var table = TableOfPredefinedSensorTypes;
			if (table != null)
			{
				try
				{
					// The indexer throws KeyNotFoundException when the Id is absent; the catch
					// below turns that into a trace line and the false result.
					var sensorValues = table[V3xSensorType];
					if (sensorValues != null)
					{
						// Copies the four stored values out; for example, Id 6500 gives 2.0 and
						// 2.0, the name "Impact 2 N" and SensorType.Impact.
						nominalValue = sensorValues.NominalForce;
						maximalValue = sensorValues.MaxForce;
						humanReadableTypeName = sensorValues.Name;
						sensorType = sensorValues.SensorType;
						return true;
					}
				}
				catch (Exception ex)
				{
					// Lookup failures are not rethrown. They are written to the trace listeners
					// with the requested Id, and control falls through to the fallback values
					// below.
					Trace.WriteLine("While looking for sensor type " + V3xSensorType + ": " + ex.DescribeException());
				}
			}
			// Fallback for an unknown Id: out parameters must be assigned on every path, so both
			// forces become 0.0 and the name null.
			nominalValue = 0.0;
			maximalValue = 0.0;
			humanReadableTypeName = null;
			// Callers must check the return value, since SensorType.Shear here does not mean a
			// Shear sensor was found.
			sensorType = SensorType.Shear;
			return false;
		}
		#endregion
	}
}

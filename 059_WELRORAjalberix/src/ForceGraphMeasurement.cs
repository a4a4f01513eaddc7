/*
 * Reads force-graph measurements from XML files into lists of ForceGraphMeasurement, one list per
 * file. Each direct child of a file's root element becomes one measurement, read from four child
 * elements named with an 'mgr' prefix. When one of those elements is missing, the static
 * prefixIsMgr flag switches the rest of that file to 'fgr' names. LoadDataFromXmlFile resets the
 * flag before each file, logs elements that still fail and skips them. LoadDataFromXmlFiles runs
 * it over every matching file in a directory and tags each list with the file name without its
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using WELRORA.UtilsManaged;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;

namespace WELRORA.jalberix
{
	public class ForceGraphMeasurement
	{
		public uint Number { get; set; }
		public double Time { get; set; }
		public double Force { get; set; }
		public double Distance { get; set; }

		public ForceGraphMeasurement()
		{
		}

		/// <summary>
		/// All four properties are value types, so the copy shares nothing with m.
		/// </summary>
		public ForceGraphMeasurement(ForceGraphMeasurement m)
		{
			Number = m.Number;
			Time = m.Time;
			Force = m.Force;
			Distance = m.Distance;
		}

		/// <summary>
		/// GetFiles with a pattern searches only the top level of dir. When nothing matches, the
		/// result is null rather than an empty list, so callers must check for null. An XML parse
		/// error in any file propagates out of the loop and ends the whole load.
		/// </summary>
		public static List<MeasurementsFromOneFile> LoadDataFromXmlFiles(string dir, string searchpattern, double storageFactor)
		{
			Trace.WriteLine(String.Format("LoadDataFromXmlFiles('{0}', '{1}')", dir, searchpattern));
			
			string[] searchResult = Directory.GetFiles(dir, searchpattern);
			if (searchResult != null && searchResult.Length > 0) 
			{
				List<MeasurementsFromOneFile> outp = new List<MeasurementsFromOneFile>();
				foreach (string fileName in searchResult)
				{
					List<ForceGraphMeasurement> file_data = LoadDataFromXmlFile(fileName, storageFactor);
					outp.Add(new MeasurementsFromOneFile()
					{
						FileName = Path.GetFileNameWithoutExtension(fileName),
						Measurements = file_data
					});
				}

				return outp;
			}
			else
			{
				Console.WriteLine(String.Format("No files with searchpattern '{0}' found in '{1}'", searchpattern, dir));
				return null;
			}
		}

		// much more performant than eveluating the complete file type using type sselect xy.z as queryresult
		static bool prefixIsMgr = true; 
		/// <summary>
		/// The explicit XElement casts throw ArgumentNullException when a child element is missing,
		/// and ElementToForceGraphMeasurement uses that to detect the other naming. Only Force is
		/// scaled, so a dat of 2.5 with a factor of 4 gives a Force of 10.
		/// </summary>
		static ForceGraphMeasurement ElementWithMgrPrefixToForceGraphMeasurement(XElement item, double storagefactor)
		{
			return new ForceGraphMeasurement()
			{
				Number = (uint)item.Element("mgr.lse"),
				Time = (double)item.Element("mgr.tim"),
				Force = storagefactor * (double)item.Element("mgr.dat"),
				Distance = (double)item.Element("mgr.dis")
			};
		}
		static ForceGraphMeasurement ElementWithFgrPrefixToForceGraphMeasurement(XElement item, double storagefactor)
		{
			return new ForceGraphMeasurement()
			{
				Number = (uint)item.Element("fgr.lse"),
				Time = (double)item.Element("fgr.tim"),
				Force = storagefactor * (double)item.Element("fgr.dat"),
				Distance = (double)item.Element("fgr.dis")
			};
		}
		/// <summary>
		/// The switch to 'fgr' happens at most once per file. If the 'fgr' read also fails, or an
		/// element is missing after the switch, the exception reaches LoadDataFromXmlFile, which
		/// drops that element.
		/// </summary>
		static ForceGraphMeasurement ElementToForceGraphMeasurement(XElement item, double storagefactor)
		{
			try
			{
				// prefixIsMgr is static, so once one element has switched it to 'fgr', every later
				// element of that file is read with 'fgr' until the next file is loaded.
				if (prefixIsMgr) // this check is much more performant than handling a runtime error since it is exectued once per element
				{
					return ElementWithMgrPrefixToForceGraphMeasurement(item, storagefactor);
				}
				else
				{
					return ElementWithFgrPrefixToForceGraphMeasurement(item, storagefactor);
				}
			}
			catch (ArgumentNullException xce)
			{
				if (prefixIsMgr) // first exception with 'mgr' prefix hit -> toggle mode
				{
					Trace.WriteLine(Utils.DescribeExpectedException(xce));
					Trace.WriteLine("Over time the items in the file have been renamed.");
					Trace.WriteLine("Instead of expecting the 'mgr' prefix, we will now expect a 'fgr' prefix");
					prefixIsMgr = false;
					return ElementWithFgrPrefixToForceGraphMeasurement(item, storagefactor);
				}
				else
				{
					throw;
				}
			}
		}
		public static List<ForceGraphMeasurement> LoadDataFromXmlFile(string file, double storagefactor)
		{
			Trace.WriteLine(String.Format("LoadDataFromXmlFile('{0}')", file));
			if (file == null)
			{
				return null;
			}
			// This reset is needed because a previous file may have left the flag false. Without
			// it, an 'mgr' file would be read with 'fgr' names and every element would be rethrown
			// and skipped.
			prefixIsMgr = true;
			XElement elem;
			// DTDs are parsed, but with no resolver set, external DTDs and entities are not
			// loaded.
			XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(file, settings))
			{
				elem = XElement.Load(reader);
			}
			List<ForceGraphMeasurement> outp = new List<ForceGraphMeasurement>();

			// Only direct children of the root are read; deeper descendants are not visited.
			foreach (XElement item in elem.Elements())
			{
				try
				{
					ForceGraphMeasurement tmp = ElementToForceGraphMeasurement(item, storagefactor);
					outp.Add(tmp);
				}
				catch (Exception xce)
				{
					// A failing element is logged and left out, whether the cause is a missing
					// element or unparseable content (FormatException). The returned list can
					// therefore be shorter than the number of children in the file.
					Trace.WriteLine(Utils.DescribeException(xce));
					continue;
				}
			}


			return outp;
		}
	}
}

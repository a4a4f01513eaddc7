using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Controls;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using Point = System.Drawing.Point;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// The KLARF wafer map format of the program (imported by the main window with the other
	/// IWaferMapFormat plug-ins): the KLARF map with its screens and bin code table.
	/// </summary>
	public class WaferMapFormatKlarf : KlarfWaferMap, IWaferMapFormat
	{
		/// <summary>
		/// Static, so all instances share the table; loaded once on the first wafer control.
		/// </summary>
		public static List<KlarfBinCodeProperties> BinCodesProperties { get; set; }

		/// <summary>
		/// KLARF gives class numbers but no colours, so there are no bin colours to show.
		/// </summary>
		public List<Tuple<int, System.Windows.Media.Color>> GetBinCodes()
		{
			return null;
		}

		public void ReloadBinCodeProperties()
		{
			BinCodesProperties = GetBinCodeProperties();
		}

		public UserControl GetUserControlBinCodeDisplay()
		{
			return new UserControlBinCodeDisplay(BinCodesProperties);
		}

		public UserControl GetUserControlWafer(INotifyDieSelected notifyDieSelected, IAxisLinear axisX, IAxisLinear axisY, Point? indexReferencePoint1 = null, Point? indexReferencePoint2 = null)
		{
			if (BinCodesProperties == null)
			{
				ReloadBinCodeProperties();
			}
			return new UserControlWaferKlarf(this, notifyDieSelected);
		}

		/// <summary>
		/// The table of the file last opened or saved in the bin code display, else the defaults.
		/// </summary>
		private static List<KlarfBinCodeProperties> GetBinCodeProperties()
		{
			string path = Properties.Settings.Default.LastPathBinCodesProperties;
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				Trace.WriteLine(string.Format("Reading '{0}'", path));
				try
				{
					using (var reader = XmlReader.Create(path))
					{
						var list = new List<KlarfBinCodeProperties>();
						KlarfBinCodeProperties.ReadXml(list, reader);
						return list;
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
			}
			return KlarfBinCodeProperties.GetDefaults();
		}
	}
}

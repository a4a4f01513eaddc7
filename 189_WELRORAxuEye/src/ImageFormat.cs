/*
 * Describes camera image formats. Each ImageFormat holds an area of interest, an output size, a
 * sensor skip factor and a bitmap scale factor. From these it derives the fraction of the
 * effective field of view it covers and where its area starts, and it builds display texts from
 * that. GetImageFormats builds a fixed list of six formats from the sensor and effective sizes,
 * choosing subsampled or bitmap-scaled variants depending on whether the camera can subsample.
 * IsImageChoiceActiveConverter marks a format active when its position in that list equals the
 * camera's ImageChoiceIndex, so list order matters and lookup goes through the value equality
 * defined here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using System.Linq;
using WELRORA.UtilsManaged45;
using System.Text;

namespace WELRORA.xuEye
{
	public class ImageFormat : SimpleINotifyPropertyChangedImplementation, IEquatable<ImageFormat>
	{
		/// <summary>
		/// Sensor and effective maximum sizes in pixels, kept from the full constructor to place
		/// the area; the short constructor leaves them at zero.
		/// </summary>
		int maxWidthSensor;
		int maxHeightSensor;
		int maxWidthEffective;
		int maxHeightEffective;
		/// <summary>
		/// Maximum field of view; FovIndication multiplies it by 1000 and prints millimetres, so it
		/// is read in metres.
		/// </summary>
		double fovWidthMax;
		double fovHeightMax;
		/// <summary>
		/// Sentinel compared exactly against fovWidthMax; only the width is tested, and the height
		/// is then used as given.
		/// </summary>
		internal const double fovDimensionNotSet = 1.0;

		bool _isSelectable;
		/// <summary>
		/// Get or sets a value indicating whether this format is member of imageformats selectable in gui.
		/// </summary>
		public bool IsSelectable
		{
			get { return _isSelectable; }
			set
			{
				if (_isSelectable == value) return;
				_isSelectable = value;
				OnPropertyChanged("IsSelectable");
			}
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public int AoiWidthInPixels { get; private set; }
		public int AoiHeightInPixels { get; private set; }
		public int WidthInPixels { get; private set; }
		public int HeightInPixels { get; private set; }
		public int SkipFactor { get; private set; }
		public double BitmapScaleFactor { get; private set; }
		public string ResolutionIndication { get; private set; }
		/// <summary>
		/// Fractions of the effective width and height that the output covers, set by the full
		/// constructor and zero after the short one.
		/// </summary>
		public double FactorX { get; private set; }
		public double FactorY { get; private set; }

		public string FractionFieldOfView
		{
			get
			{
				// Exact comparison: equal factors print one value such as 0.25, unequal ones a
				// range such as 0.250..0.333.
				if (FactorX == FactorY)
					return String.Format(CultureInfo.InvariantCulture, "{0:F2}", FactorX);
				else
					return String.Format(CultureInfo.InvariantCulture, "{0,5:F3}..{1,5:F3}", FactorX, FactorY);
			}
		}
		public string IconName { get; private set; }

		public string FovIndication
		{
			get
			{
				var sb = new StringBuilder();
				sb.Append(ResolutionIndication);
				sb.Append(' ');
				// With a real field of view, FactorX 0.25 and fovWidthMax 0.02 print as
				// 0.25*1000*0.02 = 5.00 mm.
				if (fovWidthMax != fovDimensionNotSet)
					sb.AppendFormat(CultureInfo.InvariantCulture, "({0:F2}X{1:F2} mm)",
						FactorX * 1000 * fovWidthMax, FactorY * 1000 * fovHeightMax);
				else
					sb.AppendFormat(CultureInfo.InvariantCulture, "({0}X)", FractionFieldOfView);
				return sb.ToString();
			}
		}

		public string FovIndicationLong
		{
			get
			{
				var sb = new StringBuilder();
				sb.Append(ResolutionIndication);
				sb.Append(' ');
				// Both branches open a parenthesis that the pixel clause below closes.
				if (fovWidthMax != fovDimensionNotSet)
					sb.AppendFormat(CultureInfo.InvariantCulture, "({0:F2} [mm] X {1:F2} [mm]",
						FactorX * 1000 * fovWidthMax, FactorY * 1000 * fovHeightMax);
				else
					sb.AppendFormat(CultureInfo.InvariantCulture, "({0} X", FractionFieldOfView);
				sb.AppendFormat(" on {0} [pixels] X {1} [pixels])", WidthInPixels, HeightInPixels);
				return sb.ToString();
			}
		}

		/// <summary>
		/// Sets only position, size and skip; factors, scale, area and field of view stay at zero
		/// for such instances.
		/// </summary>
		public ImageFormat(int x, int y, int width, int height, int skipFactor)
		{
			X = x;
			Y = y;
			WidthInPixels = width;
			HeightInPixels = height;
			SkipFactor = skipFactor;
		}

		public ImageFormat(int maxWidthSensor, int maxHeightSensor, int maxWidthEffective, int maxHeightEffective,
			double fovWidthMax, double fovHeightMax,
			int aoiWidthInPixels, int aoiHeightInPixels,
			int widthInPixels, int heightInPixels,
			int skipFactor, double bitmapScaleFactor, bool alignCenter)
		{
			this.maxWidthSensor = maxWidthSensor;
			this.maxHeightSensor = maxHeightSensor;
			this.maxWidthEffective = maxWidthEffective;
			this.maxHeightEffective = maxHeightEffective;
			this.fovWidthMax = fovWidthMax;
			this.fovHeightMax = fovHeightMax;
			AoiWidthInPixels = aoiWidthInPixels;
			AoiHeightInPixels = aoiHeightInPixels;
			WidthInPixels = widthInPixels;
			HeightInPixels = heightInPixels;
			SkipFactor = skipFactor;
			BitmapScaleFactor = bitmapScaleFactor;

			// Skipping and scaling both change how much sensor one output pixel covers. With
			// effective width 2000, output 500, skip 1 and scale 0.25, the factor is
			// (1/0.25)*500/2000 = 1.0, the full width. The same 500 pixels at scale 1 give 0.25.
			FactorX = ((double)SkipFactor / BitmapScaleFactor) * (double)WidthInPixels / (double)maxWidthEffective;
			FactorY = ((double)SkipFactor / BitmapScaleFactor) * (double)HeightInPixels / (double)maxHeightEffective;
			// Centres the area in the skip-reduced sensor when alignCenter is set, otherwise in
			// the effective frame, using integer division. For example, sensor 2560, area 640 and
			// skip 2 give (1280-640)/2 = 320. A skip factor of 0 throws DivideByZeroException.
			if (alignCenter)
			{
				X = (maxWidthSensor / SkipFactor - AoiWidthInPixels) / 2;
				Y = (maxHeightSensor / SkipFactor - AoiHeightInPixels) / 2;
			}
			else
			{
				X = (maxWidthEffective / SkipFactor - AoiWidthInPixels) / 2;
				Y = (maxHeightEffective / SkipFactor - AoiHeightInPixels) / 2;
			}
		}

		/// <summary>
		/// Returns six formats in a fixed order, which ImageChoiceIndex positions refer to. With
		/// subsampling, smaller outputs read a smaller area at skip 2 or 4. Without it, the same
		/// output sizes come from a larger area scaled by 0.5 or 0.25, so the covered fraction is
		/// the same in both cases.
		/// </summary>
		internal static List<ImageFormat> GetImageFormats(int maxWidthSensor, int maxHeightSensor,
			int maxWidthEffective, int maxHeightEffective,
			double fovWidthMax, double fovHeightMax,
			bool cameraSupportsSubSampling, bool alignCenter)
		{
			var imageFormats = new List<ImageFormat>();
			imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
				maxWidthEffective, maxHeightEffective,
				maxWidthEffective, maxHeightEffective,
				1, 1.0, alignCenter)
			{
				IsSelectable = WELRORA.xuEye.Properties.Settings.Default.UseHighestResolution || maxWidthSensor * maxHeightSensor <= 2354176,
				ResolutionIndication = "ultra hi-res but slow",
				IconName = "Resources\\frlarge.png"
			});

			imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
				maxWidthEffective / 2, maxHeightEffective / 2,
				maxWidthEffective / 2, maxHeightEffective / 2,
				1, 1.0, alignCenter)
			{
				IsSelectable = true,
				ResolutionIndication = "hi-res",
				IconName = "Resources\\hrmedium.png"
			});
			// Both branches cover the full field (factor 1.0) at half output size; for effective
			// width 2000 they give 1000 pixels, read either at skip 2 or from the full width and
			// halved.
			if (cameraSupportsSubSampling)
				imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
					maxWidthEffective / 2, maxHeightEffective / 2,
					maxWidthEffective / 2, maxHeightEffective / 2,
					2, 1.0, alignCenter)
				{
					IsSelectable = cameraSupportsSubSampling,
					ResolutionIndication = "hi-res",
					IconName = "Resources\\hrlarge.png"
				});
			else
				imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
					maxWidthEffective, maxHeightEffective,
					maxWidthEffective / 2, maxHeightEffective / 2,
					1, 0.5, alignCenter)
				{
					IsSelectable = true,
					ResolutionIndication = "hi-res",
					IconName = "Resources\\hrlarge.png"
				});

			imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
				maxWidthEffective / 4, maxHeightEffective / 4,
				maxWidthEffective / 4, maxHeightEffective / 4,
				1, 1.0, alignCenter)
			{
				IsSelectable = true,
				ResolutionIndication = "fast",
				IconName = "Resources\\lrsmall.png"
			});

			if (cameraSupportsSubSampling)
				imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
					maxWidthEffective / 4, maxHeightEffective / 4,
					maxWidthEffective / 4, maxHeightEffective / 4,
					2, 1.0, alignCenter)
				{
					IsSelectable = cameraSupportsSubSampling,
					ResolutionIndication = "fast",
					IconName = "Resources\\lrmedium.png"
				});
			else
				imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
					maxWidthEffective / 2, maxHeightEffective / 2,
					maxWidthEffective / 4, maxHeightEffective / 4,
					1, 0.5, alignCenter)
				{
					IsSelectable = true,
					ResolutionIndication = "fast",
					IconName = "Resources\\lrmedium.png"
				});

			if (cameraSupportsSubSampling)
				imageFormats.Add(new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
					maxWidthEffective / 4, maxHeightEffective / 4,
					maxWidthEffective / 4, maxHeightEffective / 4,
					4, 1.0, alignCenter)
				{
					IsSelectable = cameraSupportsSubSampling,
					ResolutionIndication = "fast",
					IconName = "Resources\\lrlarge.png"
				});
			else
			{
				// Reads the full effective area at skip 1 and quarters it in the bitmap, giving
				// factor 1.0.
				var smallImageFormat = new ImageFormat(maxWidthSensor, maxHeightSensor, maxWidthEffective, maxHeightEffective, fovWidthMax, fovHeightMax,
					maxWidthEffective, maxHeightEffective,
					maxWidthEffective / 4, maxHeightEffective / 4,
					1, 0.25, alignCenter)
				{
					IsSelectable = true,
					ResolutionIndication = "fast",
					IconName = "Resources\\lrlarge.png"
				};
				// For a full-width area the constructor gives (sensor - effective)/2 only when
				// alignCenter is set, and 0 otherwise. These lines centre the area on the sensor
				// in both cases.
				smallImageFormat.X = (maxWidthSensor - maxWidthEffective) / 2;
				smallImageFormat.Y = (maxHeightSensor - maxHeightEffective) / 2;
				imageFormats.Add(smallImageFormat);
			}
			return imageFormats;
		}

		/// <summary>
		/// Builds a table with one row per format from the instance ToString; the last IsSelectable
		/// column of each row has no header.
		/// </summary>
		public static string ToString(IEnumerable<ImageFormat> imageFormats)
		{
			var sb = new StringBuilder();
			sb.AppendLine("|  w  |  h  |     FoV    |  x |  y | skip | bsf| mid x| mid y|");
			sb.AppendLine("+-----+-----+------------+----+----+------+----+------+------+");
			foreach (var imageFormat in imageFormats)
			{
				sb.Append('|');
				sb.Append(imageFormat.ToString());
				sb.Append('|');
				sb.AppendLine();
			}

			sb.AppendLine("+-----+-----+------------+----+----+------+----+------+------+");
			return sb.ToString();
		}


		/// <summary>
		/// Value equality over output size, position, skip and bitmap scale; area size, factors,
		/// field of view and texts are not compared. List.IndexOf in the converter uses this, so
		/// formats equal in these fields resolve to the first.
		/// </summary>
		public bool Equals(ImageFormat other)
		{
			if (WidthInPixels != other.WidthInPixels)
				return false;
			if (HeightInPixels != other.HeightInPixels)
				return false;
			if (X != other.X)
				return false;
			if (Y != other.Y)
				return false;
			if (SkipFactor != other.SkipFactor)
				return false;
			if (BitmapScaleFactor != other.BitmapScaleFactor)
				return false;
			return true;
		}

		public override bool Equals(object other)
		{
			if (!(other is ImageFormat))
				return false;
			return Equals((ImageFormat)other);
		}

		/// <summary>
		/// Leaves out BitmapScaleFactor, which still gives equal formats equal hashes; formats that
		/// differ only in scale share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return WidthInPixels.GetHashCode() ^ HeightInPixels.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ SkipFactor.GetHashCode();
		}

		public override string ToString()
		{
			// Integer math before the float conversion gives the area centre in unskipped sensor
			// pixels: X 320, width 640 and skip 2 give 2*(320+320) = 1280.
			float midX = SkipFactor * (X + WidthInPixels / 2);
			float midY = SkipFactor * (Y + HeightInPixels / 2);

			return String.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0,5}|{1,5}|{2,-12}|{3,4}|{4,4}|{5,6}|{6:f2}|{7,6:F1}|{8,6:F1}|{9}",
				WidthInPixels, HeightInPixels,
				FractionFieldOfView, X, Y, SkipFactor, BitmapScaleFactor,
				midX, midY, IsSelectable);
		}
	}

	/// <summary>
	/// WPF multi-binding converter that expects exactly four values: format, list, camera and a
	/// fourth that is not read. It returns true when the format's index in the list equals the
	/// camera's ImageChoiceIndex, and false otherwise. Any missing or wrong-typed input returns
	/// Binding.DoNothing.
	/// </summary>
	public class IsImageChoiceActiveConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if (values == null)
				return Binding.DoNothing;
			if (values.Count() != 4)
				return Binding.DoNothing;
			var imageFormat = values[0] as ImageFormat;
			if (imageFormat == null)
				return Binding.DoNothing;
			var imageFormats = values[1] as List<ImageFormat>;
			if (imageFormats == null)
				return Binding.DoNothing;
			var uEyeCamera = values[2] as uEyeCamera;
			if (uEyeCamera == null)
				return Binding.DoNothing;
			// A format not in the list has index -1, so it is active only if ImageChoiceIndex is
			// -1.
			if (imageFormats.IndexOf(imageFormat) == uEyeCamera.ImageChoiceIndex)
				return true;
			return false;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using Point = System.Drawing.Point;

namespace WELRORA.WaferMapImportKlarf
{
	/// <summary>
	/// A defect that can be reviewed at a microscope
	/// </summary>
	public class Defect : SimpleINotifyPropertyChangedImplementation, IDefect
	{
		public int DefectId;
		public string DefectDescription;
		/// <summary>
		/// Absolute X and Y, see Normalize
		/// </summary>
		public double X, Y;
		/// <summary>
		/// Relative normalized X and Y
		/// </summary>
		public double XRel, YRel;
		/// <summary>
		/// Die X and Y
		/// </summary>
		public int XIndex, YIndex;
		/// <summary>
		/// Die XIndex and YIndex combined in a point
		/// </summary>
		public Point Index { get { return new Point(XIndex, YIndex); } }
		/// <summary>
		/// XRel and YRel combined in a point
		/// </summary>
		public System.Windows.Point RelativeLocation { get { return new System.Windows.Point(XRel, YRel); } }
		/// <summary>
		/// X and Y dimension of a defect
		/// </summary>
		public double XSize, YSize;
		/// <summary>
		/// Area of the defect
		/// </summary>
		public double DefectArea;
		/// <summary>
		/// D-Size defect
		/// </summary>
		public double DSize;
		/// <summary>
		/// Classification number (=defect bin code)
		/// </summary>
		public int ClassNumber;
		/// <summary>
		/// Test number
		/// </summary>
		public int Test;
		/// <summary>
		/// Number of images related to the defect
		/// </summary>
		public int ImageCount;
		/// <summary>
		/// List of images related to the defect
		/// </summary>
		public List<ImageSpec> ImageList;
		/// <summary>
		/// Cluster number related to the defect
		/// </summary>
		public int ClusterNumber;
		/// <summary>
		/// Selected for review
		/// </summary>
		public int ReviewSample;
		/// <summary>
		/// Rough bin number of the defect
		/// </summary>
		public int RoughBinNumber;
		/// <summary>
		/// Fine bin number of the defect
		/// </summary>
		public int FineBinNumber;
		/// <summary>
		/// Source image Id of the defect
		/// </summary>
		public int SourceImageId;
		/// <summary>
		/// Source subtype
		/// </summary>
		public int SourceSubType;
		/// <summary>
		/// True if absolute X or Y positions were given
		/// </summary>
		public bool AbsolutePositionsGiven;

		/// <summary>
		/// Raises PropertyChanged only on a real change.
		/// </summary>
		private bool _testedWithSigma;
		/// <summary>
		/// Set to true by Sigma to indicate that it was already tested
		/// </summary>
		public bool TestedWithSigma
		{
			get { return _testedWithSigma; }
			set
			{
				if (_testedWithSigma != value)
				{
					_testedWithSigma = value;
					OnPropertyChanged("TestedWithSigma");
				}
			}
		}

		#region Static methods
		internal static List<DefectRecordSpec> SpecFlagsFromStrings(IList<string> strings, int startIndex)
		{
			// The second token holds the flag count, which must not exceed the tokens after
			// startIndex.
			Trace.Assert(int.Parse(strings[1]) <=   strings.Count - startIndex);

			List<DefectRecordSpec> singleDefectRecordSpecFlags = new List<DefectRecordSpec>();
			for (int i = startIndex; i < strings.Count; i++)
			{
				string item = strings[i];
				// Empty tokens from repeated spaces are skipped.
				if (string.IsNullOrEmpty(item))
					continue;
				// Tokens must match a DefectRecordSpec name exactly, or Enum.Parse throws.
				DefectRecordSpec flag = (DefectRecordSpec) Enum.Parse(typeof(DefectRecordSpec), item);
				singleDefectRecordSpecFlags.Add(flag);
			}

			return singleDefectRecordSpecFlags;
		}

		#endregion

		internal static string SpecFlagsToString(IEnumerable<DefectRecordSpec> singleDefectRecordSpecFlags)
		{
			List<string> strings = singleDefectRecordSpecFlags.Select(item => item.ToString()).ToList();

			return string.Join(" ", strings);
		}

		internal string ToString(IEnumerable<DefectRecordSpec> singleDefectRecordSpecFlags)
		{
			bool mcOCRReaderPresent = false;
			var strings = new List<string>();
			foreach (DefectRecordSpec item in singleDefectRecordSpecFlags)
			{
				switch (item)
				{
					case DefectRecordSpec.DEFECTID:
						strings.Add(DefectId.ToString());
						break;
					case DefectRecordSpec.X:
						// Fields are held in metres and written in µm; an X of 0.0000125 writes as
						// 12.5.
						strings.Add((1000000.0*X).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.Y:
						strings.Add((1000000.0*Y).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.XREL:
						strings.Add((1000000.0*XRel).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.YREL:
						strings.Add((1000000.0*YRel).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.XINDEX:
						strings.Add(XIndex.ToString());
						break;
					case DefectRecordSpec.YINDEX:
						strings.Add(YIndex.ToString());
						break;
					case DefectRecordSpec.XSIZE:
						strings.Add((1000000.0*XSize).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.YSIZE:
						strings.Add((1000000.0*YSize).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.DEFECTAREA:
						// Area is in square metres, so it is scaled by a million squared to give
						// µm².
						strings.Add((1000000000000.0*DefectArea).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.DSIZE:
						strings.Add((1000000.0*DSize).ToString(CultureInfo.InvariantCulture));
						break;
					case DefectRecordSpec.CLASSNUMBER:
						strings.Add(ClassNumber.ToString());
						break;
					case DefectRecordSpec.TEST:
						strings.Add(Test.ToString());
						break;
					case DefectRecordSpec.IMAGECOUNT:
						strings.Add(ImageCount.ToString());
						break;
					case DefectRecordSpec.IMAGELIST:
						// Writes two tokens per image; the count comes from ImageList, not
						// ImageCount.
						strings.AddRange(ImageSpec.ImageSpecListToStringArray(ImageList));
						break;
					case DefectRecordSpec.CLUSTERNUMBER:
						strings.Add(ClusterNumber.ToString());
						break;
					case DefectRecordSpec.REVIEWSAMPLE:
						strings.Add(ReviewSample.ToString());
						break;
					case DefectRecordSpec.ROUGHBINNUMBER:
						strings.Add(RoughBinNumber.ToString());
						break;
					case DefectRecordSpec.FINEBINNUMBER:
						strings.Add(FineBinNumber.ToString());
						break;
                    case DefectRecordSpec.SOURCEIMAGEID:
						strings.Add(SourceImageId.ToString());
						// When a source image id column is present, no extra column is appended.
						mcOCRReaderPresent = true;
						break;
					case DefectRecordSpec.SOURCESUBTYPE:
						strings.Add(SourceSubType.ToString());
						break;
					case DefectRecordSpec.TESTED_WITH_SIGMA:
						strings.Add(TestedWithSigma ? "1" : "0");
						break;
					default:
						throw new WaferMapKlarfException(string.Format("Wrong flag '{0}'", singleDefectRecordSpecFlags));
				}
			}

			if (mcOCRReaderPresent)
				return string.Join(" ", strings);
			
			// Without a source image id column, one extra "0" token is appended to each record.
			string suffix = " 0";
			return string.Join(" ", strings) + suffix;
		}

		internal static Defect FromStrings(IList<DefectRecordSpec> singleDefectRecordSpecFlags, IList<string> strings)
		{
			var defect = new Defect();
			// A short line is only reported; the loop below stops at the end of the line and
			// leaves missing fields at their defaults.
			if (singleDefectRecordSpecFlags.Count > strings.Count)
			{
				// the loop below stops at the end of the line, so a short line is only reported
				Utils.ReportError(
					new WaferMapKlarfException(
						string.Format(
							"Each entry in the defect list should " + "have at least {0} items. The line '{1}' only has {2}"
                          , singleDefectRecordSpecFlags.Count
                          , string.Join(" ", strings)
						  , strings.Count)));
			}

			int j = 0;
			for (int i = 0; i < strings.Count; i++)
			{
				// Extra tokens beyond the flag list are ignored.
				if (j > singleDefectRecordSpecFlags.Count - 1)
					break;
				DefectRecordSpec flag = singleDefectRecordSpecFlags[j];
				j++;
				string item = strings[i];
				switch (flag)
				{
					case DefectRecordSpec.DEFECTID:
						defect.DefectId = int.Parse(item);
						break;
					case DefectRecordSpec.X:
						// Values in the file are in µm and stored in metres: 12.5 becomes
						// 0.0000125.
						defect.X = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						// Lets later code tell whether X and Y came from the file or must be
						// computed with Normalize.
						defect.AbsolutePositionsGiven = true;
						break;
					case DefectRecordSpec.Y:
						defect.Y = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						defect.AbsolutePositionsGiven = true;
						break;
					case DefectRecordSpec.XREL:
						defect.XRel = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						break;
					case DefectRecordSpec.YREL:
						defect.YRel = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						break;
					case DefectRecordSpec.XINDEX:
						defect.XIndex = int.Parse(item);
						break;
					case DefectRecordSpec.YINDEX:
						defect.YIndex = int.Parse(item);
						break;
					case DefectRecordSpec.XSIZE:
						defect.XSize = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						break;
					case DefectRecordSpec.YSIZE:
						defect.YSize = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						break;
					case DefectRecordSpec.DEFECTAREA:
						// µm² in the file, divided by a million squared to get square metres.
						defect.DefectArea = double.Parse(item, CultureInfo.InvariantCulture)/1000000000000.0;
						break;
					case DefectRecordSpec.DSIZE:
						defect.DSize = double.Parse(item, CultureInfo.InvariantCulture)/1000000.0;
						break;
					case DefectRecordSpec.CLASSNUMBER:
						defect.ClassNumber = int.Parse(item);
						break;
					case DefectRecordSpec.TEST:
						defect.Test = int.Parse(item);
						break;
					case DefectRecordSpec.IMAGECOUNT:
						defect.ImageCount = int.Parse(item);
						break;
					case DefectRecordSpec.IMAGELIST:
						defect.ImageList = new List<ImageSpec>();
						// IMAGECOUNT must come before IMAGELIST in the flag list, or the count is
						// zero and no image is read.
						for (int j1 = 0; j1 < defect.ImageCount; j1++)
						{
							var imageSpec = new ImageSpec();
							// The first image uses the current token; each later one moves i
							// forward, so one flag covers 2 × ImageCount tokens.
							if (j1 != 0)
							{
								item = strings[++i];
							}
							imageSpec.IndexInTiffFile = int.Parse(item);
							// Advancing i here means a list shorter than its count throws an index
							// error.
							item = strings[++i];
							imageSpec.ImageType = int.Parse(item);
                            defect.ImageList.Add(imageSpec);
						}
						break;
					case DefectRecordSpec.CLUSTERNUMBER:
						defect.ClusterNumber = int.Parse(item);
						break;
					case DefectRecordSpec.REVIEWSAMPLE:
						defect.ReviewSample = int.Parse(item);
						break;
					case DefectRecordSpec.ROUGHBINNUMBER:
						defect.RoughBinNumber = int.Parse(item);
						break;
					case DefectRecordSpec.FINEBINNUMBER:
						defect.FineBinNumber = int.Parse(item);
						break;
					case DefectRecordSpec.SOURCEIMAGEID:
						defect.SourceImageId = int.Parse(item);
						break;
					case DefectRecordSpec.SOURCESUBTYPE:
						defect.SourceSubType = int.Parse(item);
						break;
					case DefectRecordSpec.TESTED_WITH_SIGMA:
						// only the value 1 marks the defect as tested; other codes may be used by other tools
						int tested_with_sigma = int.Parse(item);
						if (tested_with_sigma == 1)
							defect.TestedWithSigma = true;
						break;
					default:
						Utils.ReportError(new WaferMapKlarfException(string.Format("Wrong flag '{0}'", flag)));
						break;
				}
			}
			return defect;
		}

		/// <summary>
		/// Compute the absolute X and Y from the die index, the die origin,
		/// the die pitch and the relative position within the die.
		/// </summary>
		/// <param name="dieOrigin">Coordinate of lower left corner of die 0,0 in normalized coordinates</param>
		/// <param name="diePitch">Die pitch in normalized coordinates</param>
		public void Normalize(System.Windows.Point dieOrigin, System.Windows.Point diePitch)
		{
			{
				// Die corner = origin + index × pitch: origin 0.001, index 3 and pitch 0.005 give
				// 0.016.
				var originAbsoluteLocation = new System.Windows.Point
				{
					X = dieOrigin.X + XIndex * diePitch.X,
					Y = dieOrigin.Y + YIndex * diePitch.Y,
				};
				// Overwrites any absolute X and Y read from the file.
				X = originAbsoluteLocation.X + XRel;
				Y = originAbsoluteLocation.Y + YRel;
			}
		}

		#region Equatable members
		/// <summary>
		/// Compares this object with another.
		/// </summary>
		/// <param name="other">Object to compare.</param>
		/// <returns></returns>
		public bool Equals(Defect other)
		{
			if (DefectId != other.DefectId)										return false;
			if (X != other.X)													return false;
			if (Y != other.Y)													return false;
			if (XRel != other.XRel)												return false;
			if (YRel != other.YRel)												return false;
			if (XIndex != other.XIndex)											return false;
			if (YIndex != other.YIndex)											return false;
			// Sizes are compared with a tolerance, while positions and area must match exactly.
			if (!Utils.AlmostEquals(XSize, other.XSize))						return false;
			if (!Utils.AlmostEquals(YSize, other.YSize))						return false;
			if (DefectArea != other.DefectArea)									return false;
			if (DSize != other.DSize)											return false;
			if (ClassNumber != other.ClassNumber)								return false;
			if (Test != other.Test)												return false;
			if (ImageCount != other.ImageCount)									return false;
			if (DefectDescription != other.DefectDescription)					return false;
			if (!Utils.CompareLists(ImageList, other.ImageList))				return false;
			if (ClusterNumber != other.ClusterNumber)							return false;
			if (ReviewSample != other.ReviewSample)								return false;
			if (RoughBinNumber != other.RoughBinNumber)							return false;
			if (FineBinNumber != other.FineBinNumber)							return false;
			if (SourceImageId != other.SourceImageId)							return false;
			if (SourceSubType != other.SourceSubType)							return false;
			if (TestedWithSigma != other.TestedWithSigma)						return false;

			return true;
		}
		#endregion

		#region Overrides members
		public override bool Equals(object other)
		{
			if (!(other is Defect))
				return false;

			return Equals((Defect) other);
		}

		/// <summary>
		/// Hash code
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// TestedWithSigma is left out, so changing it does not change the hash. XSize and
			// YSize are left out too, as Equals compares them with a tolerance.
			var hashCode = DefectId.GetHashCode() ^ X.GetHashCode()
			^ Y.GetHashCode()
			^ XRel.GetHashCode()
			^ YRel.GetHashCode()
			^ XIndex.GetHashCode()
			^ YIndex.GetHashCode()
			^ DefectArea.GetHashCode()
			^ DSize.GetHashCode()
			^ ClassNumber.GetHashCode()
			^ Test.GetHashCode()
			^ ImageCount.GetHashCode();
			// A description is included only when it is set.
			if (DefectDescription != null)
				hashCode ^= (DefectDescription.GetHashCode());
			if (ImageList != null)
				foreach (ImageSpec item in ImageList)
					hashCode ^= (item.GetHashCode());
			hashCode ^= (ClusterNumber.GetHashCode());
			hashCode ^= (ReviewSample.GetHashCode());
			hashCode ^= (RoughBinNumber.GetHashCode());
			hashCode ^= (FineBinNumber.GetHashCode());
			hashCode ^= (SourceImageId.GetHashCode());
			hashCode ^= (SourceSubType.GetHashCode());

			return hashCode;
		}

		/// <summary>
		/// Positions are shown in µm with one decimal.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				"Defect Id {0,3}: ({1,3},{2,3}) ({3,9:F1},{4,9:F1}) [µm]: {5,4}",
				DefectId,
				XIndex,
				YIndex,
				1000000.0*X,
				1000000.0*Y,
				ClassNumber);
		}

		/// <summary>
		/// Shows the relative position within the die, not the absolute one.
		/// </summary>
		public string ToString(string errorClass)
		{
			return string.Format(
				CultureInfo.InvariantCulture,
				"{0,3}: ({1,9:F1},{2,9:F1} [µm]): {3}",
				DefectId,
				1000000.0 * XRel,
				1000000.0 * YRel,
				errorClass);
		}
		#endregion
	}
}

/*
 * Holds one grabbed image, the images derived from it and the current region of interest for a
 * processing pass, along with match results from a shape-model search. Each HObject setter
 * disposes the object it held and wraps the new value in a fresh HObject. The constructor and the
 * InputRegion setter dispose their temporaries right after passing them to a setter. Setting
 * InputRegion also narrows UnreducedProcessedImage to that region and stores the result as
 * ReducedProcessedImage, so the unreduced image must be set first. Dispose releases the images,
 * the region and the Region of every remembered region.
 */
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WELRORA.Halcon.VersionIndependent;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using System.Linq;
namespace WELRORA.Halcon.PatternRecognition
{
	public sealed class ImageProcessingData : IImageProcessingData, IIndependentImageProcessingData, IDisposable
	{
		private HTuple _foundShapeModelRows;

		private HTuple _foundShapeModelCols;

		private HTuple _foundShapeModelAngles;

		private HTuple _foundShapeModelScores;

		private HTuple _foundShapeModelScales;

		private bool _inputEqualsCurrentRememberedRegion;

		private HObject _grabbedImage;

		private HObject _unreducedProcessedImage;

		private HObject _reducedProcessedImage;

		private HObject _inputRegion;

		private bool _disposed;

		public HObject GrabbedImage
		{
			get
			{
				return _grabbedImage;
			}
			set
			{
				_grabbedImage?.Dispose();
				if (value == null)
				{
					_grabbedImage = null;
				}
				else
				{
					_grabbedImage = new HObject(value);
				}
			}
		}

		public HObject UnreducedProcessedImage
		{
			get
			{
				return _unreducedProcessedImage;
			}
			set
			{
				_unreducedProcessedImage?.Dispose();
				if (value == null)
				{
					_unreducedProcessedImage = null;
				}
				else
				{
					_unreducedProcessedImage = new HObject(value);
				}
			}
		}

		public HObject ReducedProcessedImage
		{
			get
			{
				return _reducedProcessedImage;
			}
			set
			{
				_reducedProcessedImage?.Dispose();
				if (value == null)
				{
					_reducedProcessedImage = null;
				}
				else
				{
					_reducedProcessedImage = new HObject(value);
				}
			}
		}

		public HObject InputRegion
		{
			get
			{
				return _inputRegion;
			}
			set
			{
				_inputRegion?.Dispose();
				if (value == null)
				{
					_inputRegion = null;
				}
				else
				{
					_inputRegion = new HObject(value);
					// If either the region or the unreduced image is empty, no reduction happens
					// and ReducedProcessedImage keeps its previous value.
					if (!IsRegionEmpty(_inputRegion) && !IsRegionEmpty(UnreducedProcessedImage))
					{
						HObject ho_Reducedimage = default(HObject);
						HOperatorSet.ReduceDomain(UnreducedProcessedImage, _inputRegion, out ho_Reducedimage);
						// Assigning through the setter disposes the old reduced image before the
						// new one is stored.
						ReducedProcessedImage = ho_Reducedimage;
						ho_Reducedimage?.Dispose();
					}
				}
				// Any assignment, including null, clears the flag, so a newly set region counts as
				// unremembered until AddCurrentInputRegionToRememberedRegions sets it again.
				_inputEqualsCurrentRememberedRegion = false;
			}
		}

		private IImageProsessingTestOffsets TestOffsets { get; set; }

		public List<MeasurementData> MeasurementData { get; } = new List<MeasurementData>();


		public ENColors RegionColor { get; set; } = ENColors.red;


		public ENColors CircleColor { get; set; } = ENColors.yellow;


		public ENColors LineColor { get; set; } = ENColors.green;


		public List<RememberedRegion> RememberedRegions { get; } = new List<RememberedRegion>();


		public ImageProcessingData(HObject grabbedImage)
		{
			// For a null image, or one that IsRegionEmpty rejects, every field stays null and only
			// a trace line is written.
			if (!IsRegionEmpty(grabbedImage))
			{
				GrabbedImage = grabbedImage;
				UnreducedProcessedImage = grabbedImage;
				ReducedProcessedImage = grabbedImage;
				HOperatorSet.GetImageSize(grabbedImage, out var Width, out var Height);
				// The default region covers the whole image; a 640 by 480 image gives the
				// rectangle from (0,0) to (480,640). It is set after the images so that the
				// InputRegion setter can reduce them.
				HOperatorSet.GenRectangle1(out var ho_Rectangle, 0, 0, Height, Width);
				InputRegion = ho_Rectangle;
				ho_Rectangle?.Dispose();
			}
			else
			{
				Trace.WriteLine("Empty image, possible dispose error");
			}
		}

		internal bool DoesCurrentInputRegionEqualRemeberedRegion()
		{
			return _inputEqualsCurrentRememberedRegion;
		}

		internal void AddCurrentInputRegionToRememberedRegions(string label, Guid guID)
		{
			// An empty region is not stored, and the equality flag is left unchanged.
			if (!IsRegionEmpty(InputRegion))
			{
				RememberedRegion item = new RememberedRegion
				{
					Label = label,
					GuID = guID,
					Region = InputRegion.Clone()
				};
				RememberedRegions.Add(item);
				_inputEqualsCurrentRememberedRegion = true;
			}
		}

		public RememberedRegion GetCurrentlyRememberedRegion()
		{
			if (RememberedRegions == null || RememberedRegions.Count == 0)
			{
				return null;
			}
			// The most recently added entry counts as the current one.
			return RememberedRegions.LastOrDefault();
		}

		public void SetShapeModelResults(HTuple rows, HTuple cols, HTuple angles, HTuple scores, HTuple scales)
		{
			// The tuples are stored as given, with no check that their lengths match.
			_foundShapeModelRows = rows;
			_foundShapeModelCols = cols;
			_foundShapeModelAngles = angles;
			_foundShapeModelScores = scores;
			_foundShapeModelScales = scales;
		}

		public void GetShapeModelResults(out HTuple rows, out HTuple cols, out HTuple angles, out HTuple scores, out HTuple scales)
		{
			rows = _foundShapeModelRows;
			cols = _foundShapeModelCols;
			angles = _foundShapeModelAngles;
			scores = _foundShapeModelScores;
			scales = _foundShapeModelScales;
		}

		public bool IsRegionEmpty(HObject region)
		{
			return IsRegionEmptyCheck(region);
		}

		public static bool IsRegionEmptyCheck(HObject region)
		{
			if (region == null)
			{
				return true;
			}
			HTuple area;
			try
			{
				// The last output of DiameterRegion, the diameter, goes into area. When region
				// holds several regions, their diameters are summed below, so the region counts as
				// empty only when every diameter is zero or less.
				HOperatorSet.DiameterRegion(region, out var _, out var _, out var _, out var _, out area);
			}
			catch (HOperatorException ex)
			{
				// A HALCON operator failure is reported and the region is treated as empty, not
				// rethrown.
				Utils.HandleExpectedException(ex, false, false);
				return true;
			}
			catch (Exception ex2)
			{
				// Any other exception is also reported and treated as empty.
				Utils.HandleException(ex2, false);
				return true;
			}
			if (area == null || area.TupleLength() == 0)
			{
				return true;
			}
			if (area.TupleSum() <= 0)
			{
				return true;
			}
			return false;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing after the first.
			if (!_disposed)
			{
				if (disposing)
				{
					_grabbedImage?.Dispose();
					_grabbedImage = null;
					_unreducedProcessedImage?.Dispose();
					_unreducedProcessedImage = null;
					_reducedProcessedImage?.Dispose();
					_reducedProcessedImage = null;
					_inputRegion?.Dispose();
					_inputRegion = null;
					if (RememberedRegions != null)
					{
						foreach (RememberedRegion rememberedRegion in RememberedRegions)
						{
							(rememberedRegion.Region as HObject)?.Dispose();
						}
						RememberedRegions.Clear();
					}
				}
				_disposed = true;
			}
		}
	}
}

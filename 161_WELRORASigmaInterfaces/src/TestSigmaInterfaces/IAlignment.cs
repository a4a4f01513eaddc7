/*
 * Declares IAlignment, a MEF-exported contract exposing a read-only best focus value and X and Y
 * alignment offsets as doubles.
 */
using WELRORA.AutoFocus.Models;
using System.ComponentModel.Composition;
using System.Windows;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.SigmaModels;
using WELRORA.UtilsManaged;

namespace TestSigmaInterfaces
{
	[InheritedExport(typeof(IAlignment))]
	public interface IAlignment
	{
		double BestFocus { get; }
		double AlignmentOffsetX { get; }
		double AlignmentOffsetY { get; }
	}
}

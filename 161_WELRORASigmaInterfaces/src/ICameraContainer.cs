/*
 * MEF exports every implementer as ICameraContainer; each one returns its cameras as a list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;


namespace WELRORA.SigmaInterfaces
{
	[InheritedExport(typeof(ICameraContainer))]
	public interface ICameraContainer
	{
		List<ICameraApi> GetAllCameras();
	}
}

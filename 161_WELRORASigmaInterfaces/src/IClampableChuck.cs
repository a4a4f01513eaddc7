/*
 * A workholder that clamps or releases on request and accepts cancellation; MEF exports each
 * implementer.
 */
using System.ComponentModel.Composition;
using System.Threading;


namespace WELRORA.SigmaInterfaces
{
	[InheritedExport]
	public interface IClampableChuck : IWorkholder
	{
		void Clamp(bool clamp, CancellationToken cancellationToken);
	}
}

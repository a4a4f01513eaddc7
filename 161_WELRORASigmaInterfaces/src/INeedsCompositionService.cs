using System.ComponentModel.Composition;


namespace WELRORA.SigmaInterfaces
{
	/// <summary>
	/// For parts that need an ICompositionService handed to them, not obtained by import.
	/// </summary>
	public interface INeedsCompositionService
	{
		/// <summary> Give access to the CompositionService. </summary> Needed to get references to Adorners.
		void SetCompositionService(ICompositionService compositionService);
	}
}

using WELRORA.SigmaInterfaces;

namespace WELRORA.WaferTable
{
   /// <summary>
   /// Implemented by tables that have a manual handle whose position is reported on a digital
   /// input.
   /// </summary>
   public interface IHasWaferHandle
   {
      /// <summary>
      /// Filters ON if the work holder is in a position from where a wafer loader can move out without collision
      /// </summary>
      IDigitalInput WaferHandleSafeInv { get; }
   }
}

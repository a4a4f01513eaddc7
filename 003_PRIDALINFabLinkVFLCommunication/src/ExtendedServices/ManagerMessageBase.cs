/*
 * Holds Message and RequestName; the protected constructor allows creation only through
 * subclasses.
 */
namespace PRIDALIN.FabLink.VFLCommunication.ExtendedServices {
   public class ManagerMessageBase {
      protected ManagerMessageBase() {
      }
      public string Message { get; set; }
      public string RequestName { get; set; }
   }
}

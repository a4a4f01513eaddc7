/*
 * Inherits Message and RequestName unchanged and can be created directly.
 */
namespace PRIDALIN.FabLink.VFLCommunication.ExtendedServices {
   public class JobManagerToToolMessage : ManagerMessageBase {
   }
}

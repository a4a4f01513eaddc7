/*
 * Declares the callback signature used to notify subscribers that network status changed.
 */
namespace WELRORA.UtilsManaged
{
  public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedArgs e);
}

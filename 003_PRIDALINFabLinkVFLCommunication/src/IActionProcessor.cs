/*
 * Accepts items via Enqueue; contravariance lets a base-type processor accept derived items.
 */
namespace PRIDALIN.FabLink.VFLCommunication {
  internal interface IActionProcessor<in T> {
    void Enqueue(T item);
  }
}

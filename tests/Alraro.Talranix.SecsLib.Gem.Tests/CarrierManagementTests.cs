/*
 * Places carrier CARRIER-A on load port 1, then reports a read ID of CARRIER-B and a slot map of
 * 25 correctly occupied slots through the service's equipment interface. It checks that both the
 * carrier ID status and the slot map status of that port's carrier are then WaitingForHost.
 */
using System.Linq;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.CarrierManagement;
using Xunit;

namespace Alraro.Talranix.SecsLib.Gem.Tests
{
    public class CarrierManagementTests
    {
        [Fact]
        public void A_carrier_id_or_slot_map_read_that_differs_from_the_expected_one_waits_for_the_host()
        {
            var service = new CarrierManagementService();
            try
            {
                LoadPort port = service.CreateLoadPort(1);
                var equipment = (ICarrierEquipmentAccess)service;
                equipment.CarrierPlaced(1, "CARRIER-A");

                equipment.CarrierIDRead(1, "CARRIER-B");
                equipment.SlotMapRead(1, Enumerable.Repeat(SlotStatus.CorrectlyOccupied, 25).ToArray());

                Assert.Equal(CarrierIDStatus.WaitingForHost, port.Carrier.CarrierIDStatus);
                Assert.Equal(CarrierSlotMapStatus.WaitingForHost, port.Carrier.SlotMapStatus);
            }
            finally
            {
                // Being in finally, this releases the service even when an assertion fails, and it
                // does so before the log manager is shut down.
                service.Dispose();
                // Its writer thread is a foreground thread.
                LogManager.GetInstance().Dispose();
            }
        }
    }
}

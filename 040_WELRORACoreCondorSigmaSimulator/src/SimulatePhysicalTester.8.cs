/*
 * Adds the force-related members to the partial tester simulator. Incoming force configuration
 * data is wrapped as a command, and if its function ID carries the force bits, the client maps it
 * to a force function: None is ignored and anything else raises an exception. Flag queries and
 * force limiting are passed straight to the client, while the null-value, overload-detection and
 * flush calls do nothing here.
 */
using System;
using WELRORA.TesterInterface;
namespace WELRORA.CoreCondorSigmaSimulator
{
    public partial class SimulatePhysicalTester
    {
        /// <summary>
        /// Condor/sigma part
        /// </summary>
        /// <param name="data"></param>
        void parseForceConfiguration(byte[] data)
        {
            CommandSendDataSimulation command = new CommandSendDataSimulation(data);

            // Function IDs without any force bit skip the whole block, so non-force data passes
            // through without effect.
            if ((command.FunctionID & (int)WELRORA.TesterInterface.FuncIDSets.Forces) != 0)
            {
                
                uint iFuncTemp;
                // The client turns the raw function ID into a force-specific ID, and only that
                // mapped ID is switched on below.
                client.GetForceFuncID(command.FunctionID, out iFuncTemp);
                FuncIDForces iFunc = (FuncIDForces)iFuncTemp;

                switch (iFunc)
                {
                    case FuncIDForces.None:
                        // just ignore: no of this function id
                        break;
                    // ForceFunctions falls through to default and throws, as does any value not
                    // listed, so only None is accepted.
                    case FuncIDForces.ForceFunctions:
                    default:
                        throw new ApplicationException("TestHardware.Implementation.parseForceConfiguration: no such function or not implemented yet");                        
                }
            }
        }

        public uint GetForceActiveFlags(uint activeDataItems)
        {
            return client.GetForceActiveFlags(activeDataItems);
        }

        public void GetActiveFlagsMapping(uint FuncID, out uint No_items, out byte[] ActiveFlags)
        {
            client.GetActiveFlagsMapping(FuncID, out No_items, out ActiveFlags);
        }

        public void ForceSensorSetNullValue(EnumADCChannels channel, double referenceValue)
        {
            // Do nothing for Condor or Sigma currently
        }

        public void ForceSensorOverloadDetection(EnumADCChannels channel, uint value, int lower_limit, int higher_limit)
        {
            // Do nothing for Condor or Sigma currently
        }

        public void ForceMeasurementUnitForceLimiting(uint limit, uint protectionLimit)
        {
            client.ForceMeasurementUnitForceLimiting(limit, protectionLimit);
        }

        public void ForceFlushForceMeasurements()
        {
            // CubeX-specific --> maybe we must do nothing or implement to test motion functionality
        }
    }
}

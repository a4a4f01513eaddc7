/*
 * Builds the byte frames sent to the touchdown sensor. AssembleCommand starts with the command
 * name. For SW and SR it adds the instance number, then any data number, and for SW a signed
 * value, all separated by commas, and ends the frame with carriage return and line feed.
 * AssembleTestCommand returns a fixed SR frame holding the instance number and a trailing comma.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.UtilsManaged;

namespace WELRORA.Keyence.TouchdownPositionSensor.HelperClasses
{
    internal static class CommunicationCommandHelper
    {
        internal static byte[] AssembleCommand(KeyenceCommandEnum cmd, KeyenceDataNumberEnum dataNumber, double dataValue)
        {
            List<byte> lstCommand = new List<byte>(Encoding.ASCII.GetBytes(cmd.ToString()));

            // Only SW and SR carry the instance number, so a frame such as MS with data number
            // None comes out as just "MS" followed by CR LF.
            if ((cmd == KeyenceCommandEnum.SW) || (cmd == KeyenceCommandEnum.SR))
            {
                lstCommand.Add(Convert.ToByte(','));

                byte[] bytesInstanceNumber = Encoding.ASCII.GetBytes(CommunicationConstantsHelper.KEYENCE_INSTANCE_NUMBER);
                lstCommand.AddRange(bytesInstanceNumber);
            }

            // None means the command takes no data-number field, so no comma is written either.
            if (dataNumber != KeyenceDataNumberEnum.None)
            {
                lstCommand.Add(Convert.ToByte(','));
                byte[] bytesDataNumber = Encoding.ASCII.GetBytes(CommunicationProtocolHelper.KeyenceDataNumberEnumToString(dataNumber));
                lstCommand.AddRange(bytesDataNumber);
            }

            // Only SW sends a value; for SR and other commands dataValue is ignored.
            if (cmd == KeyenceCommandEnum.SW)
            {
	            lstCommand.Add(Convert.ToByte(','));
	            double dataValueToSent = dataValue;

				// Only the high setting is converted from meters into device units; other data
				// numbers send dataValue as given, for example 1 for the preset request.
				if (dataNumber == KeyenceDataNumberEnum.Bank0_HighSetting)
				{
					dataValueToSent = CommunicationProtocolHelper.MetersToInternalUnits(dataValue);
				}

				// Math.Round with no mode rounds halves to even, so 2.5 becomes 2 and 3.5 becomes
				// 4.
				int dataValueRounded = (int)Math.Round(dataValueToSent);

	            // The custom format pads to nine digits with an explicit sign, for example 1234
	            // becomes "+000001234", -5 becomes "-000000005", and zero uses the first section,
	            // "+000000000".
	            string dataValueAsString = string.Format(CultureInfo.InvariantCulture, string.Format("{0:+000000000;-000000000}", dataValueRounded));
	            byte[] bytesDataValue = Encoding.ASCII.GetBytes(dataValueAsString);
	            lstCommand.AddRange(bytesDataValue);
			}

            // An empty list gets no terminator and returns an empty array, which SendCommand then
            // skips.
            if (lstCommand.Count > 0)
            {
	            Trace.WriteLine(Utils.Timestamp + " > CommunicationCommandHelper sending: " + Encoding.UTF8.GetString(lstCommand.ToArray(),0,lstCommand.Count));

				// This line must come after the Trace statement above, obviously.        
				lstCommand.Add(CommunicationConstantsHelper.KEYENCE_CARRIAGE_RETURN); // '\r'
                lstCommand.Add(CommunicationConstantsHelper.KEYENCE_LINEFEED); // '\n'
            }

            return lstCommand.ToArray();
        }

        internal static byte[] AssembleTestCommand()
        {
            string strCommand = "SR," + CommunicationConstantsHelper.KEYENCE_INSTANCE_NUMBER + ",";
            byte[] bytesCommand = Encoding.ASCII.GetBytes(strCommand);

            List<byte> lstCommand = new List<byte>(bytesCommand);
            lstCommand.Add(CommunicationConstantsHelper.KEYENCE_CARRIAGE_RETURN); // '\r'
            lstCommand.Add(CommunicationConstantsHelper.KEYENCE_LINEFEED); // '\n'

            return lstCommand.ToArray();
        }
    }
}

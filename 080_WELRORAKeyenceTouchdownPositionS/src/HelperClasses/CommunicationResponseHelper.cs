/*
 * Turns raw sensor replies into updates on a GT2PositionSensor model. HandleResponse decodes the
 * bytes as ASCII, keeps the full text in LastResponse, and splits it into CRLF-terminated lines.
 * Parse then dispatches each line on its first comma-separated token. Measurement and setting-read
 * replies fill position, touchdown, type or version fields, errors and unknown replies fill
 * LastErrorCode and LastError, and ModelDataChanged marks when the model was touched.
 */
using System;
using System.Diagnostics;
using System.Text;
using WELRORA.Keyence.TouchdownPositionSensor.Models;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Keyence.TouchdownPositionSensor.HelperClasses
{
    internal static class CommunicationResponseHelper
    {
        /// <summary>
        /// Returns true if at least one line parsed successfully. A batch containing one good line
        /// and one error line still counts as success.
        /// </summary>
        public static bool HandleResponse(byte[] bytes, ref GT2PositionSensor _positionSensor)
        {
            _positionSensor.LastResponse = Encoding.ASCII.GetString(bytes);
            // A reply ending in CRLF leaves an empty last element, which the blank check below
            // skips.
            string[] responseList = _positionSensor.LastResponse.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            bool messageParsedSuccessfully = false;

            foreach (string response in responseList)
            {
                if (!string.IsNullOrEmpty(response) && !string.IsNullOrWhiteSpace(response))
                {
                    Trace.WriteLine($"{Utils.Timestamp} < {nameof(CommunicationResponseHelper)} received: {response}");

                    // The OR-assignment still parses every line after a success, so later lines
                    // can overwrite fields set by earlier ones.
                    messageParsedSuccessfully |= Parse(response, _positionSensor);
                }
            }

            return messageParsedSuccessfully;
        }

        private static bool Parse(string receiveString, GT2PositionSensor _positionSensor)
        {
            string[] tokens = receiveString.Split(',');

            if (tokens.Length == 0)
            {
                return false;
            }

            // An error reply always returns false. The third token is parsed as an integer and
            // cast to KeyenceCommandErrorCode, and the model is only updated when that token
            // exists.
            if (tokens[0] == KeyenceCommandResponseEnum.ER.ToString())
            {
                if (tokens.Length >= 3)
                {
                    _positionSensor.LastErrorCode = (KeyenceCommandErrorCode)int.Parse(tokens[2]);
                    _positionSensor.LastError = tokens[2];
                    _positionSensor.ModelDataChanged = true;
                }

                return false;
            }

            bool receiveStringProcessingSuccess = false;

            if (tokens[0] == KeyenceCommandEnum.MS.ToString())
            {
                // Example: "MS,00,25000" gives a third token of 25000, which becomes
                // CurrentPosition 0.0025 m.
                if (tokens.Length >= 3 && int.TryParse(tokens[2], out int position))
                {
                    _positionSensor.CurrentPosition = CommunicationProtocolHelper.InternalUnitsToMeters(position);
                    receiveStringProcessingSuccess = true;
                }
                else
                {
                    _positionSensor.LastErrorCode = KeyenceCommandErrorCode.UnexpectedResponse;
                    _positionSensor.LastError = receiveString;
                }

                // The changed flag is set on both paths, so listeners also see a malformed
                // measurement.
                _positionSensor.ModelDataChanged = true;
            }
            else if (tokens[0] == KeyenceCommandEnum.SR.ToString())
            {
                // A read reply with fewer than four tokens changes nothing and returns false. The
                // third token selects the setting and the fourth carries its value.
                if (tokens.Length >= 4)
                {
                    if (tokens[2] == CommunicationProtocolHelper.KeyenceDataNumberEnumToString(KeyenceDataNumberEnum.ProductName))
                    {
                        _positionSensor.UnitType = tokens[3];
                    }
                    else if (tokens[2] == CommunicationProtocolHelper.KeyenceDataNumberEnumToString(KeyenceDataNumberEnum.SeriesVersion))
                    {
                        _positionSensor.UnitVersion = tokens[3];
                    }
                    else if (tokens[2] == CommunicationProtocolHelper.KeyenceDataNumberEnumToString(KeyenceDataNumberEnum.Bank0_HighSetting))
                    {
                        if (int.TryParse(tokens[3], out int bank0_HighSetting))
                        {
                            // A non-integer value is ignored silently, but the branch still
                            // reports success.
                            _positionSensor.CurrentTouchdownPosition = CommunicationProtocolHelper.InternalUnitsToMeters(bank0_HighSetting);
                        }
                    }
                    else
                    {
                        // An unrecognised data number is recorded as UnexpectedResponse, yet the
                        // reply is still counted as processed.
                        _positionSensor.LastErrorCode = KeyenceCommandErrorCode.UnexpectedResponse;
                        _positionSensor.LastError = receiveString;
                    }

                    receiveStringProcessingSuccess = true;
                    _positionSensor.ModelDataChanged = true;
                }
            }
            else if (tokens[0] == KeyenceCommandEnum.SW.ToString())
            {
                // A write acknowledgement needs no model update and does not set ModelDataChanged.
                receiveStringProcessingSuccess = true;
            }
            else
            {
                _positionSensor.LastErrorCode = KeyenceCommandErrorCode.UnexpectedResponse;
                _positionSensor.LastError = receiveString;
                _positionSensor.ModelDataChanged = true;
                // Only replies with an unknown leading token are also escalated through
                // Utils.ReportError.
                Utils.ReportError(new SigmaInterfaceException($"{Utils45.GetNameOfCallingFunction()}: Received unexpected response: {receiveString}.", SigmaInterfaceApplicationErrors.UnhandledTouchdownSensorResponse));
            }

            return receiveStringProcessingSuccess;
        }
    }
}

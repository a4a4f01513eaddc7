/*
 * Controls the camera's digital I/O lines through GenICam nodes, with pin numbers mapped to line
 * and user-output names. Initialize must run first: when the IOSelector node exists and is
 * writable it stores the line list and switches every line it can into Output mode. SetOutput and
 * GetOutput each reselect the line, because IOSelector is one selector shared by the line nodes,
 * then return early unless the line is an output, point it at its user output and write or read
 * that output's value.
 */
using peak.core.nodes;
using peak.core;
using System.Linq;
using System;
using WELRORA.NuGet.GenICam;

namespace WELRORA.CameraService.GenICam.Peak.Services
{
    internal class GenICamPeakGpioService : IGenICamPeakGpioService
    {
        NodeMap _genICamNodeMap;
        bool _isIoFeatureAvailable;
        /// <summary>
        /// Filled only when the I/O feature is available; GetLineFromPin uses its count as the
        /// valid pin range.
        /// </summary>
        EnumerationEntryNodeCollection _availableLines;

        public void Initialize(NodeMap genICamNodeMap)
        {
            _genICamNodeMap = genICamNodeMap;
            _isIoFeatureAvailable = IsIoFeatureAvailable();

            if (_isIoFeatureAvailable)
            {
                InitializeIo();
            }
        }

        private void InitializeIo()
        {
            _availableLines = _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.IOSelector.ToString()).Entries();

            foreach (var line in _availableLines)
            {
                ConfigureSingleIo(line.SymbolicValue());
            }
        }

        /// <summary>
        /// Lines whose LineMode is not writable keep their mode, and Output is set only where that
        /// entry exists and is writable.
        /// </summary>
        private void ConfigureSingleIo(string line)
        {
            _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.IOSelector.ToString()).SetCurrentEntry(line);
            var lineMode = _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.LineMode.ToString());
            if (lineMode.AccessStatus() != NodeAccessStatus.ReadWrite)
                return;

            var output = lineMode.Entries().FirstOrDefault(e => e.SymbolicValue().Equals("Output"));
            if (output != null && output.AccessStatus() == NodeAccessStatus.ReadWrite)
                lineMode.SetCurrentEntry("Output");
        }

        private bool IsIoFeatureAvailable()
        {
            if (!_genICamNodeMap.HasNode(GenICamParameterId.IOSelector.ToString()))
            {
                return false;
            }

            if (_genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.IOSelector.ToString()).AccessStatus() != NodeAccessStatus.ReadWrite)
            {
                return false;
            }

            return true;
        }

        public void SetOutput(int pin, bool value)
        {
            string line = GetLineFromPin(pin);
            _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.IOSelector.ToString()).SetCurrentEntry(line);

            // skip if selected line IO is not output
            if (!IsOutputLine())
                return;

            SetLineSource();

            _genICamNodeMap.FindNode<BooleanNode>(GenICamParameterId.UserOutputValue.ToString()).SetValue(value);
        }

        public bool GetOutput(int pin)
        {
            string line = GetLineFromPin(pin);
            _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.IOSelector.ToString()).SetCurrentEntry(line);

            // skip if selected line IO is not output
            if (!IsOutputLine())
                return false;

            // Reading also sets LineSource, so GetOutput leaves the line driven by its user
            // output.
            SetLineSource();

            return _genICamNodeMap.FindNode<BooleanNode>(GenICamParameterId.UserOutputValue.ToString()).Value();
        }

        private bool IsOutputLine()
        {
            return _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.LineMode.ToString()).CurrentEntry().SymbolicValue() == "Output";
        }

        private void SetLineSource()
        {
            // Each output line is driven from its own user output, matching the pin index of the
            // selected line.
            var selectedLine = _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.IOSelector.ToString()).CurrentEntry().SymbolicValue();
            // The number after "Line" minus 2 gives the user output, for example "Line2" maps to
            // "UserOutput0" and "Line3" to "UserOutput1".
            var userOutput = $"UserOutput{int.Parse(selectedLine.Substring(4)) - 2}";
            _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.LineSource.ToString()).SetCurrentEntry(userOutput);
            _genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.UserOutputSelector.ToString()).SetCurrentEntry(userOutput);
        }

        /// <summary>
        /// Pin 0 maps to "Line2" and pin 1 to "Line3"; a pin below zero or not below the number of
        /// lines gives an empty name.
        /// </summary>
        private string GetLineFromPin(int pin)
        {
            if (pin < 0 || pin >= _availableLines.Count)
            {
                return "";
            }

            return $"Line{pin + 2}";
        }
    }
}

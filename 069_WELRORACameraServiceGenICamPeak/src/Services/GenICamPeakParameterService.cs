/*
 * Turns the nodes of a camera's GenICam node map, read through the peak.core API, into
 * GenICamParameter objects and writes values back to those nodes. GetAllParameters builds the
 * parameter list once and caches it in _parameters. GetParameter and SetParameterValue fill that
 * cache when it is empty and refuse any name it lacks, but still read or write the live node map.
 * GainB, GainGb and GainGr have no node of their own: they go through the single Gain node after
 * GainSelector is switched to a matching entry, under _gainLock. Initialize must run before
 * anything that logs, and SetCameraId before the first read if sensor size is to be replaced by
 * the computed effective resolution.
 */
using peak.core;
using peak.core.nodes;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.NuGet.GenICam;
using WELRORA.NuGet.MainLogger.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELRORA.CameraService.GenICam.Peak.Services
{
    internal class GenICamPeakParameterService : IGenICamPeakParameterService
    {
        #region Private Member

        /// <summary>
        /// A node whose name ends with any of these suffixes is left out of the parameter list; the
        /// match is a case-sensitive EndsWith, so "converter" and "Converter" are treated
        /// differently.
        /// </summary>
        private readonly List<string> _skippableParametersEnds = new List<string>
        {
            "ConvertTo", "ConvertFrom", "Func", "Reg", "converter", "_ctrl",
        };

        /// <summary>
        /// Maps a node name to the name of the category node that lists it. It is filled as
        /// category nodes are visited, so a parameter created before its category has been seen
        /// falls back to MiscellaneousCategory.
        /// </summary>
        private readonly Dictionary<string, string> _parameterCategoryMap = 
            new Dictionary<string, string>();

        /// <summary>
        /// Held while GainSelector is switched and the Gain node is read or written, so another
        /// call on this instance cannot change the selector in between and touch the wrong gain
        /// channel.
        /// </summary>
        private object _gainLock = new object();

        /// <summary>
        /// Maps each gain parameter name to the GainSelector entry it asks for first;
        /// GetSupportedGainType then swaps in an entry the camera actually offers.
        /// </summary>
        private readonly Dictionary<string, GainType> _gainMap = 
            new Dictionary<string, GainType>
            {
                {GenICamParameterId.Gain.ToString(), GainType.AllAnalog},
                {GenICamParameterId.GainB.ToString(), GainType.AllBlueAnalog},
                {GenICamParameterId.GainGb.ToString(), GainType.AllGreenAnalog},
                {GenICamParameterId.GainGr.ToString(), GainType.AllRedAnalog},
            };

        /// <summary>
        /// Parameter ids that are reported and set through the shared Gain node rather than through
        /// a node of their own name.
        /// </summary>
        private readonly List<GenICamParameterId> _whiteBalanceParameters = new List<GenICamParameterId>
        {
            GenICamParameterId.GainB,
            GenICamParameterId.GainGb,
            GenICamParameterId.GainGr,
        };

        /// <summary>
        /// Cache built by the first GetAllParameters call; once set, it is returned as is, even for
        /// a different node map.
        /// </summary>
        private List<GenICamParameter> _parameters;
        private const string MiscellaneousCategory = "Miscellaneous";

        #endregion

        #region Public

        /// <summary>
        /// Must run before a failed set or the resolution log, since both dereference _logger.
        /// </summary>
        public void Initialize(IMainLoggerInterceptor logger)
        {
            _logger = logger;
        }

        public void SetCameraId(string cameraId)
        {
            _cameraId = cameraId;
        }

        /// <summary>
        /// When true, SetParameterValue returns false for FileOperationSelector without touching
        /// the node map.
        /// </summary>
        public void SkipSetFileOperationSelector(bool skip)
        {
            _skipSetFileOperationSelector = skip;
        }

        /// <summary>
        /// Returns null for a null map. The first pass covers every node in the order Nodes()
        /// yields them. The second pass adds the white-balance ids, which re-read the Gain node
        /// under their own names. Nodes for which GetParameterWithoutCheck returns null are
        /// dropped.
        /// </summary>
        public IEnumerable<GenICamParameter> GetAllParameters(NodeMap genICamNodeMap)
        {
            if (genICamNodeMap == null) return null;

            // Later calls return the cached list without rereading any values; GetParameter gives
            // a fresh read of a single value.
            if (_parameters != null) return _parameters;
            
            _parameters = new List<GenICamParameter>();

            var nodes = genICamNodeMap.Nodes();
            foreach (var node in nodes)
            {
                var parameter = GetParameterWithoutCheck(genICamNodeMap, node.Name());
                if (parameter != null)
                {
                    _parameters.Add(parameter);
                }
            }

            foreach (var parameterId in _whiteBalanceParameters)
            {
                var parameter = GetParameterWithoutCheck(genICamNodeMap, parameterId.ToString());
                if (parameter != null)
                {
                    _parameters.Add(parameter);
                }
            }

            return _parameters;
        }

        /// <summary>
        /// Builds one parameter from the live node, or returns null if the node is invisible,
        /// unavailable, unimplemented, has a skippable suffix or has an unhandled type. The result
        /// keeps the requested name, so GainB comes back named GainB although it was read from
        /// Gain.
        /// </summary>
        private GenICamParameter GetParameterWithoutCheck(NodeMap genICamNodeMap, string name)
        {
            
            var originalName = name;

            // The effective resolution is worked out once, on the first call after a camera id is
            // set. Without an id both values stay 0, and the SensorWidth and SensorHeight
            // parameters then report 0.
            if (!string.IsNullOrEmpty(_cameraId))
            {
                if (_maxEffectiveWidth == 0 || _maxEffectiveHeight == 0)
                {
                    var sensorWidthParameter = genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.SensorWidth.ToString());
                    var sensorHeightParameter = genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.SensorHeight.ToString());

                    FindEffectiveResolution(sensorWidthParameter.Value(), sensorHeightParameter.Value(), out _maxEffectiveWidth, out _maxEffectiveHeight);
                    _logger.Logger.Information($"Camera '{_cameraId}' set max effective resolution to {_maxEffectiveWidth}x{_maxEffectiveHeight}");
                }
            }

            // White-balance names have no node and are read through Gain. originalName keeps the
            // requested name for the gain map lookup and for the result.
            if (_whiteBalanceParameters.Select(e => e.ToString()).Contains(name))
            {
                name = GenICamParameterId.Gain.ToString();
            }

            var node = genICamNodeMap.FindNode(name);
            if (node.Visibility() == NodeVisibility.Invisible)
            {
                return null;
            }

            if (node.AccessStatus() == NodeAccessStatus.NotAvailable ||
                node.AccessStatus() == NodeAccessStatus.NotImplemented)
            {
                return null;
            }

            // Checked against the real node name, so a white-balance alias is tested as Gain.
            if (_skippableParametersEnds.Exists(s => node.Name().EndsWith(s)))
            {
                return null;
            }

            var type = (GenICamParameterType)node.Type();

            // A category yields no parameter itself, but it records itself as the category of each
            // of its direct sub nodes for later CreateParameter* calls.
            if (type == GenICamParameterType.Category)
            {
                var categoryNode = genICamNodeMap.FindNode<CategoryNode>(name);
                var subNodeList = categoryNode.SubNodes();
                foreach (Node subNode in subNodeList)
                {
                    _parameterCategoryMap[subNode.Name()] = categoryNode.Name();
                }
            }

            // Only Int, Float, Boolean, String and Enum become parameters; any other type,
            // Category included, leaves this null.
            GenICamParameter parameter = null;

            if (type == GenICamParameterType.Int)
            {
                parameter = CreateParameterInt(genICamNodeMap, node);
            }
            else if (type == GenICamParameterType.Float)
            {
                // Gain is read only after GainSelector points at the channel for originalName; for
                // example, GainB selects AllBlueAnalog or the closest entry the camera offers.
                if (node.Name() == GenICamParameterId.Gain.ToString())
                {
                    lock (_gainLock)
                    {
                        var optName = GetSupportedGainType(genICamNodeMap, _gainMap[originalName]).ToString();
                        var enumeration = genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.GainSelector.ToString());
                        enumeration.SetCurrentEntry(optName);

                        parameter = CreateParameterDouble(genICamNodeMap, node).GetSpecific<double>();
                    }
                }
                else
                {
                    var tp = CreateParameterDouble(genICamNodeMap, node).GetSpecific<double>();
                    // PixelClock also gets a list of discrete choices; see GetPixelClockValues.
                    if (name == GenICamParameterId.PixelClock.ToString())
                    {
                        tp.Values = GetPixelClockValues(tp.Range);
                    }

                    parameter = tp;
                }
            }
            else if (type == GenICamParameterType.Boolean)
            {
                parameter = CreateParameterBoolean(genICamNodeMap, node);
            }
            else if (type == GenICamParameterType.String)
            {
                parameter = CreateParameterString(genICamNodeMap, node);
            }
            else if (type == GenICamParameterType.Enum)
            {
                parameter = CreateParameterEnum(genICamNodeMap, node);
            }
            if (parameter != null)
            {
                parameter.Name = originalName;
            }

            return parameter;
        }

        /// <summary>
        /// Returns null unless name is in the cached list. If it is, the value is read anew from
        /// the map rather than taken from the cache.
        /// </summary>
        public GenICamParameter GetParameter(NodeMap genICamNodeMap, string name)
        {
            if (genICamNodeMap == null) return null;
            if (_parameters == null)
            {
                GetAllParameters(genICamNodeMap);
            }

            return _parameters.Select(p => p.Name).Contains(name) ?
                GetParameterWithoutCheck(genICamNodeMap, name) : null;
        }

        /// <summary>
        /// Reads the value, range and metadata of an integer node. With access None, every number
        /// is 0 instead of being read from the device.
        /// </summary>
        private GenICamParameter CreateParameterInt(NodeMap genICamNodeMap, Node node)
        {
            var accessType = (GenICamAccessType)node.AccessStatus();
            var genICamParameterInt = genICamNodeMap.FindNode<IntegerNode>(node.Name());
            var parameter = new GenICamParameter<long>
            {
                Name = node.Name(),
                Value = accessType == GenICamAccessType.None ? 0 : genICamParameterInt.Value(),
                Access = accessType,
                Category = _parameterCategoryMap.ContainsKey(node.Name()) ? _parameterCategoryMap[node.Name()] : MiscellaneousCategory,
                Description = node.Description(),
                DisplayName = node.DisplayName(),
                IsStreamable = node.IsStreamable(),
                Visibility = (GenICamVisibility)node.Visibility(),
				GenICamParameterType = GenICamParameterType.Int,
                Range = new GenICamRange<long>
                {
                    Minimum = accessType == GenICamAccessType.None ? 0 : genICamParameterInt.Minimum(),
                    Maximum = accessType == GenICamAccessType.None ? 0 : genICamParameterInt.Maximum(),
                    StepSize = accessType == GenICamAccessType.None ? 0 : genICamParameterInt.Increment(),
                    Current = accessType == GenICamAccessType.None ? 0 : genICamParameterInt.Value(),
                }
            };

            // SensorWidth and SensorHeight report the effective resolution from
            // FindEffectiveResolution instead of the device value, while Minimum and Maximum still
            // come from the node.
            if (node.Name() == GenICamParameterId.SensorWidth.ToString())
            {
                parameter.Value = _maxEffectiveWidth;
                parameter.Range.Current = parameter.Value;
            }
            if (node.Name() == GenICamParameterId.SensorHeight.ToString())
            {
                parameter.Value = _maxEffectiveHeight;
                parameter.Range.Current = parameter.Value;
            }

            return parameter;
        }


        /// <summary>
        /// Float counterpart of CreateParameterInt. When the node has no constant increment, a step
        /// size of 0.1 is reported instead.
        /// </summary>
        private GenICamParameter CreateParameterDouble(NodeMap genICamNodeMap, Node node)
        {
            var accessType = (GenICamAccessType)node.AccessStatus();
            var genICamParameterDouble = genICamNodeMap.FindNode<FloatNode>(node.Name());
            var parameter = new GenICamParameter<double>
            {
                Name = node.Name(),
                Value = accessType == GenICamAccessType.None ? 0 : genICamParameterDouble.Value(),
                Access = accessType,
                Category = _parameterCategoryMap.ContainsKey(node.Name()) ? _parameterCategoryMap[node.Name()] : MiscellaneousCategory,
                Description = node.Description(),
                DisplayName = node.DisplayName(),
                IsStreamable = node.IsStreamable(),
                Visibility = (GenICamVisibility)node.Visibility(),
				GenICamParameterType = GenICamParameterType.Float,
                Range = new GenICamRange<double>
                {
                    Minimum = accessType == GenICamAccessType.None ? 0 : genICamParameterDouble.Minimum(),
                    Maximum = accessType == GenICamAccessType.None ? 0 : genICamParameterDouble.Maximum(),
                    StepSize = accessType == GenICamAccessType.None ? 0 :
                        (genICamParameterDouble.HasConstantIncrement() ? genICamParameterDouble.Increment() : 0.1),
                    Current = accessType == GenICamAccessType.None ? 0 : genICamParameterDouble.Value(),
                }
            };
            return parameter;
        }

        /// <summary>
        /// Boolean nodes carry only a value and metadata, with no range; access None gives false.
        /// </summary>
        private GenICamParameter CreateParameterBoolean(NodeMap genICamNodeMap, Node node)
        {
            var accessType = (GenICamAccessType)node.AccessStatus();
            var genICamParameterBoolean = genICamNodeMap.FindNode<BooleanNode>(node.Name());
            var parameter = new GenICamParameter<bool>
            {
                Name = node.Name(),
                Value = accessType == GenICamAccessType.None ? false : genICamParameterBoolean.Value(),
                Access = accessType,
                Category = _parameterCategoryMap.ContainsKey(node.Name()) ? _parameterCategoryMap[node.Name()] : MiscellaneousCategory,
                Description = node.Description(),
                DisplayName = node.DisplayName(),
                IsStreamable = node.IsStreamable(),
                Visibility = (GenICamVisibility)node.Visibility(),
				GenICamParameterType = GenICamParameterType.Boolean,
            };
            return parameter;
        }

        /// <summary>
        /// String nodes report an empty string when access is None, and have no range.
        /// </summary>
        private GenICamParameter CreateParameterString(NodeMap genICamNodeMap, Node node)
        {
            var accessType = (GenICamAccessType)node.AccessStatus();
            var genICamParameterString = genICamNodeMap.FindNode<StringNode>(node.Name());
            var parameter = new GenICamParameter<string>
            {
                Name = node.Name(),
                Value = accessType == GenICamAccessType.None ? string.Empty : genICamParameterString.Value(),
                Access = accessType,
                Category = _parameterCategoryMap.ContainsKey(node.Name()) ? _parameterCategoryMap[node.Name()] : "Misc.",
                Description = node.Description(),
                DisplayName = node.DisplayName(),
                IsStreamable = node.IsStreamable(),
                Visibility = (GenICamVisibility)node.Visibility(),
				GenICamParameterType = GenICamParameterType.String,
            };
            return parameter;
        }

        /// <summary>
        /// Value is the current entry's string value, or null with access None. Values lists the
        /// symbolic names of entries that are neither unavailable nor unimplemented.
        /// </summary>
        private GenICamParameter CreateParameterEnum(NodeMap genICamNodeMap, Node node)
        {
            var accessType = (GenICamAccessType)node.AccessStatus();
            var genICamParameterString = genICamNodeMap.FindNode<EnumerationNode>(node.Name());

            var parameter = new GenICamParameter<string>
            {
                Name = node.Name(),
                Value = accessType == GenICamAccessType.None ? null :
                    genICamParameterString.CurrentEntry().StringValue(),
                Access = accessType,
                Category = _parameterCategoryMap.ContainsKey(node.Name()) ? _parameterCategoryMap[node.Name()] : MiscellaneousCategory,
                Description = node.Description(),
                DisplayName = node.DisplayName(),
                IsStreamable = node.IsStreamable(),
                Visibility = (GenICamVisibility)node.Visibility(),
				GenICamParameterType = GenICamParameterType.Enum,
            };

            var entries = genICamParameterString.Entries().Where(entry => entry.AccessStatus() != NodeAccessStatus.NotAvailable && entry.AccessStatus() != NodeAccessStatus.NotImplemented);
            parameter.Values = entries.Select(entry => entry.SymbolicValue()).ToList();

            return parameter;
        }

        /// <summary>
        /// Writes value to the node and reports whether it was written. It returns false without
        /// writing for a skipped FileOperationSelector, a name missing from the cache, no write
        /// access, an unhandled node type, a rejection by the typed setter or an exception.
        /// Failures after the access check are logged as errors.
        /// </summary>
        public bool SetParameterValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, object value)
        {
            if (_skipSetFileOperationSelector && parameterId == GenICamParameterId.FileOperationSelector)
            {
                return false;
            }

            var originalParameterId = parameterId;
            if (_parameters == null)
            {
                GetAllParameters(genICamNodeMap);
            }

            // White-balance ids are written through Gain, so the cache check below looks for Gain,
            // not for GainB.
            if (_whiteBalanceParameters.Contains(parameterId))
            {
                parameterId = GenICamParameterId.Gain;
            }

            if (!_parameters.Select(p => p.Name).Contains(parameterId.ToString()))
            {
                return false;
            }

            var node = genICamNodeMap.FindNode(parameterId.ToString());
            if (!HasWriteAccess(node))
            {
                _logger.Logger.Warning($"Could not set value '{value}', because parameter '{parameterId}' has no write access (access: {node.AccessStatus()}).");
                return false;
            }

            // Convert.To* can throw on a value of the wrong shape. The catch turns that, and any
            // exception from the node, into a logged false.
            try
            {
                var isOk = false;

                if (node.Type() == NodeType.Integer)
                {
                    isOk = SetIntegerNodeValue(genICamNodeMap, parameterId, Convert.ToInt64(value));
                }
                else if (node.Type() == NodeType.Boolean)
                {
                    isOk = SetBooleanNodeValue(genICamNodeMap, parameterId, Convert.ToBoolean(value));
                }
                else if (node.Type() == NodeType.Float)
                {
                    // Before writing, the selector is set to the channel of the originally
                    // requested id. GainGr therefore writes the red channel, or its nearest
                    // supported entry, rather than whichever channel was selected last.
                    if (parameterId == GenICamParameterId.Gain)
                    {
                        lock (_gainLock)
                        {
                            var optName = GetSupportedGainType(genICamNodeMap, _gainMap[originalParameterId.ToString()]).ToString();
                            var enumeration = genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.GainSelector.ToString());
                            enumeration.SetCurrentEntry(optName);

                            isOk = SetFloatNodeValue(genICamNodeMap, parameterId, Convert.ToDouble(value));
                        }
                    }
                    else
                    {
                        isOk = SetFloatNodeValue(genICamNodeMap, parameterId, Convert.ToDouble(value));
                    }
                }
                else if (node.Type() == NodeType.Enumeration)
                {
                    isOk = SetEnumerationNodeValue(genICamNodeMap, parameterId, value.ToString());
                }
                else if (node.Type() == NodeType.String)
                {
                    isOk = SetStringNodeValue(genICamNodeMap, parameterId, value.ToString());
                }

                // This also covers node types with no branch above, which leave isOk false.
                if (!isOk)
                {
                    _logger.Logger.Error(
                        $"Camera '{_cameraId}': setting parameter '{parameterId}' to '{value}' has failed.");
                }

                return isOk;
            }
            catch (Exception e)
            {
                _logger.Logger.Error(
                    $"Camera '{_cameraId}': setting parameter '{parameterId}' to '{value}' has failed.");
                _logger.Logger.Error(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds choices from 0 upward in steps of 10,000,000 while below range.Maximum, then adds
        /// Maximum itself. For example, a Maximum of 35,000,000 gives 0, 10M, 20M, 30M, 35M, and a
        /// Maximum of 30,000,000 gives 0, 10M, 20M, 30M. Minimum is not used.
        /// </summary>
        private List<double> GetPixelClockValues(GenICamRange<double> range)
        {
            var values = new List<double>();
            for (var i = 0; i < range.Maximum; i += 10000000)
            {
                values.Add(i);
            }
            if (!values.Contains(range.Maximum)) values.Add(range.Maximum);

            return values;
        }
		
        /// <summary>
        /// Only WriteOnly and ReadWrite count as writable; ReadOnly and every other status are
        /// refused.
        /// </summary>
        private bool HasWriteAccess(Node node)
        {
            if (node.AccessStatus() == NodeAccessStatus.WriteOnly) return true;
            if (node.AccessStatus() == NodeAccessStatus.ReadWrite) return true;
            return false;
        }
		
        /// <summary>
        /// Snaps the value to the node's increment for a few ids, then clamps it into
        /// Minimum..Maximum. It reports true even when the written value differs from the one asked
        /// for.
        /// </summary>
        private bool SetIntegerNodeValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, long value)
        {

            var integerNode = genICamNodeMap.FindNode<IntegerNode>(parameterId.ToString());
            // Width and Height round down to a multiple of their increment: 1000 with increment 16
            // leaves remainder 8 and becomes 992.
            if (parameterId == GenICamParameterId.Width)
            {
                var widthIncrement = genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.Width.ToString()).Increment();
                Math.DivRem(value, widthIncrement, out var d);
                value -= d;
            }

            if (parameterId == GenICamParameterId.Height)
            {
                var heightIncrement = genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.Height.ToString()).Increment();
                Math.DivRem(value, heightIncrement, out var d);
                value -= d;
            }

            // OffsetX rounds up instead: 1000 with increment 16 becomes 1000 + 16 - 8 = 1008. An
            // exact multiple is kept unchanged.
            if (parameterId == GenICamParameterId.OffsetX)
            {
                var offsetXIncrement = genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.OffsetX.ToString()).Increment();
                Math.DivRem(value, offsetXIncrement, out var d);
                if (d != 0)
                {
                    value += offsetXIncrement - d;
                }
            }

            // DeviceFanLevel rounds up the same way as OffsetX.
            if (parameterId == GenICamParameterId.DeviceFanLevel)
            {
                var offsetXIncrement = genICamNodeMap.FindNode<IntegerNode>(GenICamParameterId.DeviceFanLevel.ToString()).Increment();
                Math.DivRem(value, offsetXIncrement, out var d);
                if (d != 0)
                {
                    value += offsetXIncrement - d;
                }
            }
            // The clamp runs after snapping, so a value rounded up past Maximum ends at Maximum.
            value = Math.Min(integerNode.Maximum(), Math.Max(integerNode.Minimum(), value));

            genICamNodeMap.FindNode<IntegerNode>(parameterId.ToString()).SetValue(value);
            return true;
        }
        /// <summary>
        /// Unlike the integer setter, an out-of-range value is refused with false instead of
        /// clamped, and no step snapping is done.
        /// </summary>
        private bool SetFloatNodeValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, double value)
        {
            var floatNode = genICamNodeMap.FindNode<FloatNode>(parameterId.ToString());
            if (value < floatNode.Minimum() || value > floatNode.Maximum())
            {
                return false;
            }

            floatNode.SetValue(value);
            return true;
        }

        private bool SetBooleanNodeValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, bool value)
        {
            var genicamParameter = genICamNodeMap.FindNode<BooleanNode>(parameterId.ToString());
            genicamParameter.SetValue(value);

            return true;
        }

        /// <summary>
        /// The value must match the symbolic name of an entry, including entries that
        /// CreateParameterEnum leaves out as unavailable. Otherwise the method returns false and
        /// nothing is set.
        /// </summary>
        private bool SetEnumerationNodeValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, string value)
        {
            var enumerationValues = genICamNodeMap.FindNode<EnumerationNode>(parameterId.ToString());
            if (!enumerationValues.Entries().Select(e => e.SymbolicValue()).Contains(value))
            {
                return false;
            }

            enumerationValues.SetCurrentEntry(value);

            return true;
        }

        private bool SetStringNodeValue(NodeMap genICamNodeMap, GenICamParameterId parameterId, string value)
        {
            genICamNodeMap.FindNode<StringNode>(parameterId.ToString()).SetValue(value);
            return true;
        }

        /// <summary>
        /// Picks a GainSelector entry the camera offers for the channel group of gainType, counting
        /// only entries that are neither unavailable nor unimplemented. Each group tries its All*
        /// entry first, then two others in a fixed order, and falls back to the All* entry if none
        /// is offered. For example, AllBlueAnalog on a camera offering only BlueAnalog and
        /// SensorDigital yields BlueAnalog. Types outside these groups return unchanged.
        /// </summary>
        private GainType GetSupportedGainType(NodeMap genICamNodeMap, GainType gainType)
        {
            var enumeration =
                genICamNodeMap.FindNode<EnumerationNode>(GenICamParameterId.GainSelector.ToString());
            var optionls = enumeration.Entries()
                .Where(entry => entry.AccessStatus() != NodeAccessStatus.NotAvailable && entry.AccessStatus() != NodeAccessStatus.NotImplemented)
                .Select(entry => entry.SymbolicValue()).ToList();

            if (enumeration == null)
            {
                return gainType;
            }

            switch (gainType)
            {
                case GainType.IspAnalog:
                case GainType.MasterAnalog:
                case GainType.AllAnalog:
                    if (optionls.Contains(GainType.AllAnalog.ToString())) return GainType.AllAnalog;
                    if (optionls.Contains(GainType.MasterAnalog.ToString())) return GainType.MasterAnalog;
                    if (optionls.Contains(GainType.IspAnalog.ToString())) return GainType.IspAnalog;
                    return GainType.AllAnalog;

                case GainType.SensorAnalog:
                case GainType.RedAnalog:
                case GainType.AllRedAnalog:
                    if (optionls.Contains(GainType.AllRedAnalog.ToString())) return GainType.AllRedAnalog;
                    if (optionls.Contains(GainType.RedAnalog.ToString())) return GainType.RedAnalog;
                    if (optionls.Contains(GainType.SensorAnalog.ToString())) return GainType.SensorAnalog;
                    return GainType.AllRedAnalog;

                case GainType.IspDigital:
                case GainType.GreenAnalog:
                case GainType.AllGreenAnalog:
                    if (optionls.Contains(GainType.AllGreenAnalog.ToString())) return GainType.AllGreenAnalog;
                    if (optionls.Contains(GainType.GreenAnalog.ToString())) return GainType.GreenAnalog;
                    if (optionls.Contains(GainType.IspDigital.ToString())) return GainType.IspDigital;
                    return GainType.AllGreenAnalog;

                case GainType.SensorDigital:
                case GainType.BlueAnalog:
                case GainType.AllBlueAnalog:
                    if (optionls.Contains(GainType.AllBlueAnalog.ToString())) return GainType.AllBlueAnalog;
                    if (optionls.Contains(GainType.BlueAnalog.ToString())) return GainType.BlueAnalog;
                    if (optionls.Contains(GainType.SensorDigital.ToString())) return GainType.SensorDigital;
                    return GainType.AllBlueAnalog;

                default:
                    return gainType;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Checks that value, value/2, value/4 (computed as (value - value/2)/2) and 3*value/8
        /// (computed as (value - value/4)/2) are all multiples of div, with fractional parts
        /// counting since these are doubles. In effect, div 8 accepts multiples of 64 and div 2
        /// accepts multiples of 16. For example, 1920 gives 960, 480, 480 and 720, all divisible by
        /// 8, while 1952 fails because 732 is not.
        /// </summary>
        private bool IsValidValue(long value, int div)
        {
            var b = value / 2.0;
            var a = (value - b) / 2.0;
            var ab = value / 4.0;
            var aa = (value - ab) / 2.0;
            return value % div == 0 && b % div == 0 && a % div == 0 && ab % div == 0 && aa % div == 0;
        }
        
        /// <summary>
        /// Steps down by 2 from the sensor size and keeps the first width passing
        /// IsValidValue(width, 8) and the first height passing IsValidValue(height, 2). For an even
        /// sensor size these are the largest multiples of 64 and 16 not above it; for example, a
        /// 1936 x 1096 sensor gives 1920 x 1088.
        /// </summary>
        private void FindEffectiveResolution(long sensorWidth, long sensorHeight, out long effectiveWidth,
            out long effectiveHeight)
        {
            var widthList = new List<long>();
            var heightList = new List<long>();
            
            for (var width = sensorWidth; width >= 64; width = width - 2)
            {
                if (IsValidValue(width, 8))
                {
                    widthList.Add(width);
                }
            }

            for (var height = sensorHeight; height >= 16; height = height - 2)
            {
                if (IsValidValue(height, 2))
                {
                    heightList.Add(height);
                }
            }

            effectiveWidth = widthList[0];
            effectiveHeight = heightList[0];
        }

        #endregion

        private IMainLoggerInterceptor _logger;
        private string _cameraId;
        /// <summary>
        /// Set by FindEffectiveResolution; a value of 0 in either one means not yet computed, which
        /// is what triggers the calculation.
        /// </summary>
        private long _maxEffectiveWidth = 0;
        private long _maxEffectiveHeight = 0;

        private bool _skipSetFileOperationSelector;
    }
}

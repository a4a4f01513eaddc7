/*
 * Converts job management data in both directions between the API's model types and the XML
 * message classes. The ToXml overloads build new message arrays from model collections. The
 * AddFromXml overloads append decoded items to a list the caller already owns and leave existing
 * entries in place. Most ToXml methods return null for a null input, and every AddFromXml method
 * does nothing on a null source, so absent optional elements pass through. Typed rule and recipe
 * values go through ObjectToSemi on the way out and SemiToObject on the way back, which carry a
 * format code alongside the value.
 */
using System.Collections.Generic;
using System.Linq;

using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.API.GEM300.JobManagement;

using ControlJobData = PRIDALIN.FabLink.API.Internal.ControlJobData;

namespace PRIDALIN.FabLink.API.Internal.Messages {
    internal static class JobManagerExtensions {
        #region Process job: RecipeVariables

        /// <summary>
        /// Each parameter's Name is turned into text with ToString and paired with its value
        /// through ToRecipeVariableXml; a null sequence gives a null array.
        /// </summary>
        public static JobManager_RecipeVariable[] ToXml(this IEnumerable<RecipeParameter> parameters) {
            return parameters?.Select(x => ToRecipeVariableXml(x.Name.ToString(), x.Value)).ToArray();
        }

        /// <summary>
        /// Each variable is converted by its own ToXml extension and appended in order.
        /// </summary>
        public static void AddFromXml(this IList<RecipeParameter> list, IEnumerable<JobManager_RecipeVariable> parameters) {
            if (parameters == null) {
                return;
            }

            foreach (var parameter in parameters) {
                list.Add(parameter.ToXml());
            }
        }

        /// <summary>
        /// Gives the same output as the RecipeParameter overload, using the key as the variable
        /// name, for callers that hold parameters as name/value pairs.
        /// </summary>
        public static JobManager_RecipeVariable[] ToRecipeVariablesXml(this IEnumerable<KeyValuePair<string, object>> parameters) {
            return parameters?.Select(x => ToRecipeVariableXml(x.Key, x.Value)).ToArray();
        }


        #endregion
        #region Process or Control job: Materials

        /// <summary>
        /// Each slot state is sent as its underlying numeric value cast to a byte.
        /// </summary>
        public static CarrierManager_Slot[] ToXml(this IEnumerable<SlotState> slots) {
            return slots?.Select(x => new CarrierManager_Slot {State = (byte)x}).ToArray();
        }
        
        public static CarrierManager_Content[] ToXml(this IEnumerable<CarrierContent> content) {
            return content?.Select(x => new CarrierManager_Content {LotID = x.LotIdentifier, SubstrateID = x.SubstrateIdentifier}).ToArray();
        }

        /// <summary>
        /// Converts a list of <see cref="CarrierSlotList"/> objects into its corresponding xml representation.
        /// </summary>
        /// <param name="carriers">List of carriers with corresponding slots</param>
        /// <returns><see cref="JobManager_Material"/> list</returns>
        public static JobManager_Material[] ToXml(this IEnumerable<CarrierSlotList> carriers) {
            // Slot identifiers are text in the model but numbers in the message, so "25" becomes
            // 25. Text that is not a number throws FormatException, and a number above 65535
            // throws OverflowException. The Cast upcasts each carrier entry so it fits the base
            // material array.
            return carriers?.Select(x => {
                    var slots = x.SlotIdentifiers.Select(y => new JobManager_CarrierWithSlotListSlot {ID = System.Convert.ToUInt16(y)}).ToArray();
                    return new JobManager_CarrierWithSlotList {ID = x.CarrierIdentifier, SlotList = slots};
                })
                .Cast<JobManager_Material>()
                .ToArray();
        }

        /// <summary>
        /// Converts a dictionary representing carrier (key) with corresponding slot numbers (values) into its corresponding xml representation.
        /// </summary>
        /// <param name="carriers">List of carriers with corresponding slots</param>
        /// <returns><see cref="JobManager_Material"/> list</returns>
        public static JobManager_Material[] ToCarrierSlotsXml(this IEnumerable<KeyValuePair<string, List<string>>> carriers) {
            // Same conversion as the CarrierSlotList overload, with the dictionary key as the
            // carrier ID and the list as the slot identifiers.
            return carriers?.Select(x => {
                    var slots = x.Value.Select(y => new JobManager_CarrierWithSlotListSlot {ID = System.Convert.ToUInt16(y)}).ToArray();
                    return new JobManager_CarrierWithSlotList {ID = x.Key, SlotList = slots};
                })
                .Cast<JobManager_Material>()
                .ToArray();
        }

        public static void AddFromXml(this IList<CarrierSlotList> list, IEnumerable<JobManager_Material> carriers) {
            if (carriers == null) {
                return;
            }

            // Only carrier-with-slot-list entries are read; plain material entries in the same
            // array are skipped.
            var carrierSlots = carriers.OfType<JobManager_CarrierWithSlotList>();
            foreach (var xml in carrierSlots) {
                var carrier = new CarrierSlotList(xml.ID);
                foreach (var slot in xml.SlotList) {
                    // Slot numbers come back as decimal text, so an identifier sent as "07"
                    // returns as "7".
                    carrier.SlotIdentifiers.Add(slot.ID.ToString());
                }
                list.Add(carrier);
            }
        }

        /// <summary>
        /// Converts a list of substrate identifiers into its corresponding xml representation.
        /// </summary>
        /// <param name="substrates">List of substrates</param>
        /// <returns><see cref="JobManager_Material"/> list</returns>
        public static JobManager_Material[] ToXml(this IEnumerable<string> substrates) {
            // Each substrate identifier becomes a plain material entry with only its ID set.
            return substrates?.Select(x => new JobManager_Material {ID = x}).ToArray();
        }

        public static void AddFromXml(this IList<string> list, IEnumerable<JobManager_Material> substrates) {
            if (substrates == null) {
                return;
            }

            foreach (var substrate in substrates) {
                list.Add(substrate.ID);
            }
        }

        #endregion
        #region Control job: Material map

        public static JobManager_CarrierWithSubstrateLocationList[] ToXml(this IDictionary<string, List<string>> materialMap) {
            // Each carrier key lists its substrate locations as plain material entries. There is
            // no null check here, so the map must be non-null.
            return materialMap.Select(x => new JobManager_CarrierWithSubstrateLocationList { ID = x.Key, SubstrateLocationList = x.Value.Select(m => new JobManager_Material {ID = m}).ToArray()}).ToArray();
        }

        #endregion
        #region Control job: Process jobs

        /// <summary>
        /// Both STARTPROCESS and START map to Start; any other unlisted value throws
        /// ArgumentOutOfRangeException naming the parameter.
        /// </summary>
        public static ProcessJobCommand ToJobCommand(this JobManager_PRJobCommandPRCmd xmlCommand) {
            switch (xmlCommand) {
            case JobManager_PRJobCommandPRCmd.STARTPROCESS:
            case JobManager_PRJobCommandPRCmd.START:
                return ProcessJobCommand.Start;

            case JobManager_PRJobCommandPRCmd.STOP:
                return ProcessJobCommand.Stop;

            case JobManager_PRJobCommandPRCmd.PAUSE:
                return ProcessJobCommand.Pause;

            case JobManager_PRJobCommandPRCmd.RESUME:
                return ProcessJobCommand.Resume;

            case JobManager_PRJobCommandPRCmd.CANCEL:
                return ProcessJobCommand.Cancel;

            case JobManager_PRJobCommandPRCmd.ABORT:
                return ProcessJobCommand.Abort;

            default:
                throw new System.ArgumentOutOfRangeException(nameof(xmlCommand), xmlCommand, $"The command {xmlCommand} is unknown.");
            }   
        }

        public static JobManager_MtrlOutSpec[] ToXml(this IEnumerable<MaterialOutByCarrier> materialOutByCarrier) {
            // Source and destination maps reuse the material map conversion above, so neither may
            // be null.
            return materialOutByCarrier.Select(toolSpec => new JobManager_MtrlOutSpec { SourceMap = toolSpec.SourceMap.ToXml(), DestinationMap = toolSpec.DestinationMap.ToXml() }).ToArray();
        }

        public static void AddFromXml(this IList<MaterialOutByCarrier> materialOutByCarrier, IEnumerable<JobManager_MtrlOutSpec> xmlSpecs) {
            xmlSpecs?.ForEach(xml => {
                var material = new MaterialOutByCarrier();
                // Entries are written through the indexer, so a carrier ID repeated in the message
                // replaces the earlier slot list instead of throwing.
                xml.SourceMap.ForEach(c => material.SourceMap[c.ID] = c.SubstrateLocationList.Select(m => m.ID).ToList());
                xml.DestinationMap.ForEach(c => material.DestinationMap[c.ID] = c.SubstrateLocationList.Select(m => m.ID).ToList());
                materialOutByCarrier.Add(material);
            });
        }

        public static JobManager_PRJobWithRules[] ToXml(this IEnumerable<ProcessJobInControlJob> processJobs) {
            // Each process job keeps its identifier and both rule dictionaries, converted by
            // ToOutputXml and ToControlXml below.
            return processJobs.Select(p => new JobManager_PRJobWithRules {
                ID = p.ProcessJobIdentifier,
                OutputRuleList = p.OutputRules.ToOutputXml(),
                ControlRuleList = p.ControlRules.ToControlXml(),
            }).ToArray();
        }

        /// <summary>
        /// Same mapping for the internal ControlJobData variant of the process job entry.
        /// </summary>
        public static JobManager_PRJobWithRules[] ToXml(this IEnumerable<ControlJobData.ProcessJobInControlJob> processJobs) {
            return processJobs.Select(p => new JobManager_PRJobWithRules {
                ID = p.ProcessJobIdentifier,
                OutputRuleList = p.OutputRules.ToOutputXml(),
                ControlRuleList = p.ControlRules.ToControlXml(),
            }).ToArray();
        }

        public static void AddFromXml(this IList<ProcessJobInControlJob> processJobs, JobManager_PRJobWithRules[] xmlJobs) {
            xmlJobs?.ForEach(spec => {
                var details = new ProcessJobInControlJob {ProcessJobIdentifier = spec.ID};
                if (spec.ControlRuleList != null) {
                    // Rule values are decoded with the format code sent beside them; a repeated
                    // name overwrites the earlier value.
                    spec.ControlRuleList.ForEach(rule => details.ControlRules[rule.Name] = rule.Value.SemiToObject(rule.Format));
                }
                if (spec.OutputRuleList != null) {
                    // Output rules are keyed by material state, a number, rather than by name.
                    spec.OutputRuleList.ForEach(rule => details.OutputRules[rule.MatState] = rule.Value.SemiToObject(rule.Format));
                }
                processJobs.Add(details);
            });
        }

        private static JobManager_RecipeVariable ToRecipeVariableXml(string name, object value) {
            // ObjectToSemi returns a pair whose first item is the format code and whose second
            // item is the encoded value.
            var formatValue = value.ObjectToSemi();
            return new JobManager_RecipeVariable {
                Name = name,
                Value = formatValue.Item2,
                Format = formatValue.Item1,
            };
        }

        /// <summary>
        /// Output rules carry a numeric material state as the key, while control rules below carry
        /// a name; both encode their value the same way as ToRecipeVariableXml.
        /// </summary>
        private static JobManager_OutputRule[] ToOutputXml(this Dictionary<uint, object> dictionary) {
            return dictionary.Select(r => {
                var formatValue = r.Value.ObjectToSemi();
                return new JobManager_OutputRule {
                    MatState = r.Key,
                    Value = formatValue.Item2,
                    Format = formatValue.Item1,
                };
            }).ToArray();
        }

        /// <summary>
        /// Counterpart of ToOutputXml for rules keyed by name; AddFromXml reads them back using the
        /// same format code.
        /// </summary>
        private static JobManager_ControlRule[] ToControlXml(this Dictionary<string, object> dictionary) {
            return dictionary.Select(r => {
                var formatValue = r.Value.ObjectToSemi();
                return new JobManager_ControlRule {
                    Name = r.Key,
                    Value = formatValue.Item2,
                    Format = formatValue.Item1,
                };
            }).ToArray();
        }
        #endregion
    }
}

/*
 * Bundles two rule tables for control-job processing, one keyed by rule name and one keyed by a
 * byte for output rules, and exposes both through the custom-attribute interface as a two-element
 * array.
 */
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Common.CustomAttributes;
using Alraro.Talranix.SecsLib.Common.CustomException;
using Alraro.Talranix.SecsLib.Items;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
    public class ProcessingCtrlSpecEntry : ICustomAttributeType
    {
        #region Properties

        /// <summary>
        /// Process Control Rules
        /// Key <see cref="string"/>, Value <see cref="object"/>
        /// </summary>
        public Dictionary<string, object> ControlRules { get; protected set; }

        /// <summary>
        /// Output-Related Process Control Rules
        /// Key <see cref="byte"/>, Value <see cref="object"/>
        /// </summary>
        public Dictionary<byte, object> OutputRules { get; protected set; }
        #endregion

        /// <summary>
        /// Starts with both tables empty, so neither property is null after construction.
        /// </summary>
        public ProcessingCtrlSpecEntry()
        {
            ControlRules = new Dictionary<string, object>();
            OutputRules = new Dictionary<byte, object>();
        }

        /// <summary>
        /// Copies both given dictionaries into new ones, so later changes by the caller are not
        /// seen; a null argument makes the Dictionary copy constructor throw.
        /// </summary>
        public ProcessingCtrlSpecEntry(IDictionary<string, object> controlRules, IDictionary<byte, object> outputRules)
        {
            ControlRules = new Dictionary<string, object>(controlRules);
            OutputRules = new Dictionary<byte, object>(outputRules);
        }

        #region Private Methods
        /// <summary>
        /// Returns the live dictionaries, so a change made through this array shows up on the
        /// entry.
        /// </summary>
        object ICustomAttributeType.GetValue()
        {
            return new object[] { ControlRules, OutputRules };
        }
        #endregion
    }
}

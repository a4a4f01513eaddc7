/*
 * Groups seven cycle state trackers and routes device JSON to them: three load variants, three
 * unload variants and a move-to-load step. The constructor gives each tracker its wait time and
 * flags from the values passed in. ParseMessage matches keys case-insensitively and hands each
 * sub-object to that tracker's ParseMessage, logging and skipping any key it cannot handle. The
 * trackers own wait handles, so the compartment is disposable and releases all seven together.
 */
using System;
using WELRORA.NuGet.LoadportProtocol;
using WELRORA.NuGet.InfrastructureModels;

using WELRORA.Loadport_OHT_AGV.Models;
using Newtonsoft.Json.Linq;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class CompartmentCycle : BindableBase, ICompartment, IHasJsonMessageParser, IDisposable
    {
        public PartLoadCycleState Load { get; private set; }

        public PartLoadCycleState LoadToDecenter { get; private set; }

        public PartLoadCycleState LoadToLeadframeLoader { get; private set; }

        public PartCycleState Unload { get; private set; }

        public PartCycleState UnloadFromDecenter { get; private set; }

        public PartCycleState UnloadFromLeadframeLoader { get; private set; }

        public PartCycleState MoveToLoad { get; private set; }

        #region Constructors

        /// <summary>
        /// The load variants share maxWaitTimeLoading and the belt-off values, and the unload
        /// variants share maxWaitTimeUnloading. MoveToLoad gets only its wait time, so
        /// ActionApplicable stays at its default false.
        /// </summary>
        public CompartmentCycle(double maxWaitTimeLoading, double maxWaitTimeUnloading, double maxWaitTimeMoveToLoad, double loadCycleBeltOffDelay, double loadCycleBeltOffTimeout)
        {
            Load = new PartLoadCycleState { MaxWaitTime = maxWaitTimeLoading, ActionApplicable = true, BeltOffDelay = loadCycleBeltOffDelay, BeltOffTimeout = loadCycleBeltOffTimeout };
            LoadToDecenter = new PartLoadCycleState { MaxWaitTime = maxWaitTimeLoading, ActionApplicable = true, BeltOffDelay = loadCycleBeltOffDelay, BeltOffTimeout = loadCycleBeltOffTimeout };
            LoadToLeadframeLoader = new PartLoadCycleState { MaxWaitTime = maxWaitTimeLoading, ActionApplicable = true, BeltOffDelay = loadCycleBeltOffDelay, BeltOffTimeout = loadCycleBeltOffTimeout };
            Unload = new PartCycleState { MaxWaitTime = maxWaitTimeUnloading, ActionApplicable = true };
            UnloadFromDecenter = new PartCycleState { MaxWaitTime = maxWaitTimeUnloading, ActionApplicable = true };
            UnloadFromLeadframeLoader = new PartCycleState { MaxWaitTime = maxWaitTimeUnloading, ActionApplicable = true };
            MoveToLoad = new PartCycleState { MaxWaitTime = maxWaitTimeMoveToLoad };
        }

        #endregion Constructors
        // #################################################################################################
        // Methods
        // #################################################################################################

        #region Public Methods

        public void ParseMessage(JObject partObject)
        {
            foreach (var message in partObject)
            {
                // Lower-casing makes the match case-insensitive: "Load", "LOAD" and "load" all
                // reach the Load tracker. The case labels below therefore have to stay lower-case.
                // Only this level ignores case; PartCycleState matches its own keys exactly.
                string category = message.Key.ToLower();

                // This block catches unknown keys and values that are not JSON objects, since
                // ToObject<JObject> throws for those. It logs them and continues with the next
                // key. Errors in a tracker's own keys are already caught inside that tracker.
                try
                {
                    switch (category)
                    {
                        case "load":
                            {
                                Load.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "loadtodecenter":
                            {
                                LoadToDecenter.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "loadtoleadframeloader":
                            {
                                LoadToLeadframeLoader.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "unload":
                            {
                                Unload.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "unloadfromdecenter":
                            {
                                UnloadFromDecenter.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "unloadfromleadframeloader":
                            {
                                UnloadFromLeadframeLoader.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        case "movetoload":
                            {
                                MoveToLoad.ParseMessage(message.Value.ToObject<JObject>());
                            }
                            break;

                        default:
                            {
                                // Reports the key as the device sent it, not the lower-cased copy
                                // used for matching.
                                throw new LoadportException(message.Key, ApplicationErrors.ProtocolIssueNoSuchKey);
                            }
                    }
                }
                catch(Exception ex)
                {
                    GloballyAvailableLogAndExceptionHandler.Handle(ex);
                }
            }
        }

        #endregion Public Methods
        // #################################################################################################
        // IDisposable Support
        // #################################################################################################
        #region IDisposable Support

        bool disposedValue = false;

        /// <summary>
        /// Dispose pattern; disposedValue turns repeated calls into no-ops, and the trackers are
        /// released only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Releases each tracker's Ready and Done wait handles; waiting on those
                    // handles afterwards throws ObjectDisposedException.
                    Load?.Dispose();
                    LoadToDecenter?.Dispose();
                    LoadToLeadframeLoader?.Dispose();
                    Unload?.Dispose();
                    UnloadFromDecenter?.Dispose();
                    UnloadFromLeadframeLoader?.Dispose();
                    MoveToLoad?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Support
    }
}

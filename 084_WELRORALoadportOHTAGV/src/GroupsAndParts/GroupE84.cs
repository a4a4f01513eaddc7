/*
 * Connects the E84 handoff to the rest of the loadport. The constructor builds the Active and
 * Passive parts around one shared handoff, subscribes to the cycle's Load and Unload parts, the
 * PLC safety part and the PC group, and arms a one-shot 3 s timer that enables the handoff if
 * safety is Ok. Incoming JSON reaches the handoff's inputs through ParseMessage and the parts. The
 * handoff's output changes come back through PassiveCmds and are sent by PartPassive. Initialize
 * must be called to start the handoff's loop; Start only enables it.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Timers;
using WELRORA.Loadport_OHT_AGV.Models;
using WELRORA.Loadport_OHT_AGV.Service;
using WELRORA.NuGet.LoadportProtocol;

namespace WELRORA.Loadport_OHT_AGV.GroupsAndParts
{
    public class GroupE84 : ICompartment, IHasJsonMessageParser
    {
        private bool _disposed = false;
        #region /// Properties PCtoPLC ///
        public PartActive Active { get; private set; }
        #endregion /// Properties PCtoPLC ///

        #region /// Properties PLCtoPC ///
        public PartPassive Passive { get; private set; }
        #endregion /// Properties PLCtoPC ///

        #region /// Member fields ///
        private readonly CompartmentCycle              _cycle;
        private readonly GroupPLC                      _plc;
        private readonly GroupPC                       _pc; 
        /// <summary>
        /// One instance is shared by both parts and by every handler here, so inputs, flags and
        /// outputs all refer to the same handoff.
        /// </summary>
        private readonly IE84HandoffPassive            _e84HandoffPassive   = new E84HandoffPassive(); 
        /// <summary>
        /// Delayed start after construction; the handoff runs only once ES is set, and this sets it
        /// after 3000 ms if safety is Ok then.
        /// </summary>
        private readonly System.Timers.Timer           _startE84PassiveTimer= new System.Timers.Timer(3000); 
        #endregion /// Member fields ///

        public GroupE84(ILoadportOHTAGVService loadportOHTAGVService, CompartmentCycle cycle, GroupPLC PLC, GroupPC PC, string groupName)
        {
            _cycle               = cycle;
            _plc                 = PLC;
            _pc                  = PC;
            Active               = new PartActive(_e84HandoffPassive);
            Passive              = new PartPassive(_e84HandoffPassive, loadportOHTAGVService, groupName, "Passive");
            _cycle.Load.PropertyChanged   += Load_PropertyChanged;
            _cycle.Unload.PropertyChanged += Unload_PropertyChanged; 
            _plc.Safety.PropertyChanged   += Safety_PropertyChanged;  
            _pc.PropertyChanged           += GetAllStatus_PropertyChanged; 
            _e84HandoffPassive.PassiveCmds+= E84HandoffPassive_PassiveCmds;
            _startE84PassiveTimer.Elapsed += OnStartE84PassiveTimerElapsed;
            // Fires once; after that, enabling and disabling come only from safety changes.
            _startE84PassiveTimer.AutoReset = false;
            _startE84PassiveTimer.Start();
        }

        public void Initialize()
        {
            // Starts the polling task. If the timer or a safety change already called Start, ES
            // stays set and the loop picks it up on its first pass.
            _e84HandoffPassive.Initialize();
        }

        #region /// IDisposable  ///
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unhooks every handler, including the timer's, so a later tick no longer starts the
        /// handoff. Disposing the handoff waits for its loop to end.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _cycle.Load.PropertyChanged   -= Load_PropertyChanged;
                _cycle.Unload.PropertyChanged -= Unload_PropertyChanged;
                _plc.Safety.PropertyChanged   -= Safety_PropertyChanged;
                _pc.PropertyChanged           -= GetAllStatus_PropertyChanged;
                _e84HandoffPassive.PassiveCmds-= E84HandoffPassive_PassiveCmds;
                _startE84PassiveTimer.Elapsed -= OnStartE84PassiveTimerElapsed;
                if (disposing)
                {
                    (_e84HandoffPassive as IDisposable)?.Dispose();
                }
                _disposed = true;
            }
        }
        #endregion /// IDisposable  ///

        /// <summary>
        /// Start e84 passive. This gives PLC time to get machine states updated.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnStartE84PassiveTimerElapsed(object source, ElapsedEventArgs e)
        {
            // If safety is not Ok at this moment, the handoff waits for Safety_PropertyChanged to
            // report Ok.
            if (_plc.Safety.Ok)
            {
                _e84HandoffPassive.Start();
            }
        }

        private void Load_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PartCycleState load = sender as PartCycleState;
            if (e.PropertyName == nameof(load.Action))
            {
                // The cycle's Action value becomes the handoff's ready-to-load flag, which is read
                // on its next pass.
                _e84HandoffPassive.Load(load.Action);
            }
        }

        private void Unload_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PartCycleState unload = sender as PartCycleState;
            if (e.PropertyName == nameof(unload.Action))
            {
                _e84HandoffPassive.Unload(unload.Action);
            }
        }

        private void Safety_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PartSafety safety = sender as PartSafety;
            // PartSafety raises this only when Ok flips, so each true starts the handoff once and
            // each false stops it once.
            if (e.PropertyName == nameof(safety.Ok))
            {
                if (safety.Ok)
                {
                    _e84HandoffPassive.Start();
                }
                else
                {
                    _e84HandoffPassive.Stop();
                }
            }
        }

        private void GetAllStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Sets the handoff's full-report flag, so all eight passive outputs are sent after its
            // next pass.
            if (e.PropertyName == nameof(GroupPC.GetAllStatus))
            {
                _e84HandoffPassive.GetE84Status();
            }
        }

        private void E84HandoffPassive_PassiveCmds(object sender, IDictionary<string, bool> cmds)
        {
            // Called on the handoff's loop thread.
            Passive.SendCmds(cmds);
        }

        #region /// IRobotParser ///
        /// <summary>
        /// Each key is handled in its own try block. An unknown key or a bad sub-object goes to the
        /// global handler, and the remaining keys are still parsed.
        /// </summary>
        public void ParseMessage(JObject partObject)
        {
            foreach (KeyValuePair<string, JToken> part in partObject)
            {
                try
                {
                    switch (part.Key)
                    {
                        case "Active":
                            Active.ParseMessage(part.Value.ToObject<JObject>());
                            break;
                        case "Passive":
                            Passive.ParseMessage(part.Value.ToObject<JObject>());
                            break;
                        default:
                            throw new NotImplementedException(part.Key);
                    }
                }
                catch (Exception ex)
                {
                    GloballyAvailableLogAndExceptionHandler.Handle(ex);
                }
            }
        }
        #endregion /// IRobotParser ///
    }
}

using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Gem;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Items;
using System.Collections.Concurrent;
using Alraro.Talranix.SecsLib.ObjectServices;
using Alraro.Talranix.SecsLib.Gem.Behavior;
using Alraro.Talranix.SecsLib.Gem.DataCollection;

namespace Alraro.Talranix.SecsLib.Gem
{    
    //  *********** IEquipment ***********
    public interface IEquipment
    {
        /// <summary>
        /// Takes the concrete GemController rather than IGemController, so an implementation can
        /// reach members this interface does not expose.
        /// </summary>
        void ConnectEquipment(GemController gem);
        /// <summary>
        /// Declared here rather than by inheriting IDisposable, so an IEquipment cannot be used in
        /// a using block through this interface alone.
        /// </summary>
        void Dispose();
    }
    //  *********** IGemController ***********
    //      Added events from GEMController for efficiency (to eliminate the need to check for GEMController "null" events)
    public interface IGemController : Alraro.Hosting.Interface.IHostedInterface, IDisposable
    {
        // Communication state
        void DisableCommunication();
        /// <summary>
        /// The communication state is reported through CommStateChangedEvent, so handlers attached
        /// before this call also see the first transition.
        /// </summary>
        void EnableCommunication();
        /// <summary>
        /// Gives only the current state; subscribe to CommStateChangedEvent to learn when it
        /// changes.
        /// </summary>
        bool IsCommunicating();

        // Host online request from Equipment
        void ChangeControlState(GemControlState state);

        // Control state
        GemControlState GetControlState();

        // Event reporting from Equipment
        bool RaiseEvent(uint event_id);

        // Events
        event EventHandler<Behavior.Communication.CommStateEventArgs> CommStateChangedEvent;
        /// <summary>
        /// These events are declared on the interface so callers subscribe through IGemController
        /// and need no null check on the controller's own events.
        /// </summary>
        event EventHandler<Behavior.Control.ControlStateEventArgs> ControlStateChangedEvent;
        event EventHandler<Behavior.EquipmentConstantChangeEventArgs> EquipmentConstantChangeEvent;
        event EventHandler<Behavior.RemoteCommandEventArgs> RemoteCommandEvent;
        event EventHandler<Behavior.ProcessRecipe.ProcessRecipeEventArgs> ProcessRecipeEvent;
        /// <summary>
        /// Kept for existing subscribers; new code should not depend on it being raised.
        /// </summary>
        [Obsolete]
        event EventHandler<Behavior.ProcessRecipe.ProcessProgramsRequestEventArgs> ProcessProgramsRequestEvent;
        /// <summary>
        /// LoadRecipeDataEvent and SaveRecipeDataEvent carry recipe bodies between the library and
        /// the equipment, so a handler must fill or store the data itself.
        /// </summary>
        event EventHandler<Behavior.ProcessRecipe.RecipeDataEventArgs> LoadRecipeDataEvent;
        event EventHandler<Behavior.ProcessRecipe.RecipeDataAckEventArgs> SaveRecipeDataEvent;
        event EventHandler<Behavior.Alarms.AlarmReportSendEventArgs> AlarmReportSendEvent;
        event EventHandler<Behavior.LimitsMonitoring.ZoneTransitionEventArgs> ZoneTransitionEvent;
        /// <summary>
        /// Raised for host messages the controller has no handler for, which lets the equipment
        /// answer them itself.
        /// </summary>
        event EventHandler<Behavior.Communication.UnhandledMessageEventArgs> UnhandledMessageEvent;
        /// <summary>
        /// Raised when an online request needs an answer from the equipment, separate from
        /// ControlStateChangedEvent, which reports the change after it has happened.
        /// </summary>
        event EventHandler<Behavior.Control.OnlineRequestEventArgs> OnlineRequestEvent;

        #region Event Report Send Processing, Behavior 

        /// <summary>
        ///  Equipment notifies an Event to Host
        /// </summary>
        /// <param name="wait_msec">  
        ///       msec value to wait for the Host response. 
        /// </param>
        bool RaiseEvent(uint event_id, uint wait_msec);
        #endregion

        #region Variable Control
        /// <summary>
        /// Set a value to a status variable
        /// </summary>
        /// <param name="vid">VariableID of a status variable </param>
        /// <param name="value">value to set</param>
        void SetVariable(uint vid, string value);

        /// <summary>
        /// Set a value to a status variable which has a array data structure.
        /// </summary>
        /// <param name="vid">VariableID of a status variable </param>
        /// <param name="idx">index to set</param>
        /// <param name="value">value to set</param>
        void SetVariable(uint vid, int idx, string value);

        /// <summary>
        /// Set a value to a status variable
        /// </summary>
        /// <param name="vid">VariableID of a status variable </param>
        /// <param name="val">value to set</param>
        void SetVariable(uint vid, Item val);

        /// <summary>
        /// Get a value from a status variable
        /// </summary>
        /// <param name="vid">VariableID of a status variable</param>
        /// <returns>Item class value which contains VID and VAL value</returns>
        VariableItem GetVariable(uint vid);
        #endregion

        #region Can do something with Host
        /// <summary>
        /// Check whether Host is alive or not
        /// </summary>
        /// <returns>true if Host response accepted</returns>
        bool AreYouThere();
        /// <summary>
        /// Set alarm bit on
        /// </summary>
        /// <param name="id">Alarm ID</param>
        void AlarmSet(uint id);

        /// <summary>
        /// Set alarm bit off
        /// </summary>
        /// <param name="id">Alarm ID</param>            
        void AlarmClear(uint id);

        /// <summary>
        /// Time synchronization between Host and Em
        /// </summary>          
        void SetHostTime();

        /// <summary>
        /// Send a PPID and its body to Host
        /// </summary>
        /// <param name="ppid">Process Program ID</param>
        bool SendProcessProgram(string ppid);

        /// <summary>
        /// Request a ProcessingProgram of Equipment and get PPBody from Host 
        /// </summary>
        /// <param name="ppid">PPID to request</param>
       
        bool RequestProcessProgram(string ppid);

        #endregion
        /// <summary>
        /// Get created recipe names on disk.
        /// </summary>

        string[] GetRecipeNames();
        /// <summary>
        /// License검사
        /// </summary>
        /// <returns>demo true,else false</returns>
        bool IsDemoLicense();
        
        #region New API
        /// <summary>
        /// These three properties are getters only, so the management objects belong to the
        /// controller and cannot be swapped out by a caller.
        /// </summary>
        CarrierManagement.ICarrierManagement CarrierManagement { get; }
        ProcessingManagement.ProcessJob.IProcessJobManagement ProcessingManagement { get; }
        ProcessingManagement.ControlJob.IControlJobManagement ControlJobManagement { get; }
        /// <summary>
        /// 생성되어 있는 Trace Report 정보를 돌려줍니다.
        /// </summary>
        List<Behavior.TraceReports.TraceInstance> GetCurrentTraces();
        /// <summary>
        /// 정의되어 있는 Limit 정보 리스트를 리턴합니다.
        /// </summary>
        List<Behavior.LimitsMonitoring.LimitVariable> GetDefinedLimits();
        #endregion
        
    }
}

/*
 * Exposes five integer analogue-input objects of a SigmaTek server and reads their values through
 * a gateway passed to the constructor. The constructor stores the gateway and registers the same
 * five objects in the inherited allServerObjects list. ReadAnalogueInput turns an enum id into one
 * of these objects via GetServerObjectFromId, then asks the gateway for the value by that object's
 * FullName. Ids with no matching object give 0, and the gateway is not called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;


namespace WELRORA.SigmaTek.ControlHighForceEngine {
    //============================================================================================================
    public class AI075_Server : SigmaTekServer {

        //=====================================================================
        [TypeConverter(typeof(CustomEnumTypeConverter<AnalogueInputId>))]
        public enum AnalogueInputId {
            /// <summary>
            /// As the first member this is the enum's default value, so an unset id maps to no
            /// object.
            /// </summary>
            AI_Undefined,
            AI1,
            AI2,
            AI3,
            AI4,
            AI5,
            /// <summary>
            /// No property exists for AI6, so reading this id returns 0.
            /// </summary>
            AI6
        }

        //=====================================================================
        private SigmaTekBase sigmatecGateway;

        public SigmaTekObjectInt AI1 { get; private set; } = new SigmaTekObjectInt { ObjectName = "AI1" };
        public SigmaTekObjectInt AI2 { get; private set; } = new SigmaTekObjectInt { ObjectName = "AI2" };
        public SigmaTekObjectInt AI3 { get; private set; } = new SigmaTekObjectInt { ObjectName = "AI3" };
        public SigmaTekObjectInt AI4 { get; private set; } = new SigmaTekObjectInt { ObjectName = "AI4" };
        public SigmaTekObjectInt AI5 { get; private set; } = new SigmaTekObjectInt { ObjectName = "AI5" };

        //---------------------------------------------------------------------
        public AI075_Server(SigmaTekBase sigmaTek) : base() {
            sigmatecGateway = sigmaTek;
            // The list holds the same instances as the AI1 to AI5 properties, so the base class
            // and the readers share one object per input.
            allServerObjects = new List<SigmaTekObject> { 
                AI1,
                AI2,
                AI3,
                AI4,
                AI5
            };
        }

        //---------------------------------------------------------------------
        public override void Initialize(SigmaTekBase sigmaTekBase, string format) {
            try {
                base.Initialize(sigmaTekBase, format);
            } catch(Exception ex) {
                // Errors from base initialization go to Utils.HandleException with false and are
                // not rethrown, so Initialize returns normally after a failure.
                Utils.HandleException(ex, false);
            }
        }

        //---------------------------------------------------------------------
        public override void Parse(string format, string variableName, string objectName, uint value) {
        }

        /// <summary>
        /// Liefert das ServerObject Objekt des durch die id übergebenen Servers. Im Fehlerfall null
        /// </summary>
        /// <param name="id">Der Server</param>
        private SigmaTekObject GetServerObjectFromId(AnalogueInputId id){


            switch(id) {
                case AnalogueInputId.AI1:
                    return AI1;
                case AnalogueInputId.AI2:
                    return AI2;
                case AnalogueInputId.AI3:
                    return AI3;
                case AnalogueInputId.AI4:
                    return AI4;
                case AnalogueInputId.AI5:
                    return AI5;
                // AI_Undefined, AI6 and any integer cast to the enum outside its members end up
                // here.
                default:
                    break;
            }


            return null;
        }

        /// <summary>
        /// Liest den Wert des entsprechenden Analogervers
        /// </summary>
        /// <param name="id">Die Id des Servers</param>
        /// <returns>0 im Fehlerfall</returns>
        public double ReadAnalogueInput(AnalogueInputId id) {
            SigmaTekObject sigmaTekObject = GetServerObjectFromId(id);
            // For example, AI3 passes AI3.FullName to the gateway, while AI6 yields null and
            // returns 0.
            return sigmaTekObject is null ? 0 : sigmatecGateway.ServerRead(sigmaTekObject.FullName, true);
        }

       
    }
}

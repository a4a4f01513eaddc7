/*
 * Collects error messages in a list guarded by locks. Each ErrorMsgExtended stamps its creation
 * time and thread when constructed and formats itself as one line. AddErrorMsg stores a message
 * unless it asks to be reported once and a matching one is already stored. The index-based getter
 * and remover ignore indexes past the end. NewErrorMsgEventArgs wraps one message for event
 * handlers.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using WELRORA.Interfaces;
using WELRORA.ResultCodesCore;

namespace WELRORA.Lib
{
    [ComVisible(false)]
    public class NewErrorMsgEventArgs : EventArgs
    {
        public readonly ErrorMsgExtended ErrorMsg;
        public NewErrorMsgEventArgs(ErrorMsgExtended errorMsg)
        {
            ErrorMsg = errorMsg;
        }
    }
    #region ErrorMsgExtended

    [ComVisible(false)]
    [Serializable]
    public class ErrorMsgExtended
    {
        public string TypeName { get; set; }
        public string Source { get; set; }
        public DateTime TimeStamp { get; set; }
        public int ThreadHashCode { get; set; }
        public EnError enError { get; set; }
        public string ErrorString { get; set; }
        public bool ReportOnlyOnce { get; set; }
        public Guid ReportOnlyOnceId { get; set; }
        public bool Handled { get; set; }

        public ErrorMsgExtended()
        {
            // Because TimeStamp and ThreadHashCode are set here, they describe where the message
            // object was created, not where it is later added or shown.
            TimeStamp = DateTime.Now;
            ThreadHashCode = System.Threading.Thread.CurrentThread.GetHashCode();
        }

        public override string ToString()
        {
            // Column layout: time as HH:mm:ss:fff, thread hash right-aligned in 4 characters, then
            // type name, source and error code left-aligned in 10, with a null ErrorString printed
            // as empty. The 8-character width on the time never pads, since the time text is 12
            // characters long.
            return
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "{0,8} {1,4} {2,-10} {3,-10}, {4,-10} {5}",
                                TimeStamp.ToString("HH:mm:ss:fff", System.Globalization.CultureInfo.InvariantCulture),
                                ThreadHashCode,
                                TypeName,
                                Source,
                                enError,
                                ErrorString != null ? ErrorString : "");
        }
        public MessageBoxResult MessageBoxShow(Window owner)
        {
            return WELRORA.UtilsManaged.Utils.MessageBoxShow(owner, ErrorString, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }
    }
    #endregion

    #region ErrorMsgContainer

    [ComVisible(false)]
    public class ErrorMsgContainer
    {
        private List<ErrorMsgExtended> errors { get; set; }

        public int ErrorCount
        {
            get
            {
                return errors.Count;
            }
        }

        #region Constructor
        public ErrorMsgContainer()
        {
            errors = new List<ErrorMsgExtended>();
        }
        #endregion

        #region AddErrorMsg
        /// <summary>
        /// The duplicate check applies only when the new message has ReportOnlyOnce set. It
        /// compares ReportOnlyOnceId, Source and TypeName against every stored message, whether or
        /// not that one was flagged. A duplicate is dropped silently.
        /// </summary>
        public void AddErrorMsg(ErrorMsgExtended errorMsg)
        {
            Trace.WriteLine(string.Format("AddErrorMsg('{0}')", errorMsg));
            // The list itself is the lock object, shared by add, remove, get and clear.
            lock (errors)
            {
                bool alreadyAdded = false;
                if (errorMsg.ReportOnlyOnce)
                {
                    foreach (var err in errors)
                    {
                        if (err.ReportOnlyOnceId == errorMsg.ReportOnlyOnceId &&
                            err.Source == errorMsg.Source &&
                            err.TypeName == errorMsg.TypeName)
                        {
                            alreadyAdded = true;
                            break;
                        }
                    }
                }
                if (!alreadyAdded)
                {
                    errors.Add(errorMsg);
                }
            }
        }
        #endregion

        #region R/W methods
        public override string ToString()
        {
            StringBuilder bld = new StringBuilder();
            bld.AppendLine("All errors in collection:");
            for (int i = 0; i < errors.Count; i++)
            {
                // Each line is the three-digit index, such as 005, followed by that message's
                // ToString.
                bld.AppendLine(string.Format(" {0:D3} {1}",i, errors[i]));
            }
            return bld.ToString();
        }
        #endregion

        #region RemoveErrorMsg
        public void RemoveErrorMsg(int index)
        {
            lock (errors)
            {
                // Indexes at or past the end are ignored. A negative index reaches RemoveAt and
                // throws ArgumentOutOfRangeException. Later messages shift down by one.
                if (index < errors.Count)
                {
                    errors.RemoveAt(index); 
                }
            }
        }
        #endregion

        #region GetErrorMsg
        public ErrorMsgExtended GetErrorMsg(int index)
        {
            lock (errors) 
            {
                // Returns null past the end; a negative index still throws from the list indexer.
                if (index < errors.Count) 
                { 
                    return errors[index]; 
                }
                return null; 
            }
        }
        #endregion

        #region Clear
        public void Clear()
        {
            lock(errors)
            {
                errors.Clear();
            }
        }
        #endregion
    }
    #endregion
}

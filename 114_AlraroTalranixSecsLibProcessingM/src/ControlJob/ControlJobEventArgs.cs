using System;
using System.Collections.Generic;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ControlJob
{
    /// <summary>
    /// Base for control job events. Unlike the process job event arguments, Job can be replaced
    /// after construction.
    /// </summary>
    public class ControlJobEventArgs : EventArgs
    {
        public ControlJobObject Job { get; set; }

        public ControlJobEventArgs(ControlJobObject controljob)
        {
            Job = controljob;
        }
    }

    /// <summary>
    /// Command event for PR.
    /// </summary>
    public class ControlJobCommandEventArgs : ControlJobAckEventArgs
    {
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public ControlJobCommand Command { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlJobCommandEventArgs"/> class.
        /// </summary>
        public ControlJobCommandEventArgs(ControlJobObject job, ControlJobCommand cmd)
            : base(job)
        {
            // The command is fixed once the event is created.
            this.Command = cmd;
        }
    }

    /// <summary>
    /// Acka event arguments for PR.
    /// </summary>
    public class ControlJobAckEventArgs : ControlJobEventArgs
    {
        /// <summary>
        /// Gets or sets the HCACk
        /// </summary>
        public bool Acka { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ErrorCollection"/> for the <see cref="PRAck"/>.
        /// </summary>
        public ErrorCollection Errors { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlJobAckEventArgs"/> class.
        /// </summary>
        /// <param name="job"></param>
        public ControlJobAckEventArgs(ControlJobObject job) : base(job)
        {
            // Acka starts true with an empty error list, so an unhandled event acknowledges. A
            // handler rejects by setting Acka to false and adding errors.
            this.Acka = true;

            this.Errors = new ErrorCollection();
        }

        /// <summary>
        /// Geat this event a new <see cref="ErrorItem"/> with the given <paramref name="code"/> and <paramref name="text"/>.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="text"></param>
        public void AddError(ErrorCode code, string text)
        {
            Errors.Add(new ErrorItem(code, text));
        }
    }

    public class ControlJobStateEventArgs : ControlJobEventArgs
    {
        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public ControlJobState Current { get; protected set; }

        /// <summary>
        /// Gets the previous.
        /// </summary>
        /// <value>The previous.</value>
        public ControlJobState Previous { get; protected set; }

        public ControlJobStateEventArgs(ControlJobObject job, ControlJobState previous, ControlJobState current) : base(job)
        {
            // The argument order is previous, then current, the same as ProcessJobStateEventArgs.
            this.Previous = previous;
            this.Current = current;
        }
    }

    public class ControlJobQueueChangedEventArgs : EventArgs
    {
        public List<ControlJobObject> CJQueue { get; protected set; }

        public ControlJobQueueChangedEventArgs(IEnumerable<ControlJobObject> queue)
        {
            // The queue is copied when the event is created, so handlers see the queue at that
            // moment even if it changes later. A null sequence throws.
            CJQueue = new List<ControlJobObject>(queue);
        }
    }
}

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;

namespace Alraro.Logger
{
    /// <summary>
    /// This class is the data class for the log message.
    /// The ID is the unique identification number of the log message.
    /// The DateTime is the date and time of creation of the LogMessage object.
    /// The Severity defines how severe the message is.
    /// The Logger defines which Logger sent the message.
    /// The Message is the message to be displayed.
    /// You need to provide the Logger, the Message and the Severity in the constructor.
    /// </summary>
    /// <example>
    /// <code>
    /// LogMessage newMsg = new LogMessage("MyApp", "This is a log message example", Severity.Info);
    /// </code>
    /// </example>
    [Serializable()]
    public class LogMessage
    {
        #region Public Attributes

        public Guid ID { get; private set; }
        public DateTime Time { get; private set; }
        public Severity Severity { get; private set; }
        public string Logger { get; private set; }
        public string Message { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Leaves every property at its default; the other constructors are the ones that set ID,
        /// Time and the text fields.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogMessage()
        {
            
        }
        
        /// <summary>
        /// The constructor with which a new log message can be created
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        public LogMessage(string logger, string message, Severity severity)
        {
            // Each message gets a new ID; Time is local time at creation.
            ID = Guid.NewGuid();
            Time = DateTime.Now;
            Message = message;
            this.Severity = severity;
            this.Logger = logger;
        }

        /// <summary>
        /// This constructor must be only used internally. Don't set the time yourself, it will
        /// field the whole logging mechanism.
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="message"></param>
        /// <param name="severity"></param>
        /// <param name="dt"></param>
        internal LogMessage(string logger, string message, Severity severity, DateTime dt) : this(logger, message, severity)
        {
            // The chained constructor already set Time to now; this overrides it with dt.
            this.Time = dt;
        }

        /// <summary>
        /// We can set the time of the message, but this can be dangerous
        /// so we hide the option for other programmers, use only internally.
        /// </summary>
        /// <param name="dt"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetDateTime(DateTime dt)
        {
            Time = dt;
        }

        /// <summary>
        /// We can set the message, but this can be dangerous
        /// so we hide the option for other programmers.
        /// </summary>
        /// <param name="msg"></param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetMessage(string msg)
        {
            Message = msg;
        }

        /// <summary>
        /// Define the String conversion
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Severity is left-aligned in 7 characters, e.g. "14:03:07.250 [Info   ][MyApp]:
            // started".
            return string.Format("{0} [{1,-7}][{2}]: {3}", Time.ToString("HH:mm:ss.fff"), Severity.ToString(), Logger.ToString(), Message);
        }

        /// <summary>
        /// Return the log message as a byte array
        /// </summary>
        /// <returns>The Log message as byte[]</returns>
        public byte[] ToByteArray()
        {
            List<byte> bytes = new List<byte>();
            UTF8Encoding enc = new UTF8Encoding();

            // Layout: time of day, logger, severity, message, each followed by a tab (byte 9),
            // then a single 0 byte. The date is not stored.
            bytes.AddRange(enc.GetBytes(this.Time.ToString("HH:mm:ss.fff")));
            bytes.Add(9);

            bytes.AddRange(enc.GetBytes(Logger));
            bytes.Add(9);
            bytes.AddRange(enc.GetBytes(Severity.ToString()));
            bytes.Add(9);
            bytes.AddRange(enc.GetBytes(Message));
            bytes.Add(9);
            bytes.Add(0);

            return bytes.ToArray();
        }

        /// <summary>
        /// Return a log message from a byte array
        /// </summary>
        /// <param name="bytes">The LogMessage as byte Array</param>
        /// <returns></returns>
        public static LogMessage FromByteArray(byte[] bytes)
        {
            // An empty array gives null.
            if (bytes.Length == 0) return null;

            try
            {
                UTF8Encoding enc = new UTF8Encoding();
                string str = enc.GetString(bytes, 0, bytes.Length);
                string[] parts = str.Split('\t');

                List<string> tokeep = new List<string>( );
                foreach( string part in parts )
                {
                    // Empty parts are dropped, so an empty logger or message shifts later fields
                    // and parsing usually fails; a tab inside the message splits it, and only the
                    // text before the first tab is kept.
                    if( !string.IsNullOrEmpty(part) )
                    {
                        tokeep.Add( part );
                    }
                }
                parts = tokeep.ToArray();
                
                // Fewer than four non-empty fields cannot form a message.
                if (parts.Length < 4) return null;

                // Severity names are matched case-insensitively; an unknown name throws and makes
                // the method return null.
                Severity sev = (Severity)Enum.Parse(typeof(Severity), parts[2], true);

                int h, m, s, ms;
                // Fixed offsets of "HH:mm:ss.fff": e.g. "14:03:07.250" gives h=14, m=3, s=7,
                // ms=250.
                h = int.Parse(parts[0].Substring(0, 2));
                m = int.Parse(parts[0].Substring(3, 2));
                s = int.Parse(parts[0].Substring(6, 2));
                ms = int.Parse(parts[0].Substring(9, 3));

                // Only the time of day is carried, so the date is fixed at 1 January 2000.
                DateTime dt = new DateTime(2000, 1, 1, h,m,s,ms);

               // The constructor assigns a new ID, so the ID of the message that was packed is not
               // restored.
               LogMessage msg = new LogMessage(parts[1], parts[3], sev) { Time=dt};
                return msg;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// A single shared instance created once, with empty logger and message text and Debug
        /// severity.
        /// </summary>
        public static LogMessage ExitMessage = new LogMessage("", "", Severity.Debug);
    }
}

using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The comment entry provides the feature of attaching a comment to a single command.
    /// </summary>
    [System.Serializable]
    public class CommentEntry : AutomationEntry
    {
        /// <summary>
        /// Backing field for Comment; a null value is shown as empty text in messages and the
        /// description.
        /// </summary>
        private string _Comment;
        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Comment; }
        }

        /// <summary>
        /// Comment available for the CommentEntry.
        /// </summary>
        public string Comment
        {
            get { return _Comment; }
            set
            {
                if (_Comment != value)
                {
                    _Comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the CommentEntry class
        /// </summary>
        public CommentEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.Comment;
        }

        /// <summary>
        /// Reports the comment as run automation message.
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // A null comment is reported as empty quotes.
            SetRunAutomationMessage($"Automation comment: '{Comment}'");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            return "Comment entry, comment: '" + Comment + "'";
        }
    }
}

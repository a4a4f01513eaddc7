/*
 * Automation step that only carries text: executing it posts the comment as a run automation
 * message and does nothing else.
 */
namespace AutomationModel
{
  using System.Windows;
  using System.Xml.Serialization;

  /// <summary>
  /// An automation entry holding a comment
  /// </summary>
  [System.Serializable]
  public class CommentEntry : AutomationEntry
  {
    [System.Xml.Serialization.XmlIgnore]
    public override string TypeName => Resources.Comment;

    private string _Comment;
    /// <summary>
    /// The comment of automation entry
    /// </summary>
    public string Comment
    {
      get
      {
        return _Comment;
      }
      set
      {
        // PropertyChanged is raised only when the text actually changes.
        if (this._Comment != value)
        {
          this._Comment = value;
          OnPropertyChanged("Comment");
        }
      }
    }

    public CommentEntry()
    {
      CommandType = 20;
    }

    public override void Execute(bool safeZHeight = true)
    {
      // A null comment is formatted as empty quotes.
      SetRunAutomationMessage(string.Format("Automation comment: '{0}'", Comment));
    }

    public override UIElement GetEditControl()
    {
      return new UserControlEditComment(this);
    }
    public override string ToString()
    {
      return string.Format("Comment entry, comment: {0}", Comment);
    }
  }
}

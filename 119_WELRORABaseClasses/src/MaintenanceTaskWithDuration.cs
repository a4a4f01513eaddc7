using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.BaseClasses
{
    /// <summary>
    /// A maintenance task whose settings are stored with its owner's configuration: the owner
    /// writes the task's element and calls WriteXml inside it, and calls ReadXml with the reader on
    /// that element. Each setting is one child element, handled by ReadXMLElement.
    /// Run through IMaintenanceTask (the cleanup and maintenance screens), the task keeps how long
    /// its last execution took (Duration) and when it was last saved (LastSave).
    /// </summary>
    public abstract partial class MaintenanceTaskWithDuration : IMaintenanceTask, IXmlSerializable, INotifyPropertyChanged
    {
        public abstract string Description { get; }

        public abstract void Execute(ISensorController sensorController, IMoveZWithTDDetection moveZWithTDDetection, CancellationToken cancellationToken);

        private TimeSpan _duration;
        public TimeSpan Duration
        {
            get { return _duration; }
            private set
            {
                _duration = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Duration)));
            }
        }

        private DateTime _lastSave;
        public DateTime LastSave
        {
            get { return _lastSave; }
            private set
            {
                _lastSave = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastSave)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void IMaintenanceTask.Execute(ISensorController sensorController, IMoveZWithTDDetection moveZWithTDDetection, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                Execute(sensorController, moveZWithTDDetection, cancellationToken);
            }
            finally
            {
                Duration = stopwatch.Elapsed;
            }
        }

        void IMaintenanceTask.Save()
        {
            Save();
            LastSave = DateTime.Now;
        }

        /// <summary>
        /// A task without settings to edit has no UI element.
        /// </summary>
        public virtual UIElement GetUIElement()
        {
            return null;
        }

        public abstract void Save();

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the child elements up to the end of the task's own element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }

            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.Name;
                    if (!ReadXMLElement(elementName, reader))
                    {
                        XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads one setting; returns false for an element the task does not know.
        /// </summary>
        public virtual bool ReadXMLElement(string elementName, XmlReader reader)
        {
            return false;
        }

        public virtual void WriteXml(XmlWriter writer)
        {
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SigmaTek.Base
{
    /// <summary>
    /// What a PLC reports about its application, handed to the servers when they are created so
    /// they can leave out objects an older PLC project does not have.
    /// </summary>
    public class SigmaTecServerConfigurationInfoBase
    {
        public string ApplicationName { get; set; }
        public string ProjectRevision { get; set; }
    }

    /// <summary>
    /// A server (a class instance) in the PLC program, holding its objects (variables). Object
    /// properties that are still null when the server is made are created here with the property
    /// name as object name; allServerObjects lists the objects that are resolved, read and
    /// monitored.
    /// </summary>
    public abstract class SigmaTekServer : SimpleINotifyPropertyChangedImplementation, IDisposable
    {
        private const string defaultFormat = "{0,-41} : {1}";

        protected List<SigmaTekObject> allServerObjects;

        /// <summary>
        /// Whether writes and reads of this server are logged.
        /// </summary>
        protected bool log = true;

        private string _serverName;

        public string ServerName
        {
            get => _serverName;
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    OnPropertyChanged(nameof(ServerName));
                }
            }
        }

        public virtual UIElement UIElementManualControl => null;

        protected SigmaTekServer()
        {
            CreateObjects();
        }

        /// <summary>
        /// Takes the value of one of its objects that the PLC reported.
        /// </summary>
        public abstract void Parse(string format, string variableName, string objectName, uint value);

        /// <summary>
        /// Resolves the address of every object and reads the ones that are monitored.
        /// </summary>
        public virtual void Initialize(SigmaTekBase sigmaTekBase, string format)
        {
            foreach (SigmaTekObject sigmaTekObject in allServerObjects ?? new List<SigmaTekObject>())
            {
                if (sigmaTekObject == null)
                {
                    continue;
                }
                sigmaTekObject.ResolveObjectAddress(ServerName, sigmaTekBase);
                if (sigmaTekObject.Monitor)
                {
                    sigmaTekObject.Update(sigmaTekBase, readIfNeeded: false, logMessage: false);
                    sigmaTekBase.LogReceive(string.Format(format ?? defaultFormat, "'" + sigmaTekObject.FullName + "'", sigmaTekObject.ToString()));
                }
            }
        }

        /// <summary>
        /// Fills allServerObjects, when the server has not done so, with the objects its
        /// properties hold.
        /// </summary>
        protected virtual void CreateAllServers(SigmaTecServerConfigurationInfoBase configInfo)
        {
            if (allServerObjects == null)
            {
                allServerObjects = ObjectProperties()
                    .Select(p => p.GetValue(this) as SigmaTekObject)
                    .Where(o => o != null)
                    .ToList();
            }
        }

        /// <summary>
        /// Makes each server's object list, then resolves and reads its objects.
        /// </summary>
        public static void InitializeAllServers(SigmaTekBase sigmaTekBase, IEnumerable<SigmaTekServer> servers,
            string format = defaultFormat, SigmaTecServerConfigurationInfoBase configInfo = null)
        {
            foreach (SigmaTekServer server in servers)
            {
                if (server == null)
                {
                    continue;
                }
                server.CreateAllServers(configInfo);
                server.Initialize(sigmaTekBase, format);
            }
        }

        /// <summary>
        /// The objects of all servers that go into the refresh list, in server order.
        /// </summary>
        public static List<SigmaTekObject> GetObjectsToMonitor(IEnumerable<SigmaTekServer> servers)
        {
            var objectsToMonitor = new List<SigmaTekObject>();
            foreach (SigmaTekServer server in servers)
            {
                if (server?.allServerObjects == null)
                {
                    continue;
                }
                objectsToMonitor.AddRange(server.allServerObjects.Where(o => o != null && o.MonitorContinuously));
            }
            return objectsToMonitor;
        }

        /// <summary>
        /// Gives the object named objectName the value the PLC reported and logs it.
        /// </summary>
        protected void UpdateObject(SigmaTekBase sigmaTekBase, string format, string variableName, string objectName, uint value)
        {
            SigmaTekObject sigmaTekObject = allServerObjects?.FirstOrDefault(o => o != null && o.ObjectName == objectName);
            if (sigmaTekObject == null)
            {
                throw new SigmaTekException($"... '{variableName}' skipped", ApplicationErrors.ObjectNotFound);
            }
            sigmaTekObject.Update(value);
            sigmaTekBase?.LogReceive(string.Format(format ?? defaultFormat, "'" + variableName + "'", sigmaTekObject.ToString()));
        }

        /// <summary>
        /// Writes the server's settings as child elements.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
        }

        /// <summary>
        /// Reads the child elements of the server's element, each through
        /// ReadXMLElementAndUpdateServerChannel.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlUtils.ReadXml(reader, (r, elementName) => ReadXMLElementAndUpdateServerChannel(elementName, r));
        }

        /// <summary>
        /// Takes one setting from XML and sends it to the PLC; false when the element is unknown.
        /// </summary>
        protected virtual bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
        {
            XmlUtils.HandleUnhandledElement(reader, elementName, GetType(), false, true);
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private IEnumerable<PropertyInfo> ObjectProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => typeof(SigmaTekObject).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0);
        }

        private void CreateObjects()
        {
            foreach (PropertyInfo property in ObjectProperties())
            {
                // Properties declared with a setter are filled through their declaring type, so a
                // private setter of a base class is found too.
                PropertyInfo declared = property.DeclaringType.GetProperty(property.Name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                MethodInfo setter = declared?.GetSetMethod(true);
                Type type = property.PropertyType;
                if (setter == null || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || property.GetValue(this) != null)
                {
                    continue;
                }
                var sigmaTekObject = (SigmaTekObject)Activator.CreateInstance(type);
                sigmaTekObject.ObjectName = property.Name;
                setter.Invoke(this, new object[] { sigmaTekObject });
            }
        }
    }
}

/*
 * Keeps a process-wide registry of object-service objects, grouped by runtime type and keyed by
 * object ID, and answers SECS stream 14 requests against it. Registry access goes through one
 * shared lock. The containers for TraceInstance are created in the constructor, and any other type
 * is added through RegisterService. Incoming transactions reach PostSecsMessage, go through an
 * ActiveMessageQueue, and come back on its event to ProcessMessage, which picks a handler by
 * function number. Each handler builds a secondary message, attaches it to the transaction, and
 * sends it with a 5000 timeout only while CommunicationStateModel reports communicating. The
 * handlers find object types by reflecting over loaded assemblies for OssObjectAttribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alraro.Logger;
using Alraro.Talranix.SecsLib.Gem.Behavior.Communication;
using Alraro.Talranix.SecsLib.Gem.Behavior.TraceReports;
using Alraro.Talranix.SecsLib.Items;
using Alraro.Talranix.SecsLib.Common;
using Alraro.Talranix.SecsLib.Common.Utils;
using Alraro.Talranix.SecsLib.Data.Messages;
using Alraro.Talranix.SecsLib.Common.CustomAttributes;
using Alraro.Talranix.SecsLib.Data.Transaction;
using Alraro.Talranix.SecsLib.Data;

namespace Alraro.Talranix.SecsLib.ObjectServices
{
    /// <summary>
    /// A singleton that is both the object registry (IObjectManagement) and the consumer of stream
    /// 14 messages; ObjectManager simply returns the same instance.
    /// </summary>
    public class OssObjectService : IObjectManagement, Gem.Behavior.IMessageConsumer, IDisposable
    {
        /// <summary>
        /// Created eagerly by the static initializer, so the private constructor runs once, before
        /// the first use of the class.
        /// </summary>
        private static OssObjectService _instance = new OssObjectService();

        public static OssObjectService Instance
        {
            get
            {
                return _instance;
            }
        }

        public IObjectManagement ObjectManager
        {
            get
            {
                return this;
            }
        }

        private MessageHandler messageHandler;
        private ActiveMessageQueue messageQueue;
        
        /// <summary>
        /// One inner dictionary per exact runtime type, keyed by ObjId. Lookups use obj.GetType()
        /// or typeof(T), so an object is found only under its own concrete type, and an
        /// unregistered type throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Type, IDictionary<string, OssObject>> dict = new Dictionary<Type, IDictionary<string, OssObject>>();

        /// <summary>
        /// Hands out the live inner dictionary, not a copy, so callers reach it outside
        /// instanceLock; an unregistered type throws KeyNotFoundException.
        /// </summary>
        public IDictionary<string, OssObject> this[Type type]
        {
            get
            {
                return dict[type];
            }
        }

        /// <summary>
        /// Guards dict and its inner dictionaries for the methods that take it; Contains does not
        /// take it.
        /// </summary>
        private object instanceLock = new object();

        public event EventHandler<OssObjectEventArgs> ObjectCreated;
        public event EventHandler<OssObjectEventArgs> ObjectDeleted;

        private ILogger logger;

        #region CTOR
        /// <summary>
        /// Only TraceInstance gets a container here; every other type must go through
        /// RegisterService before objects of it can be added or queried.
        /// </summary>
        private OssObjectService() {

            dict.Add(typeof(TraceInstance), new Dictionary<string, OssObject>());

            logger = Alraro.Logger.LogManager.GetInstance().CreateLogger("OSS");

            // Create MessageQueue
            messageQueue = new ActiveMessageQueue();       
            // Both handlers are attached in the constructor, so the queue already has its receiver
            // and sender wired when the singleton becomes reachable.
            messageQueue.NewMessageReceived += messageQueue_NewMessageReceived;
            messageQueue.SendMessageEvent += messageQueue_SendMessageEvent;
        }

        
        #endregion

        #region IDisposable Member

        /// <summary>
        /// Disposes every registered object under the lock and then stops the queue; the
        /// dictionaries keep their entries.
        /// </summary>
        public void Dispose()
        {
            lock (instanceLock)
            {
                foreach (var col in dict)
                {
                    foreach (var pair in col.Value)
                    {
                        pair.Value.Dispose();
                    }
                }
            }

            if (messageQueue != null)
            {
                messageQueue.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Linear search through each type's collection in dictionary order; the first collection
        /// holding the ID wins, and null comes back when none does.
        /// </summary>
        public OssObject GetObject(string objID)
        {
            lock (instanceLock)
            {
                foreach (var col in dict)
                {
                    OssObject obj = col.Value.FirstOrDefault(p => p.Key == objID).Value;
                    if (obj != null)
                    {
                        return obj;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Direct keyed lookup in T's own collection; a registered T with no such ID returns null,
        /// while an unregistered T throws.
        /// </summary>
        public T GetObject<T>(string objID) where T : OssObject
        {
            lock (instanceLock)
            {
                if (dict[typeof(T)].ContainsKey(objID))
                {
                    return dict[typeof(T)][objID] as T;
                }
                return null;
            }
        }

        /// <summary>
        /// Expects at most one match. For example, if two objects satisfy the predicate, Count() is
        /// 2 and the method throws; with zero matches it returns null.
        /// </summary>
        public T GetObject<T>(Func<T, bool> predicate) where T : OssObject
        {
            lock (instanceLock)
            {
                IEnumerable<T> i =
                    from oss in dict[typeof(T)].Values
                    where predicate(oss as T)
                    select oss as T;

                // Count() and the foreach below each run the query, so the predicate is evaluated
                // twice per object.
                if (i.Count() > 1)
                {
                    throw new Exception("more than one object, with the given predicate exists!");
                }

                foreach (var o in i)
                {
                    return o;
                }
                
                
                return null;
            }
        }

        /// <summary>
        /// As an iterator, this method takes the lock on the first MoveNext, not at call time, and
        /// holds it until enumeration ends or the enumerator is disposed.
        /// </summary>
        public IEnumerable<T> GetObjects<T>() where T : OssObject
        {
            lock (instanceLock)
            {
                foreach (var oss in dict[typeof(T)])
                {
                    yield return oss.Value as T;
                }
            }
        }


        /// <summary>
        /// The query is deferred: the predicate runs only when the caller enumerates the result,
        /// after this method has returned.
        /// </summary>
        public IEnumerable<T> GetObjects<T>(Func<T, bool> predicate) where T : OssObject
        {
            lock (instanceLock)
            {
                return from oss in dict[typeof(T)].Values
                       where predicate(oss as T)
                       select oss as T;
            }
        }

        /// <summary>
        /// Returns false and leaves the registry unchanged when the ID already exists under the
        /// object's type; an ID used under a different type is not checked here.
        /// </summary>
        public bool Add(OssObject obj)
        {
            lock (instanceLock)
            {
                if (dict[obj.GetType()].ContainsKey(obj.ObjId))
                {
                    return false;
                }
                
                dict[obj.GetType()].Add(obj.ObjId, obj);
                return true;
            }
        }

        /// <summary>
        /// Empties every type's collection but keeps the registered types, so later Add calls still
        /// find their containers.
        /// </summary>
        internal void Clear()
        {
            lock (instanceLock)
            {
                foreach (var cols in dict)
                {
                    cols.Value.Clear();
                }
            }
        }

        internal void Clear<T>()
        {
            lock (instanceLock)
            {
                dict[typeof(T)].Clear();
            }
        }

        /// <summary>
        /// Checks every type's collection, so an ID counts as taken whatever type holds it; the
        /// stream 14 handlers rely on this before GetObject(string).
        /// </summary>
        internal bool Contains(string objID)
        {
            foreach (var c in dict)
            {
                if (c.Value.Any(p => p.Key.Equals(objID)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the string overload, this checks only the object's own type and throws for an
        /// unregistered type.
        /// </summary>
        internal bool Contains(OssObject obj)
        {
            return dict[obj.GetType()].ContainsKey(obj.ObjId);
        }

        /// <summary>
        /// Removal is by the object's ID within its runtime type's collection; an absent ID is
        /// ignored.
        /// </summary>
        public void Remove(OssObject obj)
        {
            lock (instanceLock)
            {
                dict[obj.GetType()].Remove(obj.ObjId);
            }
        }

        public void Remove<T>(Func<T, bool> predicate) where T : OssObject
        {
            lock (instanceLock)
            {
                // The values are copied into a new List first, so removing entries in the loop
                // below does not change the dictionary being enumerated.
                var l = from oss in new List<OssObject>(dict[typeof(T)].Values)
                        where predicate(oss as T)
                        select oss;

                foreach (OssObject obj in l)
                {
                    dict[typeof(T)].Remove(obj.ObjId);
                }
            }
        }

        #region MessageConsumer Member

        /// <summary>
        /// Stored handler that every Process* method and the queue's send event use for replies; it
        /// must be set before any reply is sent.
        /// </summary>
        void Gem.Behavior.IMessageConsumer.SetMessageHandler(Alraro.Talranix.SecsLib.Gem.Behavior.Communication.MessageHandler handler)
        {
            this.messageHandler = handler;
        }

        /// <summary>
        /// Messages are queued only while the queue exists and is not stopped; otherwise they are
        /// dropped without a reply.
        /// </summary>
        void Gem.Behavior.IMessageConsumer.PostSecsMessage(Data.Transaction.Transaction transaction)
        {
            if (messageQueue != null && !messageQueue.Stopped)
            {
                messageQueue.DispatchMessage(transaction);
            }
        }

        /// <summary>
        /// Declares that this consumer takes stream 14 messages.
        /// </summary>
        Alraro.Talranix.SecsLib.Common.MessageIdentifier Alraro.Talranix.SecsLib.Gem.Behavior.IMessageConsumer.GetIdentifier()
        {
            return MessageIdentifier.S14;
        }

        #endregion

        /// <summary>
        /// Adds the caller's own dictionary instance as the container for T; registering the same T
        /// twice throws from Dictionary.Add.
        /// </summary>
        public void RegisterService<T, K>(K dict)
            where K : IDictionary<string, OssObject>
        {
            this.dict.Add(typeof(T), dict);

            logger.Info("Registered Type: {0}", typeof(T).ToString());
        }

        /// <summary>
        /// Runs when the queue hands back a dispatched transaction, which keeps the request
        /// handling on the queue's side rather than the poster's.
        /// </summary>
        void messageQueue_NewMessageReceived(object sender, MessageQueueEventArgs e)
        {
            ProcessMessage(e.Transaction);
        }

        /// <summary>
        /// Sends outgoing transactions from the queue with the same 5000 timeout and communicating
        /// check as the direct replies.
        /// </summary>
        void messageQueue_SendMessageEvent(object sender, MessageQueueEventArgs e)
        {
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(e.Transaction, 5000);
            }
        }

        /// <summary>
        /// Any exception from a handler, including malformed items and missing registrations, is
        /// logged here with the stream and function, and no reply is sent. Function numbers other
        /// than the six below are ignored.
        /// </summary>
        private void ProcessMessage(Transaction transaction)
        {
            try
            {
                if (transaction.Primary.IsMessage(14, 1)) // GetAttribute
                {
                    ProcessGetAttribute(transaction);
                }
                else if (transaction.Primary.IsMessage(14, 3)) // SetAttribute
                {
                    ProcessSetAttribute(transaction);
                }
                else if (transaction.Primary.IsMessage(14, 5)) // GetType
                {
                    ProcessGetType(transaction);
                }
                else if (transaction.Primary.IsMessage(14, 7))
                {
                    // Function 7 returns attribute names per object type, and functions 9 and 11
                    // create and delete objects.
                    ProcessGetAttributeName(transaction);
                }
                else if (transaction.Primary.IsMessage(14, 9))
                {
                    ProcessCreateObject(transaction);
                }
                else if (transaction.Primary.IsMessage(14, 11))
                {
                    ProcessDeleteObject(transaction);
                }

            }
            catch (Exception ex)
            {
                logger.Error("Can't process [S{0}F{1}], maybe wrong data format!?" + Environment.NewLine + ex, 
                    transaction.Primary.Stream, transaction.Primary.Function);
            }
        }

        /// <summary>
        /// Reads items[0] spec, [1] type, [2] object IDs and [4] attribute names; items[3] is not
        /// read. Objects can come from the IDs, or from the whole type when no ID matches.
        /// </summary>
        private void ProcessGetAttribute(Transaction transaction)
        {
            ListItem items = transaction.Primary.Item as ListItem;
            Dictionary<string, Dictionary<string, object>> retAttr = new Dictionary<string, Dictionary<string, object>>();
            ObjectAcknowledge ack = ObjectAcknowledge.Acknowledge;
            ErrorCollection err = new ErrorCollection();
            List<OssObject> objs = new List<OssObject>();
            List<string> attributes = new List<string>();

            string objSpec = items[0].ToString();
            string objType = items[1].ToString();
            var objIDs = items[2] as ListItem;
            // Each ID must be an AsciiItem, otherwise the cast throws. Unknown IDs add an error
            // but do not stop the scan.
            foreach (AsciiItem objID in objIDs.Items)
            {
                if(Contains(objID.Value))
                {
                    objs.Add(GetObject(objID.Value));
                }
                else
                {
                    err.Add(new ErrorItem(ErrorCode.INVALID_OBJECT_SPECIFIER, "No object with this ID: '" + objID.Value + "'"));
                }
            }

            // Runs when no listed ID resolved, which includes an empty ID list. For example, IDs
            // "A" and "B" that both are unknown give two errors, and then every object of the
            // named type is added.
            if (objs.Count == 0)
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type t in asm.GetTypes())
                    {
                        OssObjectAttribute[] attrs
                            = (OssObjectAttribute[])t.GetCustomAttributes(typeof(OssObjectAttribute), false);
                        if (attrs.Length > 0)
                        {
                            // The type name must equal the attribute's ObjType string exactly;
                            // dict[t] throws if the attributed type was never registered.
                            if (((OssObjectAttribute)attrs[0]).ObjType.ToEnumValueString().Equals(objType))
                            {
                                foreach (var o in dict[t].Values)
                                {
                                    objs.Add(o);
                                }
                            }
                        }
                    }
                }
            }
            
            var attrNames = items[4] as ListItem;
            foreach (AsciiItem obj in attrNames.Items)
            {
                attributes.Add(obj.Value);
            }

            
            foreach (var o in objs)
            {
                Dictionary<string, object> map = new Dictionary<string, object>();
                // With names given, each is matched to the AttributeID of a property's first
                // AttributeDefinitionAttribute, and an unmatched name adds an error while the
                // others are still reported.
                if (attributes.Count > 0)
                {
                    foreach (string k in attributes)
                    {
                        object v = null;

                        // Reflection runs again for every object and every requested name; the
                        // first matching property stops the search.
                        PropertyInfo[] props = o.GetType().GetProperties();
                        bool rightAttributeID = false;
                        foreach (PropertyInfo info in props)
                        {
                            AttributeDefinitionAttribute[] attrInfos
                                = (AttributeDefinitionAttribute[])info.GetCustomAttributes(typeof(AttributeDefinitionAttribute), true);
                            if (attrInfos.Length > 0)
                            {
                                if (attrInfos[0].AttributeID.Equals(k))
                                {
                                    rightAttributeID = true;
                                    v = info.GetValue(o, null);

                                    break;
                                }
                            }
                        }
                        if (rightAttributeID)
                        {
                            map.Add(k, v);
                        }
                        else
                        {
                            err.Add(new ErrorItem(ErrorCode.INVALID_OBJECT_SPECIFIER, "No attribute with the ID: '" + k + "' in objID: '" + o.ObjId + "'"));
                        }
                    }

                    // Keyed by ObjId, so the same object listed twice makes Add throw, which ends
                    // in ProcessMessage's log with no reply.
                    retAttr.Add(o.ObjId, map);
                }
                else
                {
                    // With no names requested, every public property is returned under its
                    // property name rather than its AttributeID, whether it carries
                    // AttributeDefinitionAttribute or not.
                    foreach (PropertyInfo info in o.GetType().GetProperties())
                    {
                        if (info != null)
                        {
                            object v = null;
                            v = info.GetValue(o, null);
                            map.Add(info.Name, v);
                        }
                    }
                    retAttr.Add(o.ObjId, map);
                }
            }
            
            // A single error anywhere denies the whole reply, although the values found so far are
            // still sent with it.
            if(err.Count > 0)
            {
               ack = ObjectAcknowledge.DeniedAtLeastOneObjectSpecified;
            }

            var primary = GetAttributeDataMessage.Create(retAttr, ack, err);
            transaction.AddSecondary(primary);
            logger.Debug(transaction.Secondary.ToShortString());
            
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(transaction, 5000);
            }
        }


        /// <summary>
        /// Reads items[0] spec, [1] type, [2] object IDs and [3] a list of name and value pairs,
        /// and writes matching attributes on every resolved object.
        /// </summary>
        private void ProcessSetAttribute(Transaction transaction)
        {
            ListItem items = transaction.Primary.Item as ListItem;
            Dictionary<string, Dictionary<string, object>> retAttr = new Dictionary<string, Dictionary<string, object>>();
            ObjectAcknowledge ack = ObjectAcknowledge.Acknowledge;
            ErrorCollection err = new ErrorCollection();
            List<OssObject> objs = new List<OssObject>();
            Dictionary<string, object> attr = new Dictionary<string, object>();


            string objSpec = items[0].ToString();
            string objType = items[1].ToString();
            var objIDs = items[2] as ListItem;
            foreach (AsciiItem objID in objIDs.Items)
            {
                if (Contains(objID.Value))
                {
                    objs.Add(GetObject(objID.Value));
                }
                else
                {
                    err.Add(new ErrorItem(ErrorCode.INVALID_OBJECT_SPECIFIER, "No object with this ID: '" + objID.Value + "'"));
                }
            }

            // There is no type-wide fallback here; no resolved object only adds an error.
            if (objs.Count == 0)
            {
                err.Add(new ErrorItem(ErrorCode.INVALID_OBJECT_SPECIFIER, "No objects to change"));
            }
            
            // Each entry must be a ListItem of name and value; a repeated name makes attr.Add
            // throw.
            var attrs = items[3] as ListItem;
            foreach(ListItem kv in attrs.Items)
            {
                attr.Add(kv[0].ToString(), kv[1]);
            }

            if (attr.Count == 0)
            {
                err.Add(new ErrorItem(ErrorCode.INVALID_ATTRIBUTE_SPECIFIER, "No attributes to change"));
            }

            foreach (var o in objs)
            {
                Dictionary<string, object> map = new Dictionary<string, object>();
                foreach(var kv in attr)
                {
                    string k = kv.Key;
                    object v = kv.Value;

                    PropertyInfo[] props = o.GetType().GetProperties();
                    bool rightAttributeID = false;
                    foreach (PropertyInfo info in props)
                    {
                        AttributeDefinitionAttribute[] attrInfos
                            = (AttributeDefinitionAttribute[])info.GetCustomAttributes(typeof(AttributeDefinitionAttribute), true);
                        if (attrInfos.Length > 0)
                        {
                            if (attrInfos[0].AttributeID.Equals(k))
                            {
                                rightAttributeID = true;

                                // An attribute whose Access is not RW is reported as read-only and
                                // left unchanged; the submitted item is still echoed in the result
                                // map.
                                if(attrInfos[0].Access != Common.CustomAttributes.Access.RW)
                                {
                                    err.Add(new ErrorItem(ErrorCode.ATTRIBUTE_READ_ONLY, "The attribtue '" + attrInfos[0].AttributeID + "' is ReadOnly!"));                         
                                }
                                else if (info.PropertyType == typeof(string))
                                {
                                    // Only string properties are written, from the Item's Value,
                                    // and the value echoed back is re-read from the property. A
                                    // writable attribute of any other type is matched but not
                                    // changed, and the raw item is echoed.
                                    Item itemValue = v as Item;
                                    info.SetValue(o, itemValue.Value, null);
                                    v = info.GetValue(o, null);
                                }
                                break;
                            }
                        }
                    }
                    // Unknown names are reported per object, so the same bad name sent for three
                    // objects yields three errors.
                    if (rightAttributeID)
                    {
                        map.Add(k, v);
                    }
                    else
                    {
                        err.Add(new ErrorItem(ErrorCode.INVALID_OBJECT_SPECIFIER, "No attribute with the ID: '" + k + "' in objID: '" + o.ObjId + "'"));
                    }
                    
                }
                
                retAttr.Add(o.ObjId, map);
            }

            if (err.Count > 0)
            {
                ack = ObjectAcknowledge.DeniedAtLeastOneObjectSpecified;
            }
            
            // The reply reports each object's map together with the combined acknowledge and
            // errors.
            var primary = SetAttributeDataMessage.Create(retAttr, ack, err);
            transaction.AddSecondary(primary);
            logger.Debug(transaction.Secondary.ToShortString());
            
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(transaction, 5000);
            }
        }

        /// <summary>
        /// Lists the matching object type names found by reflection over loaded assemblies; the
        /// registry is not consulted, so types without instances are listed too.
        /// </summary>
        private void ProcessGetType(Transaction transaction)
        {
            AsciiItem item = transaction.Primary.Item as AsciiItem;
            List<string> mdl = new List<string>();
            ObjectAcknowledge ack = ObjectAcknowledge.Acknowledge;
            ErrorCollection err = new ErrorCollection();

            // Only the text before the first ':' is used as the pattern; text without a ':' is
            // used whole.
            string getMdl = item.ToString().Split(':')[0];
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in asm.GetTypes())
                {
                    OssObjectAttribute[] attrs
                        = (OssObjectAttribute[])t.GetCustomAttributes(typeof(OssObjectAttribute), false);
                    if (attrs.Length > 0)
                    {
                        // Each attributed type whose ObjType string passes MString.CompareWWc
                        // against the pattern adds one entry, so two types with the same ObjType
                        // produce it twice.
                        if (MString.CompareWWc(getMdl, ((OssObjectAttribute)attrs[0]).ObjType.ToEnumValueString()))
                            mdl.Add(((OssObjectAttribute)attrs[0]).ObjType.ToEnumValueString());
                    }
                }
            }

            var primary = GetTypeDataMessage.Create(mdl, ack, err);
            transaction.AddSecondary(primary);
            logger.Debug(transaction.Secondary.ToShortString());
            
            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(transaction, 5000);
            }
        }

        /// <summary>
        /// Reads items[1] as a list of type names or patterns; items[0] is read into objType but
        /// not used. For each attributed type that matches a pattern, returns the AttributeIDs of
        /// its properties.
        /// </summary>
        private void ProcessGetAttributeName(Transaction transaction)
        {
            ListItem items = transaction.Primary.Item as ListItem;
            Dictionary<string, List<string>> mdlAttrNames = new Dictionary<string, List<string>>();
            ObjectAcknowledge ack = ObjectAcknowledge.Acknowledge;
            ErrorCollection err = new ErrorCollection();

            string objType = items[0].ToString();
            List<string> getAttrNames = new List<string>();
            var objIDs = items[1] as ListItem;
            foreach (AsciiItem objID in objIDs.Items)
            {
                getAttrNames.Add(((AsciiItem)objID).ToString());
            }

            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in asm.GetTypes())
                {
                    OssObjectAttribute[] ossObjAttrs
                        = (OssObjectAttribute[])t.GetCustomAttributes(typeof(OssObjectAttribute), false);
                    if (ossObjAttrs.Length > 0)
                    {
                        foreach (string objAttrName in getAttrNames)
                        {
                            // A new list for each pattern, filled only when that pattern matches
                            // the current type.
                            List<string> attrNames = new List<string>();
                            if (MString.CompareWWc(objAttrName, ((OssObjectAttribute)ossObjAttrs[0]).ObjType.ToEnumValueString()))
                            {
                                foreach (PropertyInfo info in t.GetProperties())
                                {
                                    AttributeDefinitionAttribute[] attrInfos
                                            = (AttributeDefinitionAttribute[])info.GetCustomAttributes(typeof(AttributeDefinitionAttribute), true);
                                    if (attrInfos.Length > 0)
                                    {
                                        attrNames.Add(attrInfos[0].AttributeID);
                                    }
                                }
                                // If two requested patterns match the same type, this Add throws
                                // on the duplicate key and the request is only logged.
                                mdlAttrNames.Add(((OssObjectAttribute)ossObjAttrs[0]).ObjType.ToEnumValueString(), attrNames);
                            }
                        }
                    }
                }
            }

            
            var primary = GetAttributeNameDataMessage.Create(mdlAttrNames, ack, err);
            transaction.AddSecondary(primary);
            logger.Debug(transaction.Secondary.ToShortString());

            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(transaction, 5000);
            }
        }

        /// <summary>
        /// The object type and ID come from a "type:id&gt;" spec, or the type from items[1], and an
        /// ObjID attribute can override the ID. It builds the object through a (string, Item)
        /// constructor, registers it, and replies with its attributed values.
        /// </summary>
        private void ProcessCreateObject(Transaction transaction)
        {
            ListItem items = transaction.Primary.Item as ListItem;
            Dictionary<string, object> attr = new Dictionary<string, object>();
            ObjectAcknowledge ack = ObjectAcknowledge.Acknowledge;
            ErrorCollection err = new ErrorCollection();
            
            string objSpec = items[0].ToString();
            string objType = items[1].ToString();
            string objID = string.Empty;
            OssObject o = null;
            // An empty type falls back to the spec's prefix; for example "Foo:Bar>" gives the type
            // "Foo".
            if(string.IsNullOrEmpty(objType))
            {
                objType = objSpec.Split(':')[0];
            }
            // A non-empty spec must contain ':', otherwise [1] throws and the request is only
            // logged. "Foo:Bar>" yields "Bar>", which the trim below turns into "Bar".
            if(!string.IsNullOrEmpty(objSpec))
            {
                objID = objSpec.Split(':')[1];
            }
            if (objID.EndsWith(">"))
            {
                objID = objID.Remove(objID.Length - 1, 1);
            }

            // An "ObjID" pair in the attribute list replaces the ID from the spec; if several
            // appear, the last one wins.
            foreach (Item ki in ((ListItem)items[2]).Items)
            {
                ListItem kv = (ListItem)ki;
                if (kv[0].ToString().Equals("ObjID"))
                {
                    objID = kv[1].ToString();
                }
            }


            // Uniqueness is checked across every registered type, so an ID held by any other type
            // is refused as well.
            if (Contains(objID))
            {
                ack = ObjectAcknowledge.DeniedAtLeastOneObjectSpecified;
                err.Add(new ErrorItem(ErrorCode.OBJECT_ID_IN_USE, objID + " already exists"));
            }
            else
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type t in asm.GetTypes())
                    {
                        OssObjectAttribute[] attrs
                            = (OssObjectAttribute[])t.GetCustomAttributes(typeof(OssObjectAttribute), false);
                        if (attrs.Length > 0)
                        {
                            // The request type is upper-cased before comparison, so only ObjType
                            // strings in upper case can match.
                            if (((OssObjectAttribute)attrs[0]).ObjType.ToEnumValueString().Equals(objType.ToUpper()))
                            {
                                // Public and non-public instance constructors taking (string,
                                // Item) are accepted; the whole attribute list items[2] is passed
                                // as the Item.
                                ConstructorInfo ci = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public |
                                                      BindingFlags.NonPublic, null,
                                                      new Type[] { typeof(string), typeof(Item) }, null);

                                if (ci != null)
                                {
                                    o = (OssObject)ci.Invoke(new object[] { objID, items[2] });
                                }

                                // The result of Add is not checked; the container for the object's
                                // type must exist, otherwise Add throws.
                                Add(o);

                                // The reply lists only properties carrying
                                // AttributeDefinitionAttribute, keyed by property name.
                                foreach (PropertyInfo info in o.GetType().GetProperties())
                                {
                                    if(((AttributeDefinitionAttribute[])info.GetCustomAttributes(typeof(AttributeDefinitionAttribute), true)).Length>0)
                                    {
                                        attr.Add(info.Name, info.GetValue(o, null));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            

            // An error clears the spec; an empty request spec is rebuilt, for example "Foo" and
            // "Bar" give "Foo:Bar>".
            if (err.Count > 0)
            {
                objSpec = string.Empty;
            }
            else if (string.IsNullOrEmpty(objSpec))
            {
                objSpec = string.Format("{0}:{1}>", objType, objID);
            }
            var primary = CreateObjectAcknowledgeMessage.Create(objSpec, attr, ack, err);
            transaction.AddSecondary(primary);
            logger.Debug(transaction.Secondary.ToShortString());

            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(transaction, 5000);
            }

            // ObjectCreated is raised only after the reply is handled and only when no error was
            // recorded.
            if (err.Count == 0)
            {
                OnObjectCreated(new OssObjectEventArgs(o));
            }
        }

        /// <summary>
        /// Deletes the object named by a "type:id&gt;" spec; the spec must contain ':', otherwise
        /// the request is only logged.
        /// </summary>
        private void ProcessDeleteObject(Transaction transaction)
        {
            ListItem items = transaction.Primary.Item as ListItem;
            ObjectAcknowledge ack = ObjectAcknowledge.Acknowledge;
            ErrorCollection err = new ErrorCollection();

            string objSpec = items[0].ToString();
            string objType = objSpec.Split(':')[0];
            string objID = objSpec.Split(':')[1];
            if (objID.EndsWith(">"))
            {
                objID = objID.Remove(objID.Length - 1, 1);
            }

            // The ID is checked once for each attributed type whose ObjType equals the spec's
            // type. If none matches, neither branch runs and the reply is an acknowledge.
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type t in asm.GetTypes())
                {
                    OssObjectAttribute[] attrs
                        = (OssObjectAttribute[])t.GetCustomAttributes(typeof(OssObjectAttribute), false);
                    if (attrs.Length > 0)
                    {
                        if (((OssObjectAttribute)attrs[0]).ObjType.ToEnumValueString().Equals(objType))
                        {
                            if (Contains(objID))
                            {
                                // Looks the object up by ID across all types and removes it from
                                // its own type's collection; the object is not disposed and
                                // ObjectDeleted is not raised here.
                                Remove(GetObject(objID));
                            }
                            else
                            {
                                ack = ObjectAcknowledge.DeniedAtLeastOneObjectSpecified;
                                err.Add(new ErrorItem(ErrorCode.INVALID_OBJECT_SPECIFIER, "No object with this ID: '" + objID + "'"));
                            }
                        }
                    }
                }

            }

            // An unknown object ID denies the request; its error travels in the error list.
            var primary = DeleteObjectAcknowledgeMessage.Create(ack, err);
            transaction.AddSecondary(primary);
            logger.Debug(transaction.Secondary.ToShortString());

            if (CommunicationStateModel.Instance.IsCommunicating)
            {
                messageHandler.SendMessage(transaction, 5000);
            }
        }

        /// <summary>
        /// Raised from ProcessCreateObject on the queue's side; handlers run synchronously there.
        /// </summary>
        protected virtual void OnObjectCreated(OssObjectEventArgs e)
        {
            if (ObjectCreated != null)
            {
                ObjectCreated(this, e);
            }
        }

        protected virtual void OnObjectDeleted(OssObjectEventArgs e)
        {
            if (ObjectDeleted != null)
            {
                ObjectDeleted(this, e);
            }
        }
    }
}

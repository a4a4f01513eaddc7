/*
 * A common base for service-managed objects: each holds a read-only ID and type exposed as
 * attribute definitions, registers itself with the shared object service when constructed, and can
 * raise an attribute-change event.
 */
namespace Alraro.Talranix.SecsLib.ObjectServices
{
    using System;
    using Common.CustomAttributes;

    public abstract class OssObject : IDisposable, IOssObject
    {
        [AttributeDefinition(AttributeID = "ObjID", Access = Access.ReadOnly)]
        public string ObjId { get; protected set; }

        [AttributeDefinition(AttributeID = nameof(ObjType), Access = Access.ReadOnly)]
        public string ObjType { get; protected set; }

        public event EventHandler AttributeChanged;
        protected virtual void OnAttributeChanged(EventArgs e)
        {
            // With no subscribers, the null-conditional invoke makes raising the event do nothing.
            AttributeChanged?.Invoke(this, e);
        }
        private OssObject()
        {
            ObjId = Guid.NewGuid().ToString();
            ObjType = "TopObject";
        }
       
       
        public OssObject(string objid, string objtype)
        {
            ObjId = objid;
            ObjType = objtype;

            // This runs before any subclass constructor body, so the service receives the object
            // before derived fields are set.
            OssObjectService.Instance.Add(this);
        }

        public virtual void Dispose()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class OssObjectAttribute : Attribute
    {
        public ObjectType ObjType { get; private set; }

        public OssObjectAttribute(ObjectType objType)
        {
            ObjType = objType;
        }
    }
}

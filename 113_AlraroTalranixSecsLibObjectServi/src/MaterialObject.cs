/*
 * An abstract material base that adds a required process-material type to the shared object base.
 */
namespace Alraro.Talranix.SecsLib.ObjectServices
{
    using Data;
    public abstract class MaterialObject : OssObject, IMaterial
    {
        public abstract ProcessMaterialType PrMtlType { get; }

        protected MaterialObject(string objID, string objType)
            : base(objID, objType)
        {
        }
    }
}

/*
 * Gives processing jobs a common base type on top of OssObject, passing identifier and type
 * through.
 */
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.ProcessingManagement
{
    public abstract class JobObject : OssObject
    {
        protected JobObject(string objID, string objType)
            : base(objID, objType)
        {
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alraro.Talranix.SecsLib.ObjectServices;

namespace Alraro.Talranix.SecsLib.ProcessingManagement.ProcessJob
{
    /// <summary>
    /// Read-only view over the process jobs held by OssObjectService. It stores no jobs itself, so
    /// every lookup enumerates the service again.
    /// </summary>
    [System.Obsolete("Use the OssObjectService instead")]
    internal class ProcessJobPool : IEnumerable<ProcessJobObject>
    {
        /// <summary>
        /// Gets a <see cref="ProcessJobObject"/> from the <see cref="ProcessJobPool"/> by its ID.
        /// </summary>
        /// <param name="jobID"></param>
        /// <returns>
        /// Returns <c>null</c> if the <see cref="ProcessJobObject"/> is not in the <see cref="ProcessJobPool"/>.
        /// </returns>
        public ProcessJobObject this[string jobID]
        {
            get
            {
                try
                {
                    // Returns null when no job has the ID and also when more than one does,
                    // because the exception from SingleOrDefault is swallowed.
                    return this.SingleOrDefault(p => p.ObjId.Equals(jobID));
                }
                catch
                {
                    return null;
                }
            }
        }

        public IEnumerator<ProcessJobObject> GetEnumerator()
        {
            return OssObjectService.Instance.GetObjects<ProcessJobObject>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

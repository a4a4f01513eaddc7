using System;
using System.Collections.Generic;

namespace Alraro.Talranix.SecsLib.ObjectServices
{
    /// <summary>
    /// General Object Services.
    /// </summary>
    public interface IObjectManagement : IDisposable
    {
        /// <summary>
        /// Retrieve an object given its object ID.
        /// </summary>
        /// <param name="objID">object ID</param>
        /// <returns>Object instance.</returns>
        OssObject GetObject(string objID);

        /// <summary>
        /// Retrieves an object by ID, typed as T.
        /// </summary>
        T GetObject<T>(string objID) where T : OssObject;

        /// <summary>
        /// Retrieves the single object of type T matching the predicate.
        /// </summary>
        T GetObject<T>(Func<T, bool> predicate) where T : OssObject;

        /// <summary>
        /// Retrieves all managed objects of type T.
        /// </summary>
        IEnumerable<T> GetObjects<T>() where T : OssObject;

        /// <summary>
        /// Retrieves all objects of type T matching the predicate.
        /// </summary>
        IEnumerable<T> GetObjects<T>(Func<T, bool> predicate) where T : OssObject;
    }
}

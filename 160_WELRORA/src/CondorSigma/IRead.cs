/*
 * Generic read contract that returns all entities of one type as a list.
 */
using System.Collections.Generic;

namespace WELRORA.CondorSigma
{
    public interface IRead<TEntity>
    {
        IList<TEntity> ReadAll();
    }
}

using System;
using System.Data;

namespace WELRORA.QueryModel.UnitOfWork
{
    /// <summary>The connection the query repository works on, opened on first use.</summary>
    public interface ISpcQueryUnitOfWork : IDisposable
    {
        IDbConnection Connection { get; }
        void Commit();
        void Rollback();
    }
}

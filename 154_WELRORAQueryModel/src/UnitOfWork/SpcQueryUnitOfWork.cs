/*
 * Gives callers of ISpcQueryUnitOfWork one lazily opened database connection from the query
 * context and disposes it together with any transaction.
 */
using System;
using System.Data;
using WELRORA.QueryModel.Context;

namespace WELRORA.QueryModel.UnitOfWork
{
	public sealed class SpcQueryUnitOfWork : ISpcQueryUnitOfWork, IDisposable
	{
		private ISpcQueryContext _spcQueryContext;
		private IDbConnection _connection;
		private IDbTransaction _transaction;
		/// <summary>
		/// Explicit interface member, so it is reachable only through ISpcQueryUnitOfWork; every
		/// read opens the connection if it is closed.
		/// </summary>
		IDbConnection ISpcQueryUnitOfWork.Connection
		{
			get
			{
				// A fresh connection is fetched after Dispose has nulled the field or when the
				// current one has no connection string.
				if (_connection == null || string.IsNullOrEmpty(_connection.ConnectionString))
				{
					_connection = _spcQueryContext.GetConnection();
				}

				if (_connection.State == ConnectionState.Closed)
				{
					_connection.Open();
				}

				return _connection;
			}
		}
		public SpcQueryUnitOfWork(ISpcQueryContext spcQueryContext)
		{
			_spcQueryContext = spcQueryContext;
		}
		/// <summary>
		/// Uses the field directly, so Connection must have been read since the last Dispose; the
		/// transaction is begun and committed right away.
		/// </summary>
		public void Commit()
		{
			_transaction = _connection.BeginTransaction();

			try
			{
				_transaction.Commit();
			}
			catch
			{
				// The exception is not rethrown, so the caller cannot tell a failed commit from a
				// successful one.
				_transaction.Rollback();
			}
			finally
			{
				// Dispose the transaction, after commiting!
				_transaction.Dispose();
			}
		}

		public void Rollback()
		{
			if (_transaction != null)
			{
				_transaction.Rollback();
			}

			// Dispose nulls the connection, so the next Connection read gets and opens a new one.
			Dispose();
		}
		public void Dispose()
		{
			if (_transaction != null)
			{
				_transaction.Dispose();
				_transaction = null;
			}

			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}
	}
}

/*
 * Wraps any ICommunicateLikeCondorBase and forwards each call to it unchanged, so callers get the
 * extended overloads without knowing the underlying channel. The overloads without an
 * ignoreTimeouts argument fill it in and reuse the full forms. Disposing flushes tracing first and
 * then disposes the wrapped object if it supports that.
 */
using System;
using System.Diagnostics;

namespace WELRORA.CondorCommunication
{
	/// <summary>
	/// This class is to make the de-/serialization stuff transparent to the user of any ICommunicateLikeCondor* interface
	/// </summary>
	public class CommunicateLikeCondorExtended : ICommunicateLikeCondorExtended, ICommunicateLikeCondorBase, IDisposable
	{
		// to enable both - local storage in any format and the invokation of requests through serialization/deserialization
		private ICommunicateLikeCondorBase comm;	
		// -----------------------------------------------------------------------
		public CommunicateLikeCondorExtended(ICommunicateLikeCondorBase comm)
		{
			// No null check is done here, so a null comm makes every forwarding call throw
			// NullReferenceException, while Dispose still tolerates it.
			this.comm = comm;
		}
		// -----------------------------------------------------------------------
		protected virtual void Dispose(bool disposing) // IDisposable implementations work like that
		{
			// The wrapped object is released only on the explicit Dispose path and only when one
			// was given.
			if (disposing && comm != null)
			{
				// The wrapped channel need not be disposable; testing first avoids an invalid
				// cast.
				if (comm is IDisposable)
				{
					((IDisposable)comm).Dispose();
				}
			}
		}

		// -----------------------------------------------------------------------
		public Boolean GetCommunicationStatus(out Boolean toolProtectionError)
		{
			return comm.GetCommunicationStatus(out toolProtectionError);
		}
		// -----------------------------------------------------------------------
		public void SendCommand(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data, Boolean ignoreTimeouts) 
		{
			comm.SendCommand(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
		}
		// -----------------------------------------------------------------------
		public Byte[] SendCommandGetAnswer(BusAddress busAddress, Byte nodeAddress, Byte command, 
			String sCommand, Byte[] data, Boolean ignoreTimeouts)
		{
			return comm.SendCommandGetAnswer(busAddress, nodeAddress, command, sCommand, data, ignoreTimeouts);
		}
		// -----------------------------------------------------------------------
		public Byte[] SendCommandGetAnswer(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data)
		{
			// Default form: time-outs are not ignored, so the full overload gets false.
			return SendCommandGetAnswer(busAddress, nodeAddress, command, sCommand, data, false);
		}
		// -----------------------------------------------------------------------
		public void SendCommand(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data)
		{
			// Same default as the answer variant: ignoreTimeouts is false.
			SendCommand(busAddress, nodeAddress, command, sCommand, data, false);
		}
		// -----------------------------------------------------------------------
		public Byte[] SendCommandGetAnswerWithoutRetries(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data)
		{
			// Differs from the default overload only by passing ignoreTimeouts as true; no other
			// retry setting is changed here.
			return SendCommandGetAnswer(busAddress, nodeAddress, command, sCommand, data, true);
		}

		// -----------------------------------------------------------------------
		public void SendCommandNoWait(BusAddress busAddress, Byte nodeAddress, Byte command, String sCommand, Byte[] data, TimeSpan lockTime)
		{
			comm.SendCommandNoWait(busAddress, nodeAddress, command, sCommand, data, lockTime);
		}
		// -----------------------------------------------------------------------
		public Boolean CommunicationOk()
		{
			return comm.CommunicationOk();
		}
		public void ChangeCommunicationParameters(Boolean checkTransmissionOfCmdParametersdoubleCheck)
		{
			comm.ChangeCommunicationParameters(checkTransmissionOfCmdParametersdoubleCheck);
		}
		public void Dispose()
		{
			// Trace output is flushed before the wrapped channel is released, so pending messages
			// are written first.
			System.Diagnostics.Trace.Flush(); // in time before disposal or finalizing!
			Dispose(true);
			// Disposal is already done, so the runtime need not call a finalizer for this object.
			GC.SuppressFinalize(this); // optimization - reduce number of finalizer calls
		}
	}
}

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
	/// <summary>
	/// If any instrument should return success or failure code to error handler,
	/// then the instrument must retrieve the error from the usercontrol, package it,
	/// and pass it back to the errormsghandler
	/// </summary>
	[ComVisible(false)]
	public class ExceptionForUI : ApplicationException
	{
		public ErrorMsgExtended ErrorMsg;
		/// <summary>
		/// Leaves ErrorMsg null, so readers must check for null before using it.
		/// </summary>
		public ExceptionForUI()
		{
		}
		public ExceptionForUI(string msg) : base(msg)
		{
			ErrorMsg = new ErrorMsgExtended { ErrorString = msg };
		}
		/// <summary>
		/// The exception message is the formatted ToString line, which includes the time and
		/// thread.
		/// </summary>
		public ExceptionForUI(ErrorMsgExtended errorMsg) : base(errorMsg.ToString())
		{
			ErrorMsg = errorMsg;
		}
	}

	/// <summary>
	/// If any instrument should return success or failure code to error handler,
	/// then the instrument must retrieve the error from the usercontrol, package it,
	/// and pass it back to the errormsghandler
	/// </summary>
	public class WrongFormatException : ExceptionForUI
	{
		public WrongFormatException(string msg) : base(msg)
		{
		}
	}

	[ComVisible(false)]
	public class UserTableEntry
	{
		public string Label { get; set; }
		public string Value { get; set; }
	}

	[ComVisible(false)]
	public class NewErrorMsgEventArgs : EventArgs
	{
		public readonly ErrorMsgExtended ErrorMsg;

		public NewErrorMsgEventArgs(ErrorMsgExtended errorMsg)
		{
			ErrorMsg = errorMsg;
		}
	}

	[ComVisible(false)]
	public class CheckSumException : ExceptionForUI
	{
		public CheckSumException(string msg) : base(msg)
		{
		}
	}

	[ComVisible(false)]
	public class EpromNotProgrammedException : ExceptionForUI
	{
		public EpromNotProgrammedException(string msg) : base(msg)
		{
		}
	}

	[Serializable]
	public class ErrorMsgHandlingInfo
	{
		public string Solution { get; set; }
		public EnAction enAction { get; set; }

		public static Dictionary<EnError, ErrorMsgHandlingInfo> GetDefaultErrorMsgHandlingInfo()
		{
			Dictionary<EnError, ErrorMsgHandlingInfo> errorMsgHandlingInfo = new Dictionary<EnError, ErrorMsgHandlingInfo>();
			return errorMsgHandlingInfo;
		}
	}

	/// <summary>
	/// useful for serialization for log files or transfer to other executables.
	/// </summary>
	[Serializable]
	[ComVisible(true)]
	public class ErrorMsg
	{
		public long TimeStamp { get; set; }
		public EnError enError { get; set; }
		public string ErrorString { get; set; }
		public ErrorMsg()
		{
		}
		/// <summary>
		/// Stores the time as DateTime ticks in a long, so the record serializes without a DateTime
		/// field.
		/// </summary>
		public ErrorMsg(ErrorMsgExtended e)
		{
			TimeStamp = e.TimeStamp.Ticks;
			enError = e.enError;
			ErrorString = e.ErrorString;
		}
	}

	/// <summary>
	/// Useful only for handling errors in a given executable
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class ErrorMsgExtended
	{
		/// <summary>
		/// System.Type . Name
		/// </summary>
		public string TypeName { get; set; }

		/// <summary>
		/// set to sender.GetType().Name in calling routine
		/// </summary>
		public string Source { get; set; }

		public DateTime TimeStamp { get; set; }
		public int ThreadHashCode { get; set; }
		public EnError enError { get; set; }
		public string ErrorString { get; set; }
		/// <summary>
		/// Set this to true if a particular Error only needs to be reported once.
		/// </summary>
		public bool ReportOnlyOnce { get; set; }
		public Guid ReportOnlyOnceId { get; set; }

		/// <summary>
		/// It is the re-consumer the error to handle this error, so set 
		/// this flag to true
		/// </summary>
		public bool Handled { get; set; }

		/// <summary>
		/// Records when and on which thread the error was created, not when it is later added or
		/// shown.
		/// </summary>
		public ErrorMsgExtended()
		{
			TimeStamp = DateTime.Now;
			ThreadHashCode = Thread.CurrentThread.GetHashCode();
		}

		public override string ToString()
		{
			// Formatting is culture-invariant, so lines in a log line up the same on every
			// machine. A null ErrorString prints as empty.
			return string.Format(CultureInfo.InvariantCulture, "{0,8} {1,4} {2,-10} {3,-10}, {4,-10} {5}",
				TimeStamp.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture),
				ThreadHashCode,
				TypeName,
				Source,
				enError,
				(ErrorString != null) ? ErrorString : ""
				);
		}

		public MessageBoxResult MessageBoxShow(Window owner)
		{
			return Utils.MessageBoxShow(owner, ErrorString,
				  MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
		}
	}

	/// <summary>
	/// It supports multi-threading
	/// </summary>
	[ComVisible(false)]
	public class ErrorMsgContainer
	{
		private List<ErrorMsgExtended> errors {get; set;}
		/// <summary>
		/// Reads the count without the lock, so the value may already be stale when used.
		/// </summary>
		public int ErrorCount
		{
			get { return errors.Count; }
		}

		public ErrorMsgContainer()
		{
			errors = new List<ErrorMsgExtended>();
		}

		public void AddErrorMsg(ErrorMsgExtended errorMsg)
		{
			Trace.WriteLine(string.Format("AddErrorMsg('{0}')", errorMsg));
			// The duplicate check and the add happen under one lock, so two threads cannot both
			// add the same report-once error.
			lock (errors)
			{
				bool errorReported = false;
				// check if the error was already reported and the user
				// is notified only once.
				if (errorMsg.ReportOnlyOnce)
				{
					foreach (ErrorMsgExtended error in errors)
					{
						// Entries match only when id, Source and TypeName are all equal. A
						// report-once error that is left with an empty Guid therefore matches any
						// earlier entry with the same Source and TypeName.
						if (error.ReportOnlyOnceId == errorMsg.ReportOnlyOnceId
							&& error.Source == errorMsg.Source
							&& error.TypeName == errorMsg.TypeName)
						{
							errorReported = true;
							break;
						}
					}
				}
				if (!errorReported)
					errors.Add(errorMsg);
			}
		}

		public override string ToString()
		{
			// Walks the list without taking the lock, so it is not protected against adds or
			// removals happening at the same time.
			StringBuilder s = new StringBuilder();
			s.AppendLine("All errors in collection:");
			for (int i = 0; i < errors.Count; i++)
			{
				s.AppendLine(string.Format(" {0:D3} {1}", i, errors[i]));
			}
			return s.ToString();
		}

		/// <summary>
		/// Negative indexes are not filtered out, so List.RemoveAt throws for them. An index past
		/// the end does nothing.
		/// </summary>
		public void RemoveErrorMsg(int index)
		{
			lock (errors)
			{
				if (index < errors.Count)
				{
					errors.RemoveAt(index);
				}
			}
		}
		/// <summary>
		/// Returns null when the index is past the end. A negative index throws from the list
		/// indexer.
		/// </summary>
		public ErrorMsgExtended GetErrorMsg(int index)
		{
			lock (errors)
			{
				if (index < errors.Count)
				{
					return errors[index];
				}
				return null;
			}
		}

		public void Clear()
		{
			lock (errors)
			{
				errors.Clear();
			}
		}
	}

	public static class ErrorHandlingUtils
	{
		/// <summary>
		/// This throw exception if the arrays differ or are not equal sizes
		/// </summary>
		public static void ArraysEqualWithExceptions(Array a1, Array a2)
		{
			Trace.Assert(a1 != null);
			if (a2 == null)
			{
				throw new FlashEepromException(new ErrorMsgExtended
				{
					enError = EnError.ProgramToolFailure,
					ErrorString = "nothing received"
				});
			}
			if (a1.Length != a2.Length)
			{
				throw new FlashEepromException(new ErrorMsgExtended
				{
					enError = EnError.ProgramToolFailure,
					ErrorString =
						"expected " + a1.Length + " bytes while verifying, retrieved " +
						a2.Length + " bytes"
				});
			}
			if (!Utils.ArraysEqual(a1, a2))
			{
				throw new FlashEepromException(new ErrorMsgExtended
				{
					enError = EnError.ProgramToolFailure,
					ErrorString =
						"verification failed"
				});
			}
		}
	}
}

/*
 * Defines serializable exceptions for sensor assemblies. Constructors that take a message send
 * ErrorCategory.SensorAssembly and an integer SensorAssemblyErrors code to the base exception. The
 * parameterless constructors pass neither a category nor a code. Subclasses either fix their own
 * code or fall back on the default code of SensorAssemblyException.
 */
using System;
using System.Runtime.Serialization;
using WELRORA.ImageStoreImpl;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.SensorAssemblies
{
	[Serializable]
	public class SensorAssemblyException : WELRORAApplicationException 
	{
		private const ErrorCategory errorCategory = ErrorCategory.SensorAssembly;
		private const SensorAssemblyErrors defaultApplicationError = SensorAssemblyErrors.LookupvalueNotFoundException;

		public SensorAssemblyException()
		{
		}
		/// <summary>
		/// With no code given, LookupvalueNotFoundException is used. Subclasses that chain through
		/// base(message) therefore carry that code as well.
		/// </summary>
		public SensorAssemblyException(String message) : this(message, SensorAssemblyErrors.LookupvalueNotFoundException)
		{
		}
		public SensorAssemblyException(String message, SensorAssemblyErrors error) : base(message, errorCategory, (int)error)
		{
		}
		public SensorAssemblyException(String message, Exception inner) : this(message, SensorAssemblyErrors.LookupvalueNotFoundException, inner)
		{
		}
		/// <summary>
		/// Casts the enum to int because the base exception stores the code as a plain integer next
		/// to the category.
		/// </summary>
		public SensorAssemblyException(String message, SensorAssemblyErrors error, Exception inner) : base(message, errorCategory, (int)error, inner) 
		{
		}
		/// <summary>
		/// Needed so that the exception can be restored by serialization, matching the Serializable
		/// attribute.
		/// </summary>
		protected SensorAssemblyException(SerializationInfo info, StreamingContext context) : base(info, context) 
		{
		}
	}

	[Serializable]
	public class LookupvalueNotFoundException : SensorAssemblyException
	{
		private const SensorAssemblyErrors defaultApplicationError = SensorAssemblyErrors.LookupvalueNotFoundException;

		public LookupvalueNotFoundException()
		{
		}
		public LookupvalueNotFoundException(String message) : base(message, SensorAssemblyErrors.LookupvalueNotFoundException)
		{
		}
		public LookupvalueNotFoundException(String message, Exception inner) : base(message, SensorAssemblyErrors.LookupvalueNotFoundException, inner)
		{
		}
		protected LookupvalueNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class NoSensorInAssemblyException : SensorAssemblyException
	{
		private const SensorAssemblyErrors defaultApplicationError = SensorAssemblyErrors.NoSensorInSensorAssembly;

		public NoSensorInAssemblyException()
		{
		}
		public NoSensorInAssemblyException(String message)
			: base(message, SensorAssemblyErrors.NoSensorInSensorAssembly)
		{
		}
		public NoSensorInAssemblyException(String message, Exception inner)
			: base(message, SensorAssemblyErrors.NoSensorInSensorAssembly, inner)
		{
		}
		protected NoSensorInAssemblyException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}

    [Serializable]
    public class EepromHardwareException : SensorAssemblyException
    {
        public EepromHardwareException()
        {
        }
        public EepromHardwareException(String message)
            : base(message)
        {
        }
        public EepromHardwareException(String message, Exception inner)
            : base(message, inner)
        {
        }
        protected EepromHardwareException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class ErrorReadingSensorDataException : SensorAssemblyException
    {
        public ErrorReadingSensorDataException()
        {
        }
        public ErrorReadingSensorDataException(String message)
            : base(message)
        {
        }
        public ErrorReadingSensorDataException(String message, Exception inner)
            : base(message, inner)
        {
        }
        protected ErrorReadingSensorDataException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}

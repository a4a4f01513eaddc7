using System;
using System.Linq;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    /// <summary>
    /// Interface providing all the methods for this application that is connected to an instance of the BondTesterComObjectsWrapper project.
    /// </summary>
    [ComVisible(true), ServiceContract]
    public interface IBondTesterCommands : IBondTesterCommandsRecoverFromToolProtectionError
    {
        /// <summary>
        /// To let the underlying services write commands to a log file this method must be called. It must be the first method called!
        /// </summary>
        /// <param name="logFile">The log file.</param>
        [OperationContract(IsOneWay = true)]
        void SetLogFile(string logFile);

        /// <summary>
        /// To make sure that no commands from the logfile are lost, this method must be called near the end of your program. E.g. in the dispose method of a class or in the UnhandledException method.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void FlushLogFile();

        /// <summary>
        /// To test whether the interface that is loaded is compatible with this method, this method must return the timestamp of the interface dll file that is loaded. 
        /// Just call this method and compare the actual value with the value that was expected.
        /// </summary>
        /// <returns>The timestamp of the loaded interface.</returns>
        [OperationContract]
        long GetInterfaceVersionTimeStamp();

        /// <summary>
        /// Start all embedded devices. If all necessary devices are available the state of the machine will be in the ready state otherwise the state will be in the hardware ERROR state.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Initialize();

        /// <summary>
        /// Sets the directory to store resuls in. If the method is not called the default directory is the MEASUREMENT.
        /// </summary>
        /// <param name="directory">The results directory.</param>
        [OperationContract(IsOneWay = true)]
        void SetResultsDirectory(string directory);

		/// <summary>
        /// Will home all linear axes in sequence. If all axes are homed successfully the state will be in ready otherwise in hardware error.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HomeAllAxes();

		/// <summary>
		/// With this method you will retreive a very easy object to read. It provides information for the general state in a boolean like way.
		/// </summary>
		/// <returns>The state of the tester.</returns>
		[OperationContract]
		TesterStateFlags GetTesterState();

        /// <summary>
        /// Use this method if you don't want to retrieve an object which provides booleans as answers to the generic state question.
        /// </summary>
        /// <returns>The state of the tester as text.</returns>
        [OperationContract]
        string GetTextualState();

        /// <summary>
        /// If the state of the machine is an error state, then the number of errors can be checked with this method. The error-list will be reset with the nextmeasurement method and clear errors method.
        /// </summary>
        /// <returns>the number of errors occured in the current session</returns>
        [OperationContract]
        int GetNumberOfErrors();

        /// <summary>
        /// If the method GetNumberOfErrors returns a non-zero number then these errors (from 0 till that number) are to be read out of the machine. Then the errorcode and defaultmessages can 
        /// be obtained.
        /// </summary>
        /// <param name="index">The index of the error.</param>
        /// <returns>The error at the given index.</returns>
        [OperationContract]
        ErrorMsg GetError(int index);

		/// <summary>
		/// From all possible states the machine will be put in manual control with this method.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ManualControl();

		/// <summary>
		/// From all possible states the machine will be put in the external controlled state. This must be done when all preparations are done to begin the test.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ExternalControl();

		/// <summary>
		/// Use this method when you do not know the type of axes available on the machine at hand.
		/// </summary>
		/// <param name="axis">The index of the axis.</param>
        /// <returns>The position of the axis.</returns>
        [OperationContract]
        double GetPosition(int axis);

		/// <summary>
		/// Use this method when the linear axis is known. (X,Y,Z)
		/// </summary>
		/// <param name="axis">The linear axis.</param>
		/// <returns>The position of the axis.</returns>
		[OperationContract]
        double GetLinearPosition(EnLinearAxis axis);

		/// <summary>
		/// Use this method when the rotational axis is known. (T,P)
		/// </summary>
		/// <param name="axis">The rotational axis.</param>
		/// <returns>The position of the axis.</returns>
		[OperationContract]
        double GetRotationalPosition(EnRotationalAxis axis);

        /// <summary>
        /// Sometimes it is well to know all the positions in a method call instead of five method calls.
        /// </summary>
        [OperationContract]
		void GetAllPositions( out double x, out double y, out double z, out double p, out double t );

		/// <summary>
		/// Set the position of an axis in the machine. Only available for unspecified axes
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void SetPosition(int axis, double position);

        /// <summary>
        /// Set the position of a certain axis in the machine. Use this when the linear axis type is known.
        /// </summary>
        [OperationContract(IsOneWay = true)]
		void SetLinearPosition(EnLinearAxis axis, double position);

        /// <summary>
        /// Set the position of a certain axis in the machine. Use this when the rotational axis type is known.
        /// </summary>
        [OperationContract(IsOneWay = true)]
		void SetRotationalPosition(EnRotationalAxis axis, double position);

        /// <summary>
        /// Set all positions of the axes in the machine in one call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
		void SetAllPositions(double x, double y, double z, double p, double t);

        /// <summary>
        /// Send a method to the machine. The method will be checked; if no catastrophic errors occur it will be put in the machine otherwise this method won't have any effect.
        /// </summary>
        /// <param name="fileName">The method file.</param>
        [OperationContract(IsOneWay = true)]
        // send measurement setting xml file to IBondTester
        void SendMethod(string fileName);

        /// <summary>
        /// Selects sensor in underlying measurementunit by giving a light height change.
        /// </summary>
        /// <param name="changeSensorHeight">The light height (in dotpitches) that the bondhead must go up. This enables the machine to select the sensor without colliding into a wafer.</param>
        /// <param name="index">The index of the sensor to be selected.</param>
        [OperationContract(IsOneWay = true, Name = "SelectSensorByIndexObsolete"), Obsolete]
        void SelectSensorByIndex(double changeSensorHeight, int index);

        /// <summary>
        /// Selects sensor in underlying measurementunit by giving an index of the sensor list.
        /// </summary>
        /// <param name="index">The index of the sensor list that needs to be activated.</param>
        [OperationContract(IsOneWay = true)]
        void SelectSensorByIndex(int index);

        /// <summary>
        /// Select the appropriate index with a given method.
        /// </summary>
        /// <param name="changeSensorHeight">The light height (in dotpitches) that the bondhead must go up. This enables the machine to select the sensor without colliding into a wafer.</param>
        [OperationContract(IsOneWay = true, Name="SelectSensorByMethodObsolete"), Obsolete]
        void SelectSensorByMethod(double changeSensorHeight);

        /// <summary>
        /// Select the appropriate index with a given method.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SelectSensorByMethod();

        /// <summary>
        /// With this method it is possible for the C# application level to get the machine to do a measurement.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartTesting();

        /// <summary>
        /// When all touchdowns have been done, and the set of measurements has also been done the results are to be picked up by calling this method.
        /// </summary>
        /// <param name="peakForce">The highest force measured during the instance of measurements.</param>
        /// <param name="endForce">The end force.</param>
        /// <param name="fileName">The name of the file that is being created with the actual readings during instance of a measurement.</param>
        /// <returns>True if the results were retrieved.</returns>
        [OperationContract]
        bool RetrieveMeasurementResults(out double peakForce, out double endForce, out string fileName);

		/// <summary>
		/// When the machine needs resetting for an other measurement this method can be called. The machine will move to its initial position, then the machine will be deinitialized, measurementdata created by the processes will be cleared. When all that is finished the machine will be reinitialized and put in the state ready.
		/// </summary>
		[OperationContract(IsOneWay = true)]
        void Reset();

        /// <summary>
        /// Abort means to really abort all running processes, which sometimes might restult in a hardware ERROR state.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Abort();

		/// <summary>
		/// This method sets the micro controller board to output a certain effective voltage. 
		/// This may be used for Dynamic threshold correction with the Condor.
		/// </summary>
		/// <param name="lightPercentage">The lightPercentage is going to be rounded up to 11 bits. i.e. since the leds can be seen as a on off thing this parameter should be rounded to 0 or 100%. </param>
		[OperationContract(IsOneWay = true)]
		void SetLight(double lightPercentage);

        /// <summary>
        /// Get the number of axes.
        /// </summary>
        /// <returns>The number of axes.</returns>
        /// <remarks>
        /// Previously known as GetMaxNumberOfLinearAxes.
        /// </remarks>
        [OperationContract]
        int GetMaxNumberOfAxes();

        /// <summary>
        /// Use this method to get information about the axis information at the given index. Since a sequence is important they are all combined in this method to be sure they arrive at the client simultaneously.
        /// </summary>
        /// <param name="index">The index of the axis to get information</param>
        /// <param name="positionMin">The minimum position of the axis at index.</param>
        /// <param name="positionMax">The maximum position of the axis at index.</param>
        /// <param name="unit">The unit in which positions must be expressed.</param>
        /// <returns>True if the calculation succeeded.</returns>
        /// <remarks>
        /// When possible try to minimize the number of method calls. For example; asking for the workarea of the x axis will involve two calls, first asking the linear axis type (here x), and second asking for the workarea properties. 
        /// This method will simplify three calls to one. For the workarea of the x axis since a method signature, containing a parameter that indicates the axis starting from 0, 
        /// it would involve three calls. 
        /// Not using this method for the workarea of the y and z axes will mean that still six calls need to be done to obtain the workarea's of all the linear axes, compared to two when this method will be used in 
        /// three calls.
        /// </remarks>
        [OperationContract]
        bool GetAxisInformation(int index, out double positionMin, out double positionMax, out unit unit);

        /// <summary>
        /// Use this method to only get information on the workarea of the linear axis.
        /// </summary>
        /// <param name="axis">The linear axis.</param>
        /// <param name="positionMin">The minimum position of the axis.</param>
        /// <param name="positionMax">The maximum position of the axis.</param>
        /// <returns>True if the calculation succeeded.</returns>
        [OperationContract]
        bool GetWorkAreaLinearAxis(EnLinearAxis axis, out double positionMin, out double positionMax);

        /// <summary>
        /// Use this method to only get information on the workarea of the rotational axis.
        /// </summary>
        /// <param name="axis">The rotational axis.</param>
        /// <param name="positionMin">The minimum position of the axis.</param>
        /// <param name="positionMax">The maximum position of the axis.</param>
        /// <returns>True if the calculation succeeded.</returns>
        [OperationContract]
        bool GetWorkAreaRotationalAxis(EnRotationalAxis axis, out double positionMin, out double positionMax);

        /// <summary>
        /// Get the index of the current sensor that is selected.
        /// </summary>
        /// <returns>The index of the current sensor.</returns>
        [OperationContract]
        int GetIndexCurrentSensor();

        /// <summary>
        /// Get the total number of sensors.
        /// </summary>
        /// <returns>Number of sensors defined.</returns>
        [OperationContract]
        int GetNumberOfSensors();

        /// <summary>
        /// Get the information a sensor in the sensor list.
        /// </summary>
        /// <param name="index">The index in the sensor list to get information.</param>
        /// <param name="nominalForce">The nominal force of the sensor.</param>
        /// <param name="sensorType">The type of the sensor.</param>
        /// <param name="serialNumber">The serial number of this sensor.</param>
        /// <returns>True if the calculation succeeded.</returns>
        /// <remarks>
        /// It is recommended that the number of sensors are fetched using getnumber of sensors. Then this method can be called to fetch all the information about that sensor.
        /// 0 to that number - 1
        /// </remarks>
        [OperationContract]
        bool GetSensorInfo(int index, out double nominalForce, out SensorType sensorType, out string serialNumber);

		/// <summary>
		/// Changes the default Toolprotection value of the program
		/// </summary>
		/// <param name="force">The tool protection force limit.</param>
        [OperationContract(IsOneWay = true)]
		void SetDefaultToolProtectionLimit(double force);
	}

	/// <summary>
	/// Interface providing the methods to recover from a tool protection error and to read the force.
	/// </summary>
	[ComVisible(true), ServiceContract]
	public interface IBondTesterCommandsRecoverFromToolProtectionError
	{
		/// <summary>
		/// With this method the condor command used for recovery from a toolprotectionerror can be called.
		/// </summary>
		/// <remarks>
		/// obsolete
		/// </remarks>
        [OperationContract(IsOneWay = true, Name="RecoverFromToolProtectionErrorObsolete")]
        void RecoverFromToolProtectionError();

        /// <summary>
        /// With this method the condor command used for recovery from a toolprotectionerror can be called.
        /// </summary>
        /// <remarks>
        /// Must be callable at any time. (Except from Exception handler)
        /// </remarks>
        [OperationContract(IsOneWay = true)]
        void RecoverFromToolProtectionError(EnLinearAxis axis, double movement, double velocity);

		/// <summary>
		/// The method that can be called to do the nulling of the AD360 cards
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void NullADConverter();

		/// <summary>
		/// Provide the instantaneous force on the Force sensor
		/// </summary>
		/// <returns>the instantaneous force (kg)</returns>
		[OperationContract]
		double GetCurrentForce();		
	}

	/// <summary>
	/// Interface providing the log file methods.
	/// </summary>
	public interface IGeneralComInterface
	{
		/// <summary>
		/// Sets the log file the underlying services write commands to.
		/// </summary>
		/// <param name="logFile">The log file.</param>
		[OperationContract(IsOneWay = true)]
		void SetLogFile(string logFile);

		/// <summary>
		/// Writes all pending commands to the log file.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void FlushLogFile();
	}

}

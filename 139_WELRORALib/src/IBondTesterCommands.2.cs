/*
 * Defines the WCF service contract, also visible to COM, through which a client drives a bond
 * tester: logging, initialization and homing, state and error queries, axis positions, sensor
 * selection, method files, testing and results. It extends the tool-protection recovery contract,
 * so those operations belong to the same service. Operations marked one-way return nothing and
 * send the caller no reply or fault. The rest are request-reply and bring back return values or
 * out parameters.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Windows;
using WELRORA.Utils;
namespace WELRORA.Lib
{
    [ServiceContract]
    [ComVisible(true)]
    public interface IBondTesterCommands : IBondTesterCommandsRecoverFromToolProtectionError
    {
        [OperationContract(IsOneWay = true)]
        void SetLogFile(string logFile);

        [OperationContract(IsOneWay = true)]
        void FlushLogFile();

        /// <summary>
        /// Request-reply, so the caller waits for the value. This long timestamp is the only
        /// interface version marker in this contract.
        /// </summary>
        [OperationContract]
        long GetInterfaceVersionTimeStamp();

        [OperationContract(IsOneWay = true)]
        void Initialize();

        [OperationContract(IsOneWay = true)]
        void SetResultsDirectory(string directory);

        [OperationContract(IsOneWay = true)]
        void HomeAllAxes();

        /// <summary>
        /// The result is a bit set, so several states such as Busy and Homing can be reported at
        /// once. Test single bits rather than comparing the whole value for equality.
        /// </summary>
        [OperationContract]
        TesterStateFlags GetTesterState();

        [OperationContract]
        string GetTextualState();

        [OperationContract]
        int GetNumberOfErrors();

        /// <summary>
        /// Paired with GetNumberOfErrors: that call gives the count, and this one returns a single
        /// ErrorMsg for a given index.
        /// </summary>
        [OperationContract]
        ErrorMsg GetError(int index);

        [OperationContract(IsOneWay = true)]
        void ManualControl();

        [OperationContract(IsOneWay = true)]
        void ExternalControl();

        [OperationContract]
        double GetPosition(int axis);

        /// <summary>
        /// This method provides compatibility with delphi (C++) interfaces
        /// </summary>
        [OperationContract]
        double GetLinearPosition(EnLinearAxis axis);

        [OperationContract]
        double GetRotationalPosition(EnRotationalAxis axis);

        /// <summary>
        /// The five values come back in the order x, y, z, p, t, which is the same order
        /// SetAllPositions takes them in.
        /// </summary>
        [OperationContract]
        void GetAllPositions(out double x, out double y, out double z, out double p, out double t);

        /// <summary>
        /// One-way, so the call returns without waiting for the move. Progress can only be observed
        /// through GetTesterState or the position getters.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetPosition(int axis, double position);

        /// <summary>
        /// This method provides compatibility with delphi (C++) interfaces
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetLinearPosition(EnLinearAxis axis, double position);

        [OperationContract(IsOneWay = true)]
        void SetRotationalPosition(EnRotationalAxis axis, double position);

        [OperationContract(IsOneWay = true)]
        void SetAllPositions(double x, double y, double z, double p, double t);

        [OperationContract(IsOneWay = true)]
        void SendMethod(string fileName);

        /// <summary>
        /// WCF needs unique operation names. This older overload is therefore published as
        /// SelectSensorByIndexObsolete, while the overload without a height keeps the plain name.
        /// SelectSensorByMethod follows the same scheme.
        /// </summary>
        [Obsolete()]
        [OperationContract(IsOneWay = true, Name = "SelectSensorByIndexObsolete")]
        void SelectSensorByIndex(double changeSensorHeight, int index);
        
        [OperationContract(IsOneWay = true)]
        void SelectSensorByIndex(int index);

        [Obsolete()]
        [OperationContract(IsOneWay = true, Name = "SelectSensorByMethodObsolete")]
        void SelectSensorByMethod(double changeSensorHeight);

        [OperationContract(IsOneWay = true)]
        void SelectSensorByMethod();

        [OperationContract(IsOneWay = true)]
        void StartTesting();

        /// <summary>
        /// The bool result comes back together with the peak force, the end force and a file name
        /// as out parameters.
        /// </summary>
        [OperationContract]
        bool RetrieveMeasurementResults(out double peakForce, out double endForce, out string fileName);

        [OperationContract(IsOneWay = true)]
        void Reset();

        [OperationContract(IsOneWay = true)]
        void Abort();

        [OperationContract(IsOneWay = true)]
        void SetLight(double lightPercentage);
        
        [OperationContract]
        int GetMaxNumberOfAxes();

        [OperationContract]
        bool GetAxisInformation(int index, out double positionMin, out double positionMax, out unit unit);

        [OperationContract]
        bool GetWorkAreaLinearAxis(EnLinearAxis axis, out double positionMin, out double positionMax);

        [OperationContract]
        bool GetWorkAreaRotationalAxis(EnRotationalAxis axis, out double positionMin, out double positionMax);

        [OperationContract]
        int GetIndexCurrentSensor();

        [OperationContract]
        int GetNumberOfSensors();

        [OperationContract]
        bool GetSensorInfo(int index, out double nominalForce, out SensorType sensorType, out string serialNumber);

        [OperationContract]
        void SetDefaultToolProtectionLimit(double force);
    }
}

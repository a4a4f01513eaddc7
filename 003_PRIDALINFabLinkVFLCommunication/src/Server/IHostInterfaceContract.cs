using System.Collections.Generic;
using System.ServiceModel;
using PRIDALIN.FabLink.VFLCommunication.Client;

namespace PRIDALIN.FabLink.VFLCommunication.Server
{
    /// <summary>
    /// Основной интерфейс для обмена запросами ФабЛинка.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEquipmentContract))]
    internal interface IHostInterfaceContract
    {
        /// <summary>
        /// Отправляет константы оборудования с ФабЛинка.
        /// </summary>
        [OperationContract]
        void SendConstants(List<EquipmentConstant> constants);

        /// <summary>
        /// Отправляет статусную информацию с ФабЛинка.
        /// </summary>
        [OperationContract]
        void SendVariables(List<Variable> variables);

        /// <summary>
        /// Отправляет список событий ФабЛинка.
        /// </summary>
        [OperationContract]
        void SendEvents(List<string> events);

        /// <summary>
        /// Отправляет событие ФабЛинка.
        /// </summary>
        [OperationContract]
        void SendEvent(string eventName, List<Variable> eventData);


        /// <summary>
        /// Отправляет сообщение об активных алармах установки с ФабЛинка.
        /// </summary>
        [OperationContract]
        void SendAlarms(List<Alarm> alarms);

        /// <summary>
        /// Отправляет ответ на ранее выданную команду управления.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendRemoteCommandAck(RemoteCommandACK ack);

        /// <summary>
        /// Отправляет управляющую информацию для приложения.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendControlInformation(ControlInformation info);

        /// <summary>
        /// Отправляет пинг для проверки соединения.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Ping();

        /// <summary>
        /// Отправляет ответ на запрос об инициализации ID ФабЛинка.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendInitResponse();

        /// <summary>
        /// Отправляет сообщение-список с информацией о доступных ресурсах УУП.
        /// </summary>
        /// <param name="directory">Объектная модель SEMI-сообщения</param>
        [OperationContract]
        void SendProcessProgramDirectory(SemiValueList directory);

        /// <summary>
        /// Отправляет на FabLink сообщение, получение которого инициируется пользовательским кодом на хосте.
        /// </summary>
        /// <param name="messageContent">Формат данных вызывающего кода и FabLink определяется пользовательским кодом.</param>
        [OperationContract(IsOneWay = true)]
        void SendCustomMessage(string messageContent);
    }
}

namespace PRIDALIN.FabLink.VFLCommunication
{
    using System.Collections.Generic;

    // COM-friendly lists for the IVFLCommunicationClient calls. As their interfaces say, an index
    // out of range gives null instead of throwing.

    public class EquipmentConstantList : List<EquipmentConstant>, IEquipmentConstantList
    {
        public EquipmentConstantList() { }

        public EquipmentConstantList(IEnumerable<EquipmentConstant> constants) : base(constants ?? new EquipmentConstant[0]) { }

        EquipmentConstant IEquipmentConstantList.this[int index] => index >= 0 && index < Count ? this[index] : null;
    }

    public class AlarmList : List<Alarm>, IAlarmList
    {
        public AlarmList() { }

        public AlarmList(IEnumerable<Alarm> alarms) : base(alarms ?? new Alarm[0]) { }

        Alarm IAlarmList.this[int index] => index >= 0 && index < Count ? this[index] : null;
    }

    public class EventNameList : List<string>, IEventNameList
    {
        string IEventNameList.this[int index] => index >= 0 && index < Count ? this[index] : null;
    }
}

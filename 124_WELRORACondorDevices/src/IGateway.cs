/*
 * Contract to read and write an id and type and track initialization since power-on.
 */
namespace WELRORA.CondorDevices
{
	public interface IGateway
	{
		bool GetIdAndType(out int id, out int type);
		void SetIdAndType(ushort newId, ushort newType);
	    bool HasMachineBeenInitializedSincePowerOn();
	    void MarkMachineInitialized();
	}
}

namespace Alraro.Talranix.SecsLib.CarrierManagement
{
    /// <summary>
    /// Byte values match the names; 0 means the slot has not been read yet.
    /// </summary>
    public enum SlotStatus : byte
    {
        Undefined = 0,          // 0 UNDEFINED 
        Empty = 1,              // 1 EMPTY
        NotEmpty = 2,           // 2 NOT EMPTY
        CorrectlyOccupied = 3,  // 3 CORRECTLY OCCUPIED
        DoubleSlotted = 4,      // 4 DOUBLE SLOTTED
        CrossSlotted = 5,       // 5 CROSSED SLOTTED
    }
}

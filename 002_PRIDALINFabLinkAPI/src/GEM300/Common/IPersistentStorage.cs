/*
 * Declares a string key-value store contract and a three-member acknowledgement enum whose zero
 * default is Ok.
 */
namespace PRIDALIN.FabLink.API.GEM300.Common
{
    public interface IPersistentStorage
    {
        string LoadData(string key);

        void SaveData(string key, string value);

        void RemoveData(string key);
    }

    public enum SynchronizationAcknowledge
    {
        Ok,

        NotImplemented,

        Later,
    }
}

/*
 * Two access modes stored as integers: Manual is 0 and Auto is 1.
 */
namespace Alraro.Talranix.SecsLib.Data
{ 
    public enum AccessMode
    {
        Manual=0,
        Auto=1
    }
}

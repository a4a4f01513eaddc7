using Newtonsoft.Json.Linq;

namespace WELRORA.NuGet.LoadportProtocol
{
    /// <summary>
    /// A node of the load port's status tree that takes its part of a JSON message.
    /// </summary>
    public interface IHasJsonMessageParser
    {
        void ParseMessage(JObject partObject);
    }

    /// <summary>
    /// A group of parts of the load port (belt, load, unload, PLC, E84, ...).
    /// </summary>
    public interface ICompartment
    {
    }

    /// <summary>
    /// A single part of a compartment (a lift, a motor, a cylinder, ...).
    /// </summary>
    public interface IPart
    {
    }
}

namespace WELRORA.Interfaces
{
    /// <summary>
    /// Address of a program's WCF named pipe. The program hosts its service at <see cref="FullName"/>
    /// (base address) with the relative endpoint <see cref="Endpoint"/>; a client connects to
    /// <see cref="FullNameIncludingEndPoint"/>.
    /// </summary>
    public class ApplicationPipename
    {
        public ApplicationPipename(string name, string endpoint)
        {
            FullName = "net.pipe://localhost/WELRORA/" + name;
            Endpoint = endpoint;
        }

        /// <summary>
        /// Base address, e.g. "net.pipe://localhost/WELRORA/Tweezer".
        /// </summary>
        public string FullName { get; }

        public string Endpoint { get; }

        public string FullNameIncludingEndPoint => FullName + "/" + Endpoint;

        public override string ToString() => FullNameIncludingEndPoint;
    }

    /// <summary>
    /// The pipes of the remotely controlled programs; server and client take the name from here so both
    /// use the same one.
    /// </summary>
    public static class ApplicationPipenames
    {
        /// <summary>
        /// The camera program (sydatro, <see cref="IControlCamera"/>).
        /// </summary>
        public static readonly ApplicationPipename Camera = new ApplicationPipename("Camera", "ControlCamera");

        /// <summary>
        /// The tweezer program (solbenix, <see cref="ITweezer2"/>).
        /// </summary>
        public static readonly ApplicationPipename Tweezer = new ApplicationPipename("Tweezer", "Tweezer2");
    }
}

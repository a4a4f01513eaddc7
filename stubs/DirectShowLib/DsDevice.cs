// Stand-in for DirectShowLib's DsDevice (a DirectShow device moniker); only the Name that sydatro reads.
namespace DirectShowLib
{
    public class DsDevice
    {
        public DsDevice(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}

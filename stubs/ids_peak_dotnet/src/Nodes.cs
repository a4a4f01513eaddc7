// Stand-in for the GenICam node classes of the IDS peak .NET library (ids_peak_dotnet.dll,
// namespace peak.core.nodes), with only the members this program calls. No device is behind
// them, so no node is ever found and every member is a plain default.
using System.Collections.Generic;
using peak.core;

namespace peak.core.nodes
{
    public enum NodeAccessStatus
    {
        NotAvailable,
        ReadOnly,
        WriteOnly,
        ReadWrite,
        NotImplemented,
    }

    /// <summary>
    /// Node kinds, in the order of the program's GenICamParameterType, which it casts to.
    /// </summary>
    public enum NodeType
    {
        Unknown,
        Integer,
        Float,
        Boolean,
        String,
        Enumeration,
        Command,
        Register,
        Category,
        EnumerationEntry,
    }

    /// <summary>
    /// Visibility, in the order of the program's GenICamVisibility, which it casts to.
    /// </summary>
    public enum NodeVisibility
    {
        Beginner,
        Expert,
        Guru,
        Invisible,
    }

    public class Node
    {
        public string Name() => string.Empty;
        public string DisplayName() => string.Empty;
        public string Description() => string.Empty;
        public NodeAccessStatus AccessStatus() => NodeAccessStatus.NotAvailable;
        public bool IsStreamable() => false;
        public NodeVisibility Visibility() => NodeVisibility.Invisible;
        public NodeType Type() => NodeType.Unknown;
    }

    public class IntegerNode : Node
    {
        public long Value() => 0;
        public void SetValue(long value) { }
        public long Minimum() => 0;
        public long Maximum() => 0;
        public long Increment() => 1;
    }

    public class FloatNode : Node
    {
        public double Value() => 0;
        public void SetValue(double value) { }
        public double Minimum() => 0;
        public double Maximum() => 0;
        public bool HasConstantIncrement() => false;
        public double Increment() => 0;
    }

    public class BooleanNode : Node
    {
        public bool Value() => false;
        public void SetValue(bool value) { }
    }

    public class StringNode : Node
    {
        public string Value() => string.Empty;
        public void SetValue(string value) { }
    }

    public class EnumerationEntryNode : Node
    {
        public string SymbolicValue() => string.Empty;
        public string StringValue() => string.Empty;
        public long Value() => 0;
    }

    public class EnumerationEntryNodeCollection : List<EnumerationEntryNode>
    {
    }

    public class EnumerationNode : Node
    {
        public EnumerationEntryNode CurrentEntry() => new EnumerationEntryNode();
        public void SetCurrentEntry(string symbolicValue) { }
        public EnumerationEntryNodeCollection Entries() => new EnumerationEntryNodeCollection();
    }

    public class CommandNode : Node
    {
        public void Execute() { }
        public void WaitUntilDone() { }
    }

    public class RegisterNode : Node
    {
        public ByteCollection Read(uint length) => new ByteCollection();
        public void Write(ByteCollection bytes) { }
    }

    public class CategoryNode : Node
    {
        public IEnumerable<Node> SubNodes() => new Node[0];
    }
}

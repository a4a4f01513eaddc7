using System;
using System.Collections.Generic;
using System.Text;
using WELRORA.Communication.Protocol;

namespace WELRORA.AutoClamperProtocol.Protocol.Events;


/// <summary>
/// ClampingResultEvent
/// EventID = 0x202
/// </summary>
internal record ClampingResultEvent: ProtocolEvent
{
    private ushort _eventId;
    private bool _clampingResult;

    /// <summary>
    /// EqualityContract
    /// </summary>
    protected override Type EqualityContract => typeof(ClampingResultEvent);

    /// <summary>
    /// 이벤트 ID
    /// </summary>
    public override ushort EventId
    {
        get => _eventId;
        set => _eventId = value;
    }

    /// <summary>
    /// 프로토콜 버전을 자릿수 별로 나눈다
    /// Major 버전은 이벤트 식별자에 포함되기 때문에 자릿수를 나누지 않음
    /// </summary>
    public uint MajorVersion => 1;

    /// <summary>
    /// 프로토콜 버전을 자릿수 별로 나눈다
    /// Major 버전은 이벤트 식별자에 포함되기 때문에 자릿수를 나누지 않음
    /// </summary>
    public uint MinorVersion => 0;

    /// <summary>
    /// 클램핑 결과
    /// </summary>
    public bool ClampingResult { get => _clampingResult; set => _clampingResult = value; }

    /// <summary>
    /// ToString
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("ClampingResultEvent");
        sb.Append(" { ");
        // Adds the space before the closing brace only when members were written.
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// String Builder
    /// </summary>
    protected override bool PrintMembers(StringBuilder builder)
    {
        // Adds a separator only when the base type wrote members, so the text never starts with a
        // stray comma.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("MajorVersion = ");
        builder.Append(MajorVersion.ToString());
        builder.Append(", MinorVersion = ");
        builder.Append(MinorVersion.ToString());
        builder.Append(", ClampingResult = ");
        builder.Append(ClampingResult.ToString());
        return true;
    }

    /// <summary>
    /// GetHashCode
    /// </summary>
    public override int GetHashCode()
    {
        // Mixes the base hash with the same two fields that Equals compares, so equal records
        // always hash alike. The version numbers are constants and are left out.
        return (((base.GetHashCode() * -1521134295) + EqualityComparer<ushort>.Default.GetHashCode(_eventId)) * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(_clampingResult);
    }

    /// <summary>
    /// Equals
    /// </summary>
    public virtual bool Equals(ClampingResultEvent other)
    {
        // A null other is expected to fail in base.Equals, before other's fields are read.
        return (object)this == other || (base.Equals((ProtocolEvent)other) && EqualityComparer<ushort>.Default.Equals(_eventId, other._eventId) && EqualityComparer<bool>.Default.Equals(_clampingResult, other._clampingResult));
    }

    /// <summary>
    /// Copy Constructor
    /// </summary>
    protected ClampingResultEvent(ClampingResultEvent original) : base(original)
    {
        // Copies the event ID as well, so a copy keeps a value changed through the setter.
        _eventId = original._eventId;
        _clampingResult = original._clampingResult;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public ClampingResultEvent()
    {
        // The default event ID is 0x202, and the setter can replace it.
        _eventId = 0x202;
    }
}

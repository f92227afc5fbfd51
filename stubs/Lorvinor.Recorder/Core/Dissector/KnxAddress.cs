// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.Dissector;

/// <summary>
/// A KNX address as its 16 bits; equal and ordered by those bits within the same kind of address
/// </summary>
public abstract record KnxAddress(ushort Value) : IComparable<KnxAddress>
{
    public int CompareTo(KnxAddress? other) => other is null ? 1 : Value.CompareTo(other.Value);

    public static explicit operator ushort(KnxAddress address) => address.Value;
}

/// <summary>
/// The address of a device, printed as area.line.device
/// </summary>
public sealed record IndividualAddress(ushort Value) : KnxAddress(Value)
{
    public override string ToString() => $"{Value >> 12}.{(Value >> 8) & 0x0F}.{Value & 0xFF}";
}

/// <summary>
/// The address of a group, printed as main/middle/sub
/// </summary>
public sealed record GroupAddress(ushort Value) : KnxAddress(Value)
{
    public override string ToString() => $"{Value >> 11}/{(Value >> 8) & 0x07}/{Value & 0xFF}";
}

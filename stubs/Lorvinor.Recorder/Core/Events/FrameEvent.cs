// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
using Lorvinor.Recorder.Core.Dissector;

namespace Lorvinor.Recorder.Core.Events;

/// <summary>
/// A frame recorded on an interface, as its octets on the wire
/// </summary>
public class FrameEvent(byte[] octets, string? interfaceName) : LoggerEvent
{
    private readonly byte[] _octets = octets;

    public string? Interface { get; } = interfaceName;

    /// <summary>A one-octet acknowledgement, or a standard frame whose length and checksum agree</summary>
    public bool IsValidMessage => _octets.Length == 1
        || _octets.Length > 6 && _octets.Length == (_octets[5] & 0x0F) + 8
        && (byte)~_octets[..^1].Aggregate(0, (sum, octet) => sum ^ octet) == _octets[^1];

    public bool IsRepeated => _octets.Length > 1 && (_octets[0] & 0x20) == 0;

    public KnxMessage? GetMessage(BusmonFrameFormat format) => _octets.Length > 1 ? new(_octets) : null;
}

// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
using Lorvinor.Recorder.Core.Dissector.ApplicationLayer;

namespace Lorvinor.Recorder.Core.Dissector;

/// <summary>
/// The ways a recorded frame's octets can be laid out
/// </summary>
public enum BusmonFrameFormat
{
    Onwire,
}

/// <summary>
/// A KNX TP1 standard frame dissected from its octets as they are on the wire
/// </summary>
public class KnxMessage
{
    internal KnxMessage(byte[] frame)
    {
        var length = frame[5] & 0x0F;
        SourceAddress = new((ushort)(frame[1] << 8 | frame[2]));
        var destination = (ushort)(frame[3] << 8 | frame[4]);
        DestinationAddress = (frame[5] & 0x80) != 0 ? new GroupAddress(destination) : new IndividualAddress(destination);
        IsBroadcast = DestinationAddress is GroupAddress && destination == 0;
        HopCount = (frame[5] >> 4) & 0x07;
        TpduLength = length + 1;
        if (length > 0)
        {
            RawAsdu = frame[7..(7 + length)];
            var apci = (frame[6] & 0x03) << 8 | frame[7];
            Apci = (Apci)((apci & 0x3C0) == 0x3C0 ? apci : apci & 0x3C0);
        }
    }

    public IndividualAddress SourceAddress { get; }
    public KnxAddress DestinationAddress { get; }
    public bool IsBroadcast { get; }
    public int HopCount { get; }
    public Apci? Apci { get; }
    public byte[]? RawAsdu { get; }
    public int TpduLength { get; }
}

// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.MetaData;

/// <summary>
/// Knows the group values of the datapoint types
/// </summary>
public interface IGroupValueFormatter
{
    /// <summary>Whether the value (the APCI octet and its data octets) fits the datapoint type</summary>
    bool IsValid(byte[] value, string dpt);
}

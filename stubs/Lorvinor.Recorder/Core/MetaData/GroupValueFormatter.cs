// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.MetaData;

/// <summary>
/// Checks a group value's length against the data octets of its datapoint type's main number
/// </summary>
public class GroupValueFormatter : IGroupValueFormatter
{
    public bool IsValid(byte[] value, string dpt)
    {
        int? dataOctets = int.TryParse(dpt.Split('.')[0], out var mainNumber) ? mainNumber switch
        {
            1 or 2 or 3 or 23 => 0,
            4 or 5 or 6 or 17 or 18 or 20 => 1,
            7 or 8 or 9 or 22 => 2,
            10 or 11 => 3,
            12 or 13 or 14 => 4,
            16 => 14,
            _ => null,
        } : null;
        return dataOctets == null || value.Length == 1 + dataOctets;
    }
}

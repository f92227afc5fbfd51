// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.MetaData;

/// <summary>
/// What the KNX project says of an address; null where the project lacks it
/// </summary>
public interface IProjectInformation
{
    string? GetDeviceName(ushort address);

    string? GetGroupName(ushort address);

    /// <summary>The group's datapoint type, such as 9.001</summary>
    string? GetDatapointTypeId(ushort address);
}

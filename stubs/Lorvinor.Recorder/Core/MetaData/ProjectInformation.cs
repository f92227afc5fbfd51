// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.MetaData;

/// <summary>
/// A KNX project read from lines of text: address;name for a device (1.1.5), address;name[;dpt] for a group (1/2/3)
/// </summary>
public class ProjectInformation : IProjectInformation
{
    private readonly Dictionary<ushort, string> _devices = new();
    private readonly Dictionary<ushort, string[]> _groups = new();

    public ProjectInformation(IEnumerable<string> lines)
    {
        foreach (var line in lines)
        {
            var fields = line.Split(';', StringSplitOptions.TrimEntries);
            if (fields.Length < 2)
                continue;
            var parts = fields[0].Split('.', '/').Select(ushort.Parse).ToArray();
            if (fields[0].Contains('/'))
            {
                _groups[(ushort)(parts[0] << 11 | parts[1] << 8 | parts[2])] = fields;
            }
            else
            {
                _devices[(ushort)(parts[0] << 12 | parts[1] << 8 | parts[2])] = fields[1];
            }
        }
    }

    public string? GetDeviceName(ushort address) => _devices.GetValueOrDefault(address);

    public string? GetGroupName(ushort address) => _groups.GetValueOrDefault(address)?[1];

    public string? GetDatapointTypeId(ushort address) => _groups.GetValueOrDefault(address)?.ElementAtOrDefault(2);
}

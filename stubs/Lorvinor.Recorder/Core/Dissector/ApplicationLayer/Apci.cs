// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.Dissector.ApplicationLayer;

/// <summary>
/// The application layer services, as the ten APCI bits of a frame
/// </summary>
public enum Apci
{
    GroupValueRead = 0x000,
    GroupValueResponse = 0x040,
    GroupValueWrite = 0x080,
}

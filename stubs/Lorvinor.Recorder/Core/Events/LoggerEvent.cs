// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Core.Events;

/// <summary>
/// Something the Recorder has recorded
/// </summary>
public abstract class LoggerEvent
{
}

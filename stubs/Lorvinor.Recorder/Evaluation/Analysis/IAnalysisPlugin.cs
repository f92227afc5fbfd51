// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
using Lorvinor.Recorder.Core.Events;

namespace Lorvinor.Recorder.Evaluation.Analysis;

/// <summary>
/// An analysis the Recorder offers in its menu and runs on the recorded events
/// </summary>
public interface IAnalysisPlugin
{
    void Analyze(IEnumerable<LoggerEvent> displayedEvents, IEnumerable<LoggerEvent> selectedEvents, IServiceProvider serviceProvider, IReportAnalysisIssue output);

    string MenuTitle { get; }

    string? MenuIcon { get; }
}

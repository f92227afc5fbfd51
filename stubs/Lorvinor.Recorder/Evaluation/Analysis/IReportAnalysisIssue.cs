// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Evaluation.Analysis;

/// <summary>
/// Takes the issues an analysis finds
/// </summary>
public interface IReportAnalysisIssue
{
    void Report(IAnalysisPlugin plugin, AnalysisIssue issue);
}

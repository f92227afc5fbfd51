// Stand-in for the Lorvinor Recorder's own type, which can't be had here.
namespace Lorvinor.Recorder.Evaluation.Analysis;

/// <summary>
/// How much an issue matters
/// </summary>
public enum AnalysisIssueSeverity
{
    Hint,
    Information,
    Warning,
}

/// <summary>
/// An issue an analysis found, with its message formatted from its arguments
/// </summary>
public class AnalysisIssue(AnalysisIssueSeverity severity, int code, string message, params object?[] args)
{
    public AnalysisIssueSeverity Severity { get; } = severity;
    public int Code { get; } = code;
    public string Message { get; } = string.Format(message, args);
}

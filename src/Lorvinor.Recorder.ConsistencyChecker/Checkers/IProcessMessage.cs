/*
 * Contract for checkers that receive each decoded message with its interface and are later asked
 * for the issues they found.
 */
using Lorvinor.Recorder.Core.Dissector;
using Lorvinor.Recorder.Evaluation.Analysis;

namespace Lorvinor.Recorder.ConsistencyChecker.Checkers;

internal interface IProcessMessage
{
    void Inspect(KnxMessage message, string? @interface);
    
    IEnumerable<AnalysisIssue> ReportIssues();
}

/*
 * Tracks group reads per group address and interface, clears each one when a response arrives on
 * the same pair, and records which devices answered each group. Reads still open at the end become
 * issue 401. Groups answered by more than one distinct device become issue 402, which lists the
 * sources. A response to a group that was never read still records its sender.
 */
using Lorvinor.Recorder.ConsistencyChecker.Properties;
using Lorvinor.Recorder.Core.Dissector;
using Lorvinor.Recorder.Core.Dissector.ApplicationLayer;
using Lorvinor.Recorder.Evaluation.Analysis;

namespace Lorvinor.Recorder.ConsistencyChecker.Checkers;

/// <summary>
/// Verifies that there are matching responses for all group read requests
/// </summary>
internal class VerifyGroupValueReadResponse : IProcessMessage
{
    private const int BaseCode = 400;
    /// <summary>
    /// Keyed by group and interface, so a response seen on another interface leaves the read open;
    /// repeated reads of the same pair collapse into one entry.
    /// </summary>
    private readonly HashSet<Tuple<GroupAddress, string?>> _openReadRequests = new();
    private readonly Dictionary<GroupAddress, List<IndividualAddress>> _responders = new();
    
    public void Inspect(KnxMessage message, string? @interface)
    {
        if (message.Apci == Apci.GroupValueRead)
        {
            _openReadRequests.Add(Tuple.Create((GroupAddress)message.DestinationAddress, @interface));
            return;
        }

        if (message.Apci == Apci.GroupValueResponse)
        {
            var destination = (GroupAddress)message.DestinationAddress;
            _openReadRequests.Remove(Tuple.Create(destination, @interface));
            
            if (!_responders.TryGetValue(destination, out var responseSources))
            {
                _responders.Add(destination, responseSources = new List<IndividualAddress>());
            }
            // Each source is listed once, so repeated answers from one device don't count as
            // multiple responders.
            if (!responseSources.Contains(message.SourceAddress))
            {
                responseSources.Add(message.SourceAddress);
            }
        }
    }

    public IEnumerable<AnalysisIssue> ReportIssues()
    {
        foreach (var request in _openReadRequests)
        {
            yield return new AnalysisIssue(AnalysisIssueSeverity.Information, BaseCode + 1, Resources.ConsistencyChecker_NoGroupValueResponse, request.Item1, request.Item2);
        }

        foreach(var item in _responders.Where(r => r.Value.Count > 1))
        {
            yield return new AnalysisIssue(AnalysisIssueSeverity.Information, BaseCode + 2, Resources.ConsistencyChecker_MultipleGroupValueResponses, item.Key, string.Join(", ", item.Value));
        }
    }
}

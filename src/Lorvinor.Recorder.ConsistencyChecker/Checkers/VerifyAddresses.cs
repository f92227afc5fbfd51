/*
 * Collects every individual and group address seen in messages and, when asked, reports those that
 * the project information has no name for. Inspect only gathers addresses into sets, so duplicates
 * collapse. ReportIssues looks each address up in sorted order, individual addresses first with
 * code 101, then group addresses with code 102.
 */
using Lorvinor.Recorder.ConsistencyChecker.Properties;
using Lorvinor.Recorder.Core.Dissector;
using Lorvinor.Recorder.Core.MetaData;
using Lorvinor.Recorder.Evaluation.Analysis;

namespace Lorvinor.Recorder.ConsistencyChecker.Checkers;

internal class VerifyAddresses : IProcessMessage
{
    private readonly IProjectInformation _projectInformation;
    private const int BaseCode = 100;
    
    private readonly HashSet<IndividualAddress> _individualAddresses = new();
    private readonly HashSet<GroupAddress> _groupAddresses = new();

    public VerifyAddresses(IProjectInformation projectInformation)
    {
        _projectInformation = projectInformation;
    }

    public void Inspect(KnxMessage message, string? @interface)
    {
        _individualAddresses.Add(message.SourceAddress);
        switch (message.DestinationAddress)
        {
            case IndividualAddress destination:
                _individualAddresses.Add(destination);
                break;
            
            // Any destination that is not an individual address is treated as a group address,
            // except broadcasts, which are skipped.
            case var _ when !message.IsBroadcast:
                _groupAddresses.Add((GroupAddress)message.DestinationAddress);
                break;
        }
    }

    public IEnumerable<AnalysisIssue> ReportIssues()
    {
        foreach (var address in _individualAddresses.OrderBy(a => a))
        {
            // A null device name means the address is unknown to the project; the address is cast
            // to its 16-bit form for the lookup.
            if (_projectInformation.GetDeviceName((ushort)address) == null)
            {
                yield return new AnalysisIssue(AnalysisIssueSeverity.Information, BaseCode + 1, Resources.ConsistencyChecker_NotFoundInProject, address);
            }
        }
        foreach(var address in _groupAddresses.OrderBy(a => a))
        {
            if (_projectInformation.GetGroupName((ushort)address) == null)
            {
                yield return new AnalysisIssue(AnalysisIssueSeverity.Information, BaseCode + 2, Resources.ConsistencyChecker_NotFoundInProject, address);
            }
        }
    }
}

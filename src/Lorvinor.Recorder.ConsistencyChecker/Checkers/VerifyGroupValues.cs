/*
 * Checks the lengths of group write and response values per group address. Validation needs
 * project data, a formatter, a datapoint type for the group and a raw payload. When all are
 * present, the payload is checked against that type, and the TPDU lengths of failing values are
 * collected for warning 301. Otherwise lengths are collected unchecked, and a group seen with more
 * than one length yields warning 302. Values that pass validation are not recorded at all.
 */
using Lorvinor.Recorder.ConsistencyChecker.Properties;
using Lorvinor.Recorder.Core.Dissector;
using Lorvinor.Recorder.Core.Dissector.ApplicationLayer;
using Lorvinor.Recorder.Core.MetaData;
using Lorvinor.Recorder.Evaluation.Analysis;

namespace Lorvinor.Recorder.ConsistencyChecker.Checkers;

/// <summary>
/// Verifies that all received values for a given group have the same length
/// </summary>
internal class VerifyGroupValues : IProcessMessage
{
    private readonly IProjectInformation? _projectInformation;
    private readonly IGroupValueFormatter? _groupValueFormatter;
    private const int BaseCode = 300;
    private readonly Dictionary<GroupAddress, HashSet<uint>> _valueSizes = new();
    /// <summary>
    /// Filled only for groups whose datapoint type is known, so the non-null assertion at reporting
    /// relies on project information being present.
    /// </summary>
    private readonly Dictionary<GroupAddress, HashSet<uint>> _invalidValueSizes = new();

    public VerifyGroupValues(IProjectInformation? projectInformation, IGroupValueFormatter? groupValueFormatter)
    {
        _projectInformation = projectInformation;
        _groupValueFormatter = groupValueFormatter;
    }


    public void Inspect(KnxMessage message, string? @interface)
    {
        if (message.DestinationAddress is not GroupAddress destinationAddress)
            return;
        if (message.Apci is not (Apci.GroupValueResponse or Apci.GroupValueWrite)) 
            return;
        
        // Stays null when validation isn't possible: a missing service, no datapoint type for the
        // group, or no raw payload.
        bool? valueIsValidForDeclaredType = null;
        
        if (_projectInformation != null && _groupValueFormatter != null)
        {
            var dpt = _projectInformation.GetDatapointTypeId((ushort)message.DestinationAddress);
            if (dpt != null)
            {
                var value = message.RawAsdu;
                if (value != null)
                {
                    valueIsValidForDeclaredType = _groupValueFormatter.IsValid(value, dpt);
                }
            }
        }

        if (valueIsValidForDeclaredType != null)
        {
            if (!valueIsValidForDeclaredType.Value)
            {
                if (!_invalidValueSizes.TryGetValue(destinationAddress, out var sizeValues))
                {
                    _invalidValueSizes.Add(destinationAddress, sizeValues = new HashSet<uint>());
                }
                // Lengths are kept as a set; for example, failing writes of lengths 4, 3 and 4 are
                // reported as "3, 4".
                sizeValues.Add((uint)message.TpduLength);
                return;
            }
        }
        else
        {
            if (!_valueSizes.TryGetValue(destinationAddress, out var sizeValues))
            {
                _valueSizes.Add(destinationAddress, sizeValues = new HashSet<uint>());
            }
            sizeValues.Add((uint)message.TpduLength);
        }
    }

    public IEnumerable<AnalysisIssue> ReportIssues()
    {
        foreach (var item in _invalidValueSizes)
        {
            yield return new AnalysisIssue(AnalysisIssueSeverity.Warning, BaseCode + 1, Resources.ConsistencyChecker_IncompatibleGroupValueSizes, item.Key, _projectInformation!.GetDatapointTypeId((ushort)item.Key), string.Join(", ", item.Value.OrderBy(s => s)));
        }
        
        // One distinct length per group counts as consistent; lengths 2 and 3 seen for one group
        // are reported as "2, 3".
        foreach(var item in _valueSizes.Where(c => c.Value.Count > 1))
        {
            yield return new AnalysisIssue(AnalysisIssueSeverity.Warning, BaseCode + 2, Resources.ConsistencyChecker_DifferentGroupValueSizes, item.Key, string.Join(", ", item.Value.OrderBy(s => s)));
        }
    }
}

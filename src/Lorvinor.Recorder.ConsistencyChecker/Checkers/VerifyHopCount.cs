/*
 * Records which hop counts each source device uses on each interface as bits in a 32-bit mask. It
 * warns with code 201, listing the counts, when a device has used more than one. For example,
 * frames with hop counts 6 and 5 set mask 0x60, whose two set bits are reported as "5, 6".
 */
using Lorvinor.Recorder.ConsistencyChecker.Properties;
using Lorvinor.Recorder.Core.Dissector;
using Lorvinor.Recorder.Evaluation.Analysis;

namespace Lorvinor.Recorder.ConsistencyChecker.Checkers;

/// <summary>
/// Verifies that all frames received from a specific device use the same hop count
/// </summary>
internal class VerifyHopCount : IProcessMessage
{
    private const int BaseCode = 200;
    private readonly Dictionary<Tuple<IndividualAddress, string?>, uint> _hopCounts = new();

    public void Inspect(KnxMessage message, string? @interface)
    {
        // Store HopCount in bit mask
        var address = Tuple.Create(message.SourceAddress, @interface);
        if (!_hopCounts.ContainsKey(address))
        {
            _hopCounts.Add(address, (1u) << message.HopCount);
        }
        else
        {
            _hopCounts[address] |= (1u) << message.HopCount;
        }
    }
    
    public IEnumerable<AnalysisIssue> ReportIssues()
    {
        foreach (var item in _hopCounts.Where(c => CountSetBits(c.Value) > 1))
        {
            yield return new AnalysisIssue(AnalysisIssueSeverity.Warning, BaseCode + 1, Resources.ConsistencyChecker_DifferentHopCounts, item.Key.Item1, string.Join(", ", GetSetBits(item.Value)), item.Key.Item2);
        }
    }

    private static uint CountSetBits(uint n)
    {
        // Parallel bit count: it sums bits in pairs, then in nibbles, and the multiply gathers the
        // byte sums into the top byte.
        n -= (n >> 1) & 0x55555555;
        n = (n & 0x33333333) + ((n >> 2) & 0x33333333);
        return (((n + (n >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
    }
    private static IEnumerable<byte> GetSetBits(uint n)
    {
        // Walks bits 0 to 31 upward, so the counts come out in ascending order.
        byte index = 0;
        while (index < 32)
        {
            if ((n & (1u<<index)) != 0)
                yield return index;
            index++;
        }
    }
}

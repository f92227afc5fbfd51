/*
 * Runs ConsistencyCheckerPlugin as the Recorder would, on frames built octet by octet with correct
 * checksums. Analyze wires a GroupValueFormatter, a logger that keeps every logged exception and,
 * when given, the project into a fresh service provider. It then returns each reported issue as
 * "Severity Code: Message". Most tests keep only one check's codes, by their " 10", " 30" or " 40"
 * prefix, so other reports don't matter there.
 */
using Lorvinor.Recorder.Core.Events;
using Lorvinor.Recorder.Core.MetaData;
using Lorvinor.Recorder.Evaluation.Analysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lorvinor.Recorder.ConsistencyChecker.Tests;

/// <summary>
/// Runs the plug-in as the Recorder does, on frames made from their octets, and reads what it reports
/// </summary>
public class ConsistencyCheckerPluginTests
{
    // 1.1.1, 1.1.2, 1.1.3 and 1/0/1, 1/0/2, 1/0/3
    private const ushort Device1 = 0x1101, Device2 = 0x1102, Device3 = 0x1103;
    private const ushort Group1 = 0x0801, Group2 = 0x0802, Group3 = 0x0803;
    /// <summary>
    /// Second octets give the APCI: 0x00 read, 0x41 response (0x040 with 0x01 in its low six bits),
    /// 0x81 write; each TPDU is two octets, so its length field is 1.
    /// </summary>
    private static readonly byte[] Read = [0x00, 0x00], Response = [0x00, 0x41], Write = [0x00, 0x81];

    /// <summary>
    /// Holds 1.1.1, 1.1.2, 1/0/1 with DPT 1.001 and 1/0/3 with 9.001; 1/0/2 has no datapoint type
    /// and 1.1.3 is missing.
    /// </summary>
    private static readonly ProjectInformation Project = new([
        "1.1.1;Switch actuator",
        "1.1.2;Push button",
        "1/0/1;Light;1.001",
        "1/0/2;Scene",
        "1/0/3;Temperature;9.001",
    ]);

    private readonly CollectingLogger _logger = new();

    [Fact]
    public void WithoutProject_HintsAndCountsInvalidAndRepeatedFrames()
    {
        // The length field (1) fits nine octets, but the last octet is not the inverted XOR of the
        // others, so IsValidMessage is false.
        var badChecksum = new FrameEvent([0xBC, 0x11, 0x01, 0x08, 0x01, 0xE1, 0x00, 0x81, 0x00], "tp1");

        // Control 0x9C clears bit 0x20, marking the frame repeated; the lone 0xCC octet is an
        // acknowledgement and counts as valid.
        var issues = Analyze(null, Frame(Device1, Group1, Write), badChecksum, Frame(Device1, Group1, Write, control: 0x9C), new([0xCC], "tp1"));

        Assert.Equal(
        [
            "Hint 0: Not all device and group information for plausibility checks is available. Checks are skipped",
            "Warning 10: 1 frames are marked invalid",
            "Warning 11: 1 duplicated frames detected",
        ], issues);
    }

    [Fact]
    public void AddressesMissingFromProject_AreReported_BroadcastsLeftOut()
    {
        // 0x0809 is group 1/0/9; group 0x0000 is a broadcast and is not reported; routing 0x60
        // clears the group bit, so 0x1104 is device 1.1.4.
        var issues = Analyze(Project, Frame(Device1, Group1, Write), Frame(Device3, Group2, Write), Frame(Device2, 0x0809, Write), Frame(Device1, 0x0000, Write), Frame(Device1, 0x1104, Read, routing: 0x60));

        Assert.Equal(
        [
            "Information 101: Address 1.1.3 not found in project",
            "Information 101: Address 1.1.4 not found in project",
            "Information 102: Address 1/0/9 not found in project",
        ], issues.Where(i => i.Contains(" 10")));
    }

    [Fact]
    public void DeviceWithTwoHopCounts_OnOneInterface_IsReported()
    {
        // Routing 0xE0 gives hop count 6 and 0xD0 gives 5; Device2's two counts come on different
        // interfaces, so only 1.1.1 is reported.
        var issues = Analyze(Project, Frame(Device1, Group1, Write), Frame(Device1, Group1, Write, routing: 0xD0), Frame(Device2, Group1, Write), Frame(Device2, Group1, Write, routing: 0xD0, @interface: "tp2"));

        Assert.Equal(["Warning 201: Device 1.1.1 shows hop counters from 5, 6 on interface tp1."], issues);
    }

    [Fact]
    public void GroupValues_NotFittingTheirDatapointType_OrOfDifferentSizesWithoutOne_AreReported()
    {
        // DPT 1.001 has no data octets, so the three-octet write to 1/0/1 doesn't fit. 1/0/2 has
        // no type, so its write (3) and response (4) differ; its read is not among the listed
        // sizes. The 1/0/3 value fits 9.001's two data octets.
        var issues = Analyze(Project,
            Frame(Device1, Group1, Write), Frame(Device1, Group1, [0x00, 0x80, 0x01]),
            Frame(Device1, Group2, [0x00, 0x80, 0x01]), Frame(Device1, Group2, [0x00, 0x40, 0x01, 0x02]), Frame(Device1, Group2, Read),
            Frame(Device1, Group3, [0x00, 0x80, 0x0C, 0x1A]));

        Assert.Equal(
        [
            "Warning 301: Values in group 1/0/1 do not match datapoint type DPT1.001 length. Observed lengths: 3",
            "Warning 302: Different sizes for group 1/0/2: 3, 4",
        ], issues.Where(i => i.Contains(" 30")));
    }

    [Fact]
    public void GroupReads_WithoutOrWithSeveralResponses_AreReported()
    {
        // 1/0/1 is read with no answer and 1/0/2 gets two answers; 1/0/3 gets exactly one, so it
        // is not reported.
        var issues = Analyze(Project,
            Frame(Device1, Group1, Read),
            Frame(Device1, Group2, Read), Frame(Device1, Group2, Response), Frame(Device2, Group2, Response),
            Frame(Device2, Group3, Read), Frame(Device1, Group3, [0x00, 0x40, 0x0C, 0x1A]));

        Assert.Equal(
        [
            "Information 401: No response was received issued to read request to 1/0/1 from device tp1",
            "Information 402: Multiple responses issued for read request to 1/0/2: 1.1.1, 1.1.2",
        ], issues.Where(i => i.Contains(" 40")));
    }

    [Fact]
    public void CheckerThatFails_IsLogged_AndTheOtherChecksStillReport()
    {
        // Both frames go to individual address 1.1.2; one checker throws on them, yet the
        // hop-count check still runs.
        var issues = Analyze(Project, Frame(Device1, Device2, Read, routing: 0x60), Frame(Device1, Device2, Write, routing: 0x50));

        Assert.IsType<InvalidCastException>(Assert.Single(_logger.Errors));
        Assert.Equal(["Warning 201: Device 1.1.1 shows hop counters from 5, 6 on interface tp1."], issues);
    }

    private List<string> Analyze(IProjectInformation? project, params FrameEvent[] frames)
    {
        var services = new ServiceCollection()
            .AddSingleton<IGroupValueFormatter, GroupValueFormatter>()
            .AddSingleton<ILogger<ConsistencyCheckerPlugin>>(_logger);
        if (project != null)
        {
            services.AddSingleton(project);
        }
        var report = new CollectingReport();
        // The frames are the displayed events; no events are selected.
        new ConsistencyCheckerPlugin().Analyze(frames, [], services.BuildServiceProvider(), report);
        return report.Issues;
    }

    /// <summary>A TP1 standard frame with its checksum; routing holds the address type and hop count, the length is added</summary>
    private static FrameEvent Frame(ushort source, ushort destination, byte[] tpdu, byte routing = 0xE0, byte control = 0xBC, string @interface = "tp1")
    {
        // Length nibble is TPDU length minus one, e.g. 0xE0 | 1 = 0xE1 for Write, giving nine
        // octets, which is 1 + 8 as IsValidMessage requires.
        byte[] octets = [control, (byte)(source >> 8), (byte)source, (byte)(destination >> 8), (byte)destination, (byte)(routing | (tpdu.Length - 1)), .. tpdu, 0];
        // The checksum is computed the same way FrameEvent.IsValidMessage checks it.
        octets[^1] = (byte)~octets[..^1].Aggregate(0, (sum, octet) => sum ^ octet);
        return new(octets, @interface);
    }

    private sealed class CollectingReport : IReportAnalysisIssue
    {
        public List<string> Issues { get; } = new();

        public void Report(IAnalysisPlugin plugin, AnalysisIssue issue) => Issues.Add($"{issue.Severity} {issue.Code}: {issue.Message}");
    }

    private sealed class CollectingLogger : ILogger<ConsistencyCheckerPlugin>
    {
        public List<Exception?> Errors { get; } = new();

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// Every log call adds its exception, null or not, whatever the level, so Errors counts all
        /// log calls.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) => Errors.Add(exception);
    }
}

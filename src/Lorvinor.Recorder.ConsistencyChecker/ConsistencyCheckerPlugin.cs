/*
 * Runs the consistency checks over the displayed events as an analysis plugin. It builds the
 * checkers from optional services, passes each valid decoded frame to every checker, and counts
 * invalid and repeated frames. It then reports a hint when project data is missing, then the frame
 * count warnings, and finally every checker's issues in checker order. The address checker is
 * included only when project information is available; the others run with or without it.
 */
using Lorvinor.Recorder.ConsistencyChecker.Checkers;
using Lorvinor.Recorder.ConsistencyChecker.Properties;
using Lorvinor.Recorder.Core.Dissector;
using Lorvinor.Recorder.Core.Events;
using Lorvinor.Recorder.Core.MetaData;
using Lorvinor.Recorder.Evaluation.Analysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Lorvinor.Recorder.ConsistencyChecker;

public class ConsistencyCheckerPlugin : IAnalysisPlugin
{
    public void Analyze(IEnumerable<LoggerEvent> displayedEvents, IEnumerable<LoggerEvent> selectedEvents, IServiceProvider serviceProvider, IReportAnalysisIssue output)
    {
        var messageProcessors = new List<IProcessMessage>();
        var projectInformation = serviceProvider.GetService<IProjectInformation>();
        var groupValueFormatter = serviceProvider.GetService<IGroupValueFormatter>();
        // Falls back to a logger that discards output, so logging calls never need a null check.
        var logger = serviceProvider.GetService<ILogger<ConsistencyCheckerPlugin>>() ?? new NullLogger<ConsistencyCheckerPlugin>();

        if (projectInformation == null)
        {
            output.Report(this, new AnalysisIssue(AnalysisIssueSeverity.Hint, 0, Resources.ConsistencyChecker_ChecksWithoutProjectData));
        }
        
        messageProcessors.Add(new VerifyHopCount());
        if (projectInformation != null)
        {
            messageProcessors.Add(new VerifyAddresses(projectInformation));
        }
        messageProcessors.Add(new VerifyGroupValues(projectInformation, groupValueFormatter));
        messageProcessors.Add(new VerifyGroupValueReadResponse());

        // Iterate over events and extract individual device addresses and hop counts
        int invalidFrameCount = 0;
        int repeatedFrameCount = 0;
        foreach (var ev in displayedEvents)
        {
            // Events that are not frames are skipped without being counted.
            if (ev is not FrameEvent { } frameEvent)
                continue;
            if (!frameEvent.IsValidMessage)
            {
                invalidFrameCount++;
                continue;
            }

            // Repeated frames are counted but still inspected, so the checkers see them too.
            if (frameEvent.IsRepeated)
            {
                repeatedFrameCount++;
            }

            var knxMessage = frameEvent.GetMessage(BusmonFrameFormat.Onwire);
            // Frames that can't be decoded in on-wire format are skipped silently and are not
            // counted as invalid.
            if (knxMessage == null)
                continue;
            foreach (var process in messageProcessors)
            {
                // A failing checker is logged and skipped for this frame only, so one bad message
                // doesn't stop the other checkers or later frames.
                try
                {
                    process.Inspect(knxMessage, frameEvent.Interface);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "Failed to inspect message");
                }
            }
        }

        if (invalidFrameCount > 0)
        {
            output.Report(this, new AnalysisIssue(AnalysisIssueSeverity.Warning, 10, Resources.ConsistencyChecker_InvalidFrames, invalidFrameCount));
        }
        if (repeatedFrameCount > 0)
        {
            output.Report(this, new AnalysisIssue(AnalysisIssueSeverity.Warning, 11, Resources.ConsistencyChecker_Repetitions, repeatedFrameCount));
        }
        
        // Report issues
        foreach (var process in messageProcessors)
        {
            // Issues are reported only after all frames have been inspected, since the checkers
            // judge the whole recording.
            foreach (var issue in process.ReportIssues())
            {
                output.Report(this, issue);
            }
        }
    }

    public string MenuTitle => Resources.ConsistencyChecker_Title;
    public string? MenuIcon => null;
}

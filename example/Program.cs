using Lorvinor.Recorder.Core.Events;
using Lorvinor.Recorder.Core.MetaData;
using Lorvinor.Recorder.Evaluation.Analysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Lorvinor.Recorder.ConsistencyChecker.Example;

/// <summary>
/// Does the Recorder's part: reads a recording and, if given, a project, runs the Consistency checker on them and prints what it reports
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // Without a recording there is nothing to analyse, so a non-zero exit code signals wrong
        // usage.
        if (args.Length == 0)
        {
            Console.Error.WriteLine("Usage: dotnet run --project example -- RECORDING [PROJECT]");
            return 1;
        }

        // One frame a line: the interface's name, then the frame's octets in hex
        var frames = File.ReadLines(args[0])
            .Where(line => !string.IsNullOrWhiteSpace(line) && !line.StartsWith('#'))
            .Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Select(fields => new FrameEvent(Convert.FromHexString(string.Concat(fields[1..])), fields[0]))
            .ToList();

        // The formatter is always registered; the project only when a second argument is given, so
        // without it the plug-in reports its hint and skips the address checks.
        var services = new ServiceCollection()
            .AddSingleton<IGroupValueFormatter, GroupValueFormatter>()
            .AddLogging(logging => logging.AddConsole());
        if (args.Length > 1)
        {
            services.AddSingleton<IProjectInformation>(new ProjectInformation(File.ReadLines(args[1])));
        }
        // Disposing the provider at the end of Main also disposes the console logger, which writes
        // out its queued messages.
        using var serviceProvider = services.BuildServiceProvider();

        var plugin = new ConsistencyCheckerPlugin();
        Console.WriteLine(plugin.MenuTitle);
        // No events are passed as selected; the plug-in reads only the displayed ones.
        plugin.Analyze(frames, [], serviceProvider, new ConsoleReport());
        return 0;
    }

    /// <summary>
    /// Prints each issue on a line of its own: severity, code, then the message
    /// </summary>
    private sealed class ConsoleReport : IReportAnalysisIssue
    {
        public void Report(IAnalysisPlugin plugin, AnalysisIssue issue) => Console.WriteLine($"{issue.Severity} {issue.Code}: {issue.Message}");
    }
}

/*
 * Tests the program end to end. Each test clears log/, calls Program.Main with no arguments, then
 * closes the global Serilog logger and parses the log files. Events splits a file at each
 * timestamp-and-level header, so a message that spans several lines stays one event. The tests
 * share the global logger, the log folder and a settings file, so parallel runs are turned off.
 */
using System.Text.RegularExpressions;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Obrolia.My.Crypto.tester.Tests;

/// <summary>
/// Runs Program.Main as the program itself does and reads what it writes under log/.
/// </summary>
public class ProgramTests
{
    private static readonly string LogFolder = Path.Combine(Directory.GetCurrentDirectory(), "log");
    /// <summary>
    /// Matches, at the start of any line, a timestamp with milliseconds and offset followed by the
    /// bracketed three-letter level; group 1 captures the level.
    /// </summary>
    private static readonly Regex EventStart = new(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} [+-]\d\d:\d\d \[(\w{3})\] ", RegexOptions.Multiline);

    /// <summary>Closes the previous run's logger and removes its log folder.</summary>
    private static void ClearLog()
    {
        Log.CloseAndFlush();
        if (Directory.Exists(LogFolder)) Directory.Delete(LogFolder, true);
    }

    private static void Run()
    {
        ClearLog();
        Program.Main([]);
    }

    /// <summary>Flushes the logger and returns the events of log/tester.{name}.log as level and message.</summary>
    private static List<(string Level, string Message)> Events(string name)
    {
        Log.CloseAndFlush();
        var path = Path.Combine(LogFolder, $"tester.{name}.log");
        var text = File.Exists(path) ? File.ReadAllText(path) : "";
        var starts = EventStart.Matches(text);
        // Each message runs from the end of its header to the start of the next header, or to the
        // end of the text for the last event, with trailing line breaks trimmed.
        return starts.Select((m, i) => (m.Groups[1].Value,
            text[(m.Index + m.Length)..(i + 1 < starts.Count ? starts[i + 1].Index : text.Length)].TrimEnd('\n', '\r'))).ToList();
    }

    /// <summary>The occurrence-th event starting with input is followed by output carrying the same text.</summary>
    private static void AssertRoundTrip(string input, string output, string suffix, int occurrence)
    {
        var messages = Events("all").Select(e => e.Message).ToList();
        // ElementAt counts matches from 0 and throws if fewer than occurrence + 1 messages start
        // with input.
        var index = messages.Select((m, i) => (m, i)).Where(p => p.m.StartsWith(input)).ElementAt(occurrence).i;
        var text = messages[index][input.Length..];
        // Example: input "input: ", output "output: ", suffix " " and message "input: abc" expect
        // the next event to be "output: abc ".
        Assert.Equal(output + text + suffix, messages[index + 1]);
    }

    [Fact]
    public void CompressionRoundTripGivesInputBack()
    {
        Run();
        AssertRoundTrip("input: ", "output: ", " ", 0);
    }

    [Fact]
    public void CompressEncryptDecryptDecompressGivesInputBack()
    {
        Run();
        AssertRoundTrip("input: ", "output: ", " ", 1);
    }

    [Fact]
    public void StringEncryptDecryptGivesBothTextsBack()
    {
        Run();
        AssertRoundTrip("input {", "output : {", "", 0);
        AssertRoundTrip("input {", "output : {", "", 1);
    }

    [Fact]
    public void InMemoryArchiveSucceeds()
    {
        Run();
        var all = Events("all");
        Assert.Contains(("DBG", "In-memory zip/encrypt/decrypt/unzip : SUCCESS"), all);
        Assert.DoesNotContain(all, e => e.Level == "ERR");
    }

    [Fact]
    public void MissingSettingsFileStopsMainBeforeAnyStage()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "serilog.filter.specific.json");
        File.Move(file, file + ".away");
        try
        {
            ClearLog();
            Assert.Throws<FileNotFoundException>(() => Program.Main([]));
            // The folder must still be absent, so Main threw before any log file was created.
            Assert.False(Directory.Exists(LogFolder));
        }
        finally
        {
            // Restoring the file in finally keeps it in place for the tests that run after this
            // one.
            File.Move(file + ".away", file);
        }
    }

    [Fact]
    public void EachLogFileGetsWhatItsFilterLetsThrough()
    {
        Run();
        // This event is logged after Main returns. The assertions expect it in the error and all
        // files but not in debug, which is the + 1 in the count of all.
        Log.Logger.Error("a stage failed");
        string[] specificLines = ["This line should be in specific and all", "This line should be in specific, all and error"];

        Assert.Equal(specificLines, Events("specific").Select(e => e.Message));
        Assert.Equal([("DBG", specificLines[1]), ("ERR", "a stage failed")], Events("error"));
        var debug = Events("debug");
        Assert.Contains(("DBG", "IV Length: 16"), debug);
        Assert.All(debug, e => Assert.Equal("DBG", e.Level));
        Assert.DoesNotContain(debug, e => specificLines.Contains(e.Message));
        Assert.Equal(debug.Count + specificLines.Length + 1, Events("all").Count);
    }

    [Fact]
    public void EnvironmentVariableOverridesJsonSetting()
    {
        // The double underscores map to the key Serilog:MinimumLevel:Default. The test expects
        // this to stop Main's debug events from reaching the all file.
        Environment.SetEnvironmentVariable("Serilog__MinimumLevel__Default", "Information");
        try
        {
            Run();
            Log.Logger.Information("after the run");
            Assert.Equal([("INF", "after the run")], Events("all"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("Serilog__MinimumLevel__Default", null);
        }
    }
}

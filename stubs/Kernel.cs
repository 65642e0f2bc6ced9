/*
 * Replacement of outside code: a small working Obrolia.Tools.Log.Kernel that sets Serilog's global
 * logger from the configuration, with only the member the tester calls.
 */
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Settings.Configuration;

namespace Obrolia.Tools.Log;

/// <summary>
/// Logging setup: console, one file with every event, and one file per entry of SerilogFilters.
/// </summary>
public static class Kernel
{
    /// <summary>
    /// Reads the Serilog section, writes every event to the console and to {appName}.all.log, and
    /// each SerilogFilters entry to {appName}.{entry}.log through that entry's own filters. Events
    /// written from inside the class named specificContext get SourceContext set to that name.
    /// </summary>
    public static void SetupLogging(IConfiguration config, string logFolder, string appName, string specificContext)
    {
        var logger = new LoggerConfiguration()
            .ReadFrom.Configuration(config)
            .Enrich.With(new ClassContextEnricher(specificContext))
            .WriteTo.Console()
            .WriteTo.File(Path.Combine(logFolder, $"{appName}.all.log"));
        foreach (var filter in config.GetSection("SerilogFilters").GetChildren())
        {
            logger.WriteTo.Logger(sub => sub
                .MinimumLevel.Verbose()
                .ReadFrom.Configuration(config, new ConfigurationReaderOptions { SectionName = filter.Path })
                .WriteTo.File(Path.Combine(logFolder, $"{appName}.{filter.Key}.log")));
        }
        Serilog.Log.Logger = logger.CreateLogger();
    }

    /// <summary>
    /// Sets SourceContext to the class name when the event is written from inside that class.
    /// </summary>
    private sealed class ClassContextEnricher(string className) : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (new StackTrace().GetFrames().Any(frame => frame.GetMethod()?.DeclaringType?.Name == className))
                logEvent.AddOrUpdateProperty(propertyFactory.CreateProperty(Constants.SourceContextPropertyName, className));
        }
    }
}

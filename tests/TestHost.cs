using System;
using System.IO;
using Host;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>One host for the whole run, joined as the host program joins the parts, over a temporary home.</summary>
public static class TestHost
{
    public static readonly string Home = Directory.CreateTempSubdirectory("plugins-tests").FullName;

    private static readonly Lazy<PluginHost> host = new(() =>
    {
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Home, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Home, "config")).FullName);
        return new PluginHost(typeof(Plugins.Acrobat.AcrobatRetreiver).Assembly,
            new HostOptions { DataDir = Path.Combine(Home, "hostdata"), ContentDir = Path.Combine(Home, "content") });
    });

    public static PluginHost Instance => host.Value;

    public static ApplicationInfo Window(string process, string title, int? id = null, int? major = null) =>
        new() { ProcessName = process, WindowTitle = title, ProcessId = id, ProductMajorPart = major };

    /// <summary>Runs the action and returns what it wrote to the host's log.</summary>
    public static string Log(Action action)
    {
        var saved = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(saved);
        }
        return log.ToString();
    }
}

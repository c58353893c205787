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
        // Calendar times are checked in UTC.
        Environment.SetEnvironmentVariable("TZ", "UTC");
        TimeZoneInfo.ClearCachedData();
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(Home, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Home, "config")).FullName);
        return new PluginHost(typeof(Plugins.Acrobat.AcrobatRetreiver).Assembly,
            new HostOptions { DataDir = Path.Combine(Home, "hostdata"), ContentDir = Path.Combine(Home, "content") });
    });

    public static PluginHost Instance => host.Value;

    public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    /// <summary>A free port on 127.0.0.1.</summary>
    public static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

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

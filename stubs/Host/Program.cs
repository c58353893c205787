// Stand-in of the host program: the start. Usage:
//   Host [--data-dir DIR] [--content-dir DIR] [--set name=value]... list|track
// list: what each part registered, and which part failed to load and why.
// track: reads windows from standard input, one a line, fields separated by tabs
//   (process name, window title, process id, product major version), and prints each one's document and status.
using System;
using System.IO;
using System.Reflection;
using Host;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var options = new HostOptions();
string? command = null;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--data-dir": options.DataDir = args[++i]; break;
        case "--content-dir": options.ContentDir = args[++i]; break;
        case "--set":
            var pair = args[++i].Split('=', 2);
            options.Settings[pair[0]] = pair.Length > 1 ? pair[1] : "";
            break;
        default: command = args[i]; break;
    }
}

var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Plugins.dll"));
using var host = new PluginHost(assembly, options);
switch (command)
{
    case "list":
        foreach (var (part, registrations) in host.Registered)
            Console.WriteLine(part + Environment.NewLine + string.Concat(registrations.ConvertAll(r => "  " + r + Environment.NewLine)).TrimEnd());
        foreach (var plugin in host.Plugins)
            Console.WriteLine("plugin " + plugin.GetType().FullName);
        foreach (var (part, reason) in host.Failed)
            Console.WriteLine($"failed {part}: {reason}");
        return 0;
    case "track":
        while (Console.ReadLine() is { } line)
        {
            var f = line.Split('\t');
            var application = new ApplicationInfo
            {
                ProcessName = f[0],
                WindowTitle = f.Length > 1 ? f[1] : "",
                ProcessId = f.Length > 2 && int.TryParse(f[2], out var id) ? id : null,
                ProductMajorPart = f.Length > 3 && int.TryParse(f[3], out var major) ? major : null
            };
            var (document, status) = host.Track(application);
            Console.WriteLine($"{application.ProcessName}\t{application.WindowTitle}\t" +
                (document == null ? "no document" : $"{document.DocumentName}\t{document.DocumentType}\t{document.DocumentGroupName}") +
                $"\t{status?.ToString() ?? "no status"}");
        }
        return 0;
    default:
        Console.Error.WriteLine("usage: Host [--data-dir DIR] [--content-dir DIR] [--set name=value]... list|track");
        return 2;
}

// Stand-in of the host program: the start. Usage:
//   Host [--data-dir DIR] [--content-dir DIR] [--set name=value]... COMMAND
// list: what each part registered, and which part failed to load and why.
// track: reads windows from standard input, one a line, fields separated by tabs
//   (process name, window title, process id, product major version), and prints each one's document and status.
// dayview TIMELINE.json FROM [TO]: the activities that the timeline's day-view loader gives for the days.
// fetch TIMELINE.json FROM TO: the activities that the timeline's activity fetcher gives for the days.
//   Days are yyyy-MM-dd. TIMELINE.json: {"TimelineType": ..., "SourceTypeName": ..., "DisplayName": ..., "Properties": {...}}.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Host;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var options = new HostOptions();
string? command = null;
var arguments = new System.Collections.Generic.List<string>();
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
        default:
            if (command == null)
                command = args[i];
            else
                arguments.Add(args[i]);
            break;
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
        var registry = host.Registry;
        foreach (var (kind, names) in new (string, System.Collections.Generic.IEnumerable<string>)[]
                 {
                     ("timeline type", registry.TimelineTypes.Keys), ("timeline factory", registry.TimelineFactories.Keys),
                     ("entity factory", registry.EntityFactories.Keys), ("source type", registry.SourceTypes.Keys),
                     ("wizard factory", registry.WizardFactories.Keys), ("day-view loader", registry.DayViewLoaders.Keys),
                     ("activity fetcher", registry.ActivityFetchers.Keys)
                 })
        {
            foreach (var name in names)
                Console.WriteLine($"{kind} {name}");
        }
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
    case "dayview" when arguments.Count >= 2:
    case "fetch" when arguments.Count >= 3:
    {
        var days = arguments.Skip(1).Select(d => DateOnly.ParseExact(d, "yyyy-MM-dd").DayNumber).ToArray();
        var timeline = host.LoadTimeline(arguments[0]);
        var (activities, error) = command == "dayview" ? host.DayView(timeline, days[0], days[^1]) : host.Fetch(timeline, days[0], days[1]);
        foreach (var activity in activities)
            Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm}\t{activity.EndTime:yyyy-MM-dd HH:mm}\t{activity.Group?.DisplayName}\t{activity.DisplayName}" +
                (activity.IsActive ? "" : "\tinactive"));
        if (error != null)
            Console.WriteLine($"error for timeline {timeline.DisplayName}: {error.GetBaseException().Message}");
        return 0;
    }
    default:
        Console.Error.WriteLine("usage: Host [--data-dir DIR] [--content-dir DIR] [--set name=value]... list|track|dayview TIMELINE FROM [TO]|fetch TIMELINE FROM TO");
        return 2;
}

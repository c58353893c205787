// Stand-in of the host SDK's application settings: named values that the host sets from its command
// line, read through snapshots, with subscriptions to later changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        /// <summary>The named value converted to T, or default when it is not set.</summary>
        T? Get<T>(string name);
    }

    public class GlobalAppSettings
    {
        public const string DataDirSettingName = "DataDir";
        public const string DayStartTimeSettingName = "DayStartTime";

        private readonly Dictionary<string, string> values;
        private event Action<IGlobalAppSettingsSnapshot>? Changed;

        public GlobalAppSettings(IDictionary<string, string> values)
        {
            this.values = new Dictionary<string, string>(values);
        }

        /// <summary>When the user's day starts.</summary>
        public TimeSpan LocalDayStartTime => GetSnapshot().Get<TimeSpan?>(DayStartTimeSettingName) ?? TimeSpan.Zero;

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            lock (values)
                return new Snapshot(new Dictionary<string, string>(values));
        }

        public void Set(string name, string value)
        {
            lock (values)
                values[name] = value;
            Changed?.Invoke(GetSnapshot());
        }

        /// <summary>Calls the handler on each later change; a handler that throws does not stop the others.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Action<IGlobalAppSettingsSnapshot> safe = snapshot =>
            {
                try
                {
                    handler(snapshot);
                }
                catch (Exception ex)
                {
                    Logging.ApplicationLog.WriteError(ex);
                }
            };
            Changed += safe;
            return new Subscription(() => Changed -= safe);
        }

        private sealed class Subscription(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }

        private sealed class Snapshot(Dictionary<string, string> values) : IGlobalAppSettingsSnapshot
        {
            public T? Get<T>(string name)
            {
                if (!values.TryGetValue(name, out var text))
                    return default;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T?)TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }
        }
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        /// <summary>The host's data folder.</summary>
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.Get<string>(GlobalAppSettings.DataDirSettingName) ?? "";
    }
}

namespace ManicTime.Api
{
    /// <summary>The names of the files that the host keeps for the title rules.</summary>
    public static class DefaultFiles
    {
        public const string TitleRewriteRulesFileName = "TitleRewriteRules.txt";
        public const string BaseTitleRewriteRulesFileName = "BaseTitleRewriteRules.txt";
    }
}

// Stand-in of the host SDK's shared helpers: the log, document types, an LRU cache and string and URI
// helpers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared
{
    public static class DocumentType
    {
        public const string Website = "Website";
        public const string Document = "Document";
    }

    /// <summary>
    /// A cache that holds at most maxCapacity entries, dropping the least recently used one, and drops an
    /// entry that nobody read or wrote for expireAfter. Null for either means no limit. Thread safe.
    /// </summary>
    public class LruCache<TKey, TValue> where TKey : notnull
    {
        private readonly int? maxCapacity;
        private readonly TimeSpan? expireAfter;
        private readonly Dictionary<TKey, LinkedListNode<(TKey Key, TValue Value, DateTime Touched)>> map;
        private readonly LinkedList<(TKey Key, TValue Value, DateTime Touched)> order = new();

        public LruCache(int? maxCapacity = null, TimeSpan? expireAfter = null, int? initialCapacity = null)
        {
            this.maxCapacity = maxCapacity;
            this.expireAfter = expireAfter;
            map = new(initialCapacity ?? 0);
        }

        public TValue this[TKey key]
        {
            set
            {
                lock (order)
                {
                    if (map.Remove(key, out var old))
                        order.Remove(old);
                    map[key] = order.AddFirst((key, value, DateTime.UtcNow));
                    while (maxCapacity is { } max && map.Count > max)
                    {
                        map.Remove(order.Last!.Value.Key);
                        order.RemoveLast();
                    }
                }
            }
        }

        /// <summary>The value, or default for a missing, expired or null key.</summary>
        public TValue? GetValueOrDefault(TKey key) => TryGet(key, out var value) ? value : default;

        private bool TryGet(TKey key, out TValue value)
        {
            value = default!;
            if (key is null)
                return false;
            lock (order)
            {
                if (!map.TryGetValue(key, out var node))
                    return false;
                order.Remove(node);
                if (expireAfter is { } expiry && DateTime.UtcNow - node.Value.Touched > expiry)
                {
                    map.Remove(key);
                    return false;
                }
                node.Value = (key, node.Value.Value, DateTime.UtcNow);
                order.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class StringExtensions
    {
        public static bool IsAnyOfIgnoringCase(this string value, IEnumerable<string> candidates) =>
            candidates.Any(c => string.Equals(value, c, StringComparison.OrdinalIgnoreCase));
    }

    public static class IOHelper
    {
        /// <summary>Runs the action, trying again a few times while the file is busy.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (System.IO.IOException) when (attempt < 5)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }

    public static class UriParserHelper
    {
        /// <summary>The absolute URI that the text holds, or null.</summary>
        public static Uri? TryParse(string? text) =>
            Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log; the stand-in writes it to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteInfo(string format, params object[] args) => Write("info", format, args);

        public static void WriteError(string format, params object[] args) => Write("error", format, args);

        public static void WriteError(Exception ex) => Write("error", ex.ToString(), []);

        private static void Write(string level, string format, object[] args) =>
            Console.Error.WriteLine($"[{level}] " + (args.Length == 0 ? format : string.Format(format, args)));
    }
}

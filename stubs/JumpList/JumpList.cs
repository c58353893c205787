// Stand-in of the JumpList library, which no registry serves: it reads an .automaticDestinations-ms
// file, an OLE compound file whose DestList stream lists the application's recent files, as the
// format's public description lays it out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JumpList.Automatic;
using OpenMcdf;

namespace JumpList
{
    public static class JumpList
    {
        public static AutomaticDestination LoadAutoJumplist(string path)
        {
            using var root = RootStorage.OpenRead(path);
            using var reader = new BinaryReader(root.OpenStream("DestList"), Encoding.Unicode);
            // Header: version, entry count, pinned count, a float, last entry number, unknown,
            // revision, unknown.
            var version = reader.ReadInt32();
            var count = reader.ReadInt32();
            reader.ReadBytes(24);
            var entries = new List<DestListEntry>();
            for (var i = 0; i < count; i++)
            {
                // Checksum, four object identifiers, host name, entry number, unknown.
                reader.ReadBytes(96);
                var lastModified = new DateTimeOffset(DateTime.FromFileTimeUtc(reader.ReadInt64()));
                reader.ReadInt32(); // pin status
                if (version > 1)
                    reader.ReadBytes(16); // unknown, access count, unknown
                var entryPath = new string(reader.ReadChars(reader.ReadUInt16()));
                if (version > 1)
                    reader.ReadInt32();
                entries.Add(new DestListEntry(entryPath, lastModified));
            }

            var appId = Path.GetFileName(path).Split('.')[0];
            return new AutomaticDestination(path, new AppIdInfo(appId), entries);
        }
    }
}

namespace JumpList.Automatic
{
    public record AppIdInfo(string AppId);

    public record DestListEntry(string Path, DateTimeOffset LastModified);

    public record AutomaticDestination(string SourceFile, AppIdInfo AppId, IReadOnlyList<DestListEntry> DestListEntries);
}

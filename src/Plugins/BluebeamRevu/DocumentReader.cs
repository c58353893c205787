/*
 * Parses the recent-files binary stream: a header, a 32-bit entry count, then for each entry a
 * 64-bit value, a flag and six fields, with strings in BinaryReader's length-prefixed encoding.
 */
using System;
using System.IO;
using System.Linq;

namespace Plugins.BluebeamRevu;

internal static class DocumentReader
{
    public static RevuDocument[] ReadAll(BinaryReader reader)
    {
        reader.ReadUInt32();
        reader.ReadInt64();
        var count = reader.ReadUInt32();
        return Enumerable.Range(1, (int)count).Select(_ =>
        {
            reader.ReadInt64();
            reader.ReadBoolean();
            return GetRecentFileEntry(reader);
        }).ToArray();
    }

    private static RevuDocument GetRecentFileEntry(BinaryReader reader)
    {
        var filePath = reader.ReadString();
        var fileName = reader.ReadString();
        // The stored 64-bit value is taken as DateTime ticks, with unspecified kind.
        var lastAccessTimeUtc = new DateTime(reader.ReadInt64());
        var lastPageIndex = reader.ReadInt32();
        var bfaFilePath = reader.ReadString();
        var userFileName = reader.ReadString().Trim();
        return new RevuDocument(filePath, fileName, lastAccessTimeUtc, lastPageIndex, bfaFilePath, userFileName);
    }
}

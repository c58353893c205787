/*
 * Immutable holder for one recent-file entry; constructor arguments map to properties by position,
 * so Revision stores the last page index and Project the trimmed user file name.
 */
using System;

namespace Plugins.BluebeamRevu;

internal class RevuDocument
{
    public RevuDocument(string filePath, string fileName, DateTime lastAccessTimeUtc, int lastPageIndex,
        string bfaFileName, string userFileName)
    {
        DirectoryPath = filePath;
        FileName = fileName;
        LastWriteUtc = lastAccessTimeUtc;
        Revision = lastPageIndex;
        Owner = bfaFileName;
        Project = userFileName;
    }

    public string DirectoryPath { get; }
    public string FileName { get; }
    public DateTime LastWriteUtc { get; }
    public int Revision { get; }
    public string Owner { get; }
    public string Project { get; }
}

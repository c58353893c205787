using System;

namespace Plugins.BluebeamRevu;

internal class RevuDocument
{
    public RevuDocument(string filePath, string fileName, DateTime lastAccessTimeUtc, int lastPageIndex,
        string bfaFilePath, string userFileName)
    {
        DirectoryPath = filePath;
        FileName = fileName;
        LastAccessTimeUtc = lastAccessTimeUtc;
        LastPageIndex = lastPageIndex;
        BfaFilePath = bfaFilePath;
        UserFileName = userFileName;
    }

    public string DirectoryPath { get; }
    public string FileName { get; }
    public DateTime LastAccessTimeUtc { get; }
    public int LastPageIndex { get; }
    public string BfaFilePath { get; }
    public string UserFileName { get; }
}

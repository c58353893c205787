/*
 * Finds the document shown in a Bluebeam Revu or RaptorPro window. The window title yields a name,
 * which is looked up among entries parsed from that version's binary recent.ini under local app
 * data. Parsed entries, and the write time they were read at, are cached per major version, so the
 * file is parsed again only when that time changes. Errors are logged and give null.
 */
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.BluebeamRevu;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Immutable)]
public class BluebeamRevuRetriever : DocumentRetreiverBase
{
    /// <summary>
    /// Write time of each version's recent file when it was last parsed; UpdateCacheEntry compares
    /// against it to decide whether to reload.
    /// </summary>
    private readonly Dictionary<int, DateTime> _recentFileWriteTimes = new();
    /// <summary>
    /// Per major version, recent entries keyed by file name without extension; holds an empty
    /// dictionary when the recent file was missing.
    /// </summary>
    private readonly Dictionary<int, IReadOnlyDictionary<string, RevuDocument>> _recentDocuments = new();

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        var processName = application.ProcessName;
        if (processName is null)
        {
            return false;
        }

        return processName.IsAnyOfIgnoringCase(["RaptorPro.Client", "Revu.Client"]);
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        // The major version picks the folder holding the recent file, so without it there is
        // nothing to look up.
        if (application.ProductMajorPart is null)
        {
            return null;
        }

        try
        {
            var searchName = GetFileName(application.WindowTitle);
            if (searchName == null)
            {
                return null;
            }

            UpdateCacheEntry(application.ProductMajorPart!.Value);
            // Trailing plus signs are trimmed before lookup, e.g. 'Plan A+' searches for 'Plan A';
            // a version with no cache entry also yields null.
            var doc = _recentDocuments.GetValueOrDefault(application.ProductMajorPart!.Value)
                ?.GetValueOrDefault(searchName.TrimEnd('+'));
            if (doc == null)
            {
                ApplicationLog.WriteInfo("Not found: " + searchName + " in recent documents");
                return null;
            }

            return GetDocInfo(doc);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return null;
        }
    }

    private string? GetFileName(string windowTitle)
    {
        var workWindowText = windowTitle;
        if (string.IsNullOrEmpty(workWindowText))
        {
            return null;
        }

        // The RaptorPro prefix is tried first; each pattern takes the text after the prefix up to
        // the first '[' or the end of the title, e.g. 'Revu - Plan A [Page 1]' gives 'Plan A'.
        return (GetFileNameFromPattern("^RaptorPro - (.*?)(?:\\[.*|$)", ref workWindowText) ??
                GetFileNameFromPattern("^Revu - (.*?)(?:\\[.*|$)", ref workWindowText));
    }

    private void UpdateCacheEntry(int majorProductVersion)
    {
        var recentFile = new FileInfo(GetRecentFilePath(majorProductVersion));
        if (recentFile.Exists == false)
        {
            // A missing file is logged and cached as empty once per version; if the file appears
            // later, its write time differs from the unset default, so the next call parses it.
            if (_recentDocuments.ContainsKey(majorProductVersion) == false)
            {
                ApplicationLog.WriteError("Could not find recent documents XML file. Tried: " + recentFile.FullName + ".");
                _recentDocuments.Add(majorProductVersion, ReadOnlyDictionary<string, RevuDocument>.Empty);
            }

            return;
        }

        if (_recentDocuments.GetValueOrDefault(majorProductVersion) is not null &&
            recentFile.LastWriteTimeUtc == _recentFileWriteTimes.GetValueOrDefault(majorProductVersion))
        {
            // all good, database in cache is still good
            return;
        }

        // Names are keyed without extension, so the same name in two folders collides; the entry
        // with the latest LastWriteUtc wins.
        _recentDocuments[majorProductVersion] = ReadRecentDocuments(recentFile)
            .Select(doc => new { KeyName = Path.GetFileNameWithoutExtension(doc.FileName), Doc = doc })
            .GroupBy(x => x.KeyName)
            .Select(x => x.OrderByDescending(v => v.Doc.LastWriteUtc).First())
            .ToDictionary(x => x.KeyName, x => x.Doc);
        _recentFileWriteTimes[majorProductVersion] = recentFile.LastWriteTimeUtc;
    }

    private RevuDocument[] ReadRecentDocuments(FileInfo recentFile)
    {
        try
        {
            // A read or parse failure, such as a truncated file, is logged and gives an empty
            // array, which is cached until the file changes.
            using var fileStream = recentFile.OpenRead();
            using var binaryReader = new BinaryReader(fileStream, Encoding.UTF8);
            return DocumentReader.ReadAll(binaryReader);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError("Failed to load recent documents from " + recentFile.FullName + ": {0}", ex);
            return [];
        }
    }

    private DocumentInfo GetDocInfo(RevuDocument fileDoc)
    {
        return new DocumentInfo
        {
            DocumentGroupName = fileDoc.FileName,
            DocumentName = Path.Combine(fileDoc.DirectoryPath, fileDoc.FileName),
            DocumentType = "Bluebeam Revu Document",
        };
    }

    private string GetRecentFilePath(int majorProductVersion)
    {
        var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // E.g. version 21 resolves to LocalApplicationData\Bluebeam Software\Revu\21\recent.ini.
        return Path.Combine(Path.Combine(localAppDataPath, $"Bluebeam Software\\Revu\\{majorProductVersion}"),
            "recent.ini");
    }

    private static string? GetFileNameFromPattern(string pattern, ref string workTitle)
    {
        Match match;
        try
        {
            match = Regex.Match(workTitle, pattern);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            return null;
        }

        if (match.Success == false && match.Groups.Count < 2)
        {
            return null;
        }

        // Skip(1) drops the whole-match group, so the first capture group's trimmed text is
        // returned.
        return match.Groups.Cast<Group>().Skip(1).Select(group => group.ToString().Trim()).FirstOrDefault();
    }
}

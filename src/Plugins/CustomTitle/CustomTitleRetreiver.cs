/*
 * Turns a window's title into a document name using text rules, each a process name plus regex
 * patterns and optional replacements read from pipe-separated lines in a local and a common rules
 * file. GetDocument first returns any entry held in the recent-file cache, then tries the rules
 * whose process name matches, in order, until one yields a non-empty name. When the jump list
 * retriever is enabled, the name is also used to look up a recent file path for the process. Rules
 * load lazily, and the first load starts a watcher on the local file whose change event drops the
 * loaded rules so the next call rereads both files. One lock object serializes lookup, reloading
 * and disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using JumpList;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Api;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.None, CallOrder = 11)]
public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
{
    private readonly string commonRulesDir;
    private readonly string localRulesDir;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly RecentFileCache recentFileCache = new RecentFileCache();

    private CustomTitleFileWatcher fileWatcher;
    private string? localRulesFilePath;
    private string? commonRulesFilePath;
    private CustomTitleRule[]? rules;

    /// <summary>
    /// The field is assigned before CreateFileSystemWatcher runs, so when that method reads this
    /// property again it gets the stored path instead of re-entering this branch.
    /// </summary>
    private string LocalRulesFilePath
    {
        get
        {
            if (localRulesFilePath == null)
            {
                localRulesFilePath = GetLocalRulesFilePath();

                CreateFileSystemWatcher();
            }

            return localRulesFilePath;
        }
    }

    private string CommonRulesFilePath =>
        commonRulesFilePath ??= GetCommonRulesFilePath();

    /// <summary>
    /// Local rules come before common rules in the array, so a local rule for the same process is
    /// tried first.
    /// </summary>
    private CustomTitleRule[] Rules =>
        rules ??= GetRules(LocalRulesFilePath).Union(GetRules(CommonRulesFilePath)).ToArray();

    public CustomTitleRetreiver(string commonRulesDir, string localRulesDir,
        JumpListRecentFileRetriever jumpListRecentFileRetriever)
    {
        this.commonRulesDir = commonRulesDir;
        this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        this.localRulesDir = localRulesDir;
    }

    public string GetCommonRulesFilePath()
    {
        return Path.Combine(commonRulesDir, DefaultFiles.BaseTitleRewriteRulesFileName);
    }

    public string GetLocalRulesFilePath()
    {
        return Path.Combine(localRulesDir, DefaultFiles.TitleRewriteRulesFileName);
    }

    private readonly object _loadRulesLockObj = new object();

    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        lock (_loadRulesLockObj)
        {
            // Rules always yields an array, loading it on first use, so this check holds and the
            // property access mainly triggers loading.
            if (Rules != null)
            {
                var cachedDocument = recentFileCache.GetOrClearFromCache(application);
                if (cachedDocument != null)
                    return cachedDocument;

                // Processes are compared case-insensitively; a rule that fails a mandatory
                // replacement is skipped with continue, and later rules are then tried.
                foreach (CustomTitleRule rule in Rules.Where(r => string.Equals(application.ProcessName, r.ProcessName, StringComparison.CurrentCultureIgnoreCase)))
                {
                    // Both start empty, so a rule whose pattern matches nothing leaves name empty
                    // and the loop moves on without returning.
                    string? name = "";
                    string? docName = "";

                    if (rule.TitleReplacement != null)
                    {
                        // A replacement rule applies only if the pattern matched at least once;
                        // otherwise the rule is abandoned.
                        if (!TryReplace(application.WindowTitle, rule.TitlePattern, rule.TitleReplacement, out var replacedValue))
                            continue;

                        name = replacedValue;
                    }
                    else
                    {
                        Match match = Regex.Match(application.WindowTitle, rule.TitlePattern);
                        if (match.Success && match.Groups.Count >= 2)
                        {
                            // The first capture group that is non-empty after trimming wins; for
                            // pattern "(.*) - (.*)" on " - Word", group 1 is empty and group 2
                            // gives "Word".
                            for (int i = 1; i < match.Groups.Count; i++)
                            {
                                name = match.Groups[i].ToString().Trim();

                                if (!string.IsNullOrEmpty(name))
                                    break;
                            }
                        }
                    }

                    // Without a document pattern the document name falls back to the title-derived
                    // name.
                    if (rule.DocumentPattern != null)
                    {
                        if (rule.DocumentReplacement != null)
                        {
                            if (!TryReplace(application.WindowTitle, rule.DocumentPattern, rule.DocumentReplacement, out var documentMatchResult))
                                continue;

                            docName = documentMatchResult;
                        }
                        else
                        {
                            Match match = Regex.Match(application.WindowTitle, rule.DocumentPattern);
                            if (match.Success && match.Groups.Count >= 2)
                            {
                                for (int i = 1; i < match.Groups.Count; i++)
                                {
                                    docName = match.Groups[i].ToString().Trim();

                                    if (!string.IsNullOrEmpty(docName))
                                        break;
                                }
                            }
                        }
                    }
                    else
                        docName = name;

                    if (!string.IsNullOrEmpty(name)) //match
                    {
                        if (jumpListRecentFileRetriever.IsEnabled)
                        {
                            (string? path, bool succeeded) = jumpListRecentFileRetriever.GetRecentFilePathDocument(name, application.ProcessId!.Value);
                            var document = new DocumentInfo
                            {
                                DocumentGroupName = name,
                                DocumentName = path ?? docName,
                                DocumentType = DocumentType.Website
                            };
                            // Only a successful lookup is cached; a failed lookup returns the
                            // document uncached so the next call asks again.
                            if (succeeded)
                            {
                                // A successful lookup with no path is returned uncached until the
                                // retry counter is exceeded, after which it is cached with docName
                                // as its name.
                                if (path == null)
                                    if (!recentFileCache.CheckJumpListFileRetryExceeded(incrementCounter: true))
                                        return document;
                                recentFileCache.Cache(application, document);
                            }
                            return document;
                        }

                        var result = new DocumentInfo
                        {
                            DocumentGroupName = name,
                            DocumentName = docName,
                            DocumentType = DocumentType.Website
                        };
                        // Without the jump list the result is cached directly, so later calls for
                        // the same application are answered by GetOrClearFromCache before any rule
                        // runs.
                        recentFileCache.Cache(application, result);
                        return result;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Counts evaluator calls to tell whether the pattern matched at all; for title "Report.docx -
    /// Word", pattern "(.*) - Word" and replacement "$1", the evaluator runs once, result is
    /// "Report.docx", and true is returned.
    /// </summary>
    private bool TryReplace(string title, string pattern, string replacement, out string? result)
    {
        int replacementCounter = 0;
        MatchEvaluator evaluator = match =>
        {
            replacementCounter++;
            // Match.Result expands group references such as $1 in the replacement against this
            // match.
            return match.Result(replacement);
        };
        result = Regex.Replace(title, pattern, evaluator);
        return replacementCounter > 0;
    }

    public void Dispose()
    {
        lock (_loadRulesLockObj)
        {
            UnWatch();
        }
    }

    private void CreateFileSystemWatcher()
    {
        try
        {
            // Stops any earlier watcher and unhooks its handler so only one watcher raises
            // changes.
            UnWatch();
            fileWatcher = new CustomTitleFileWatcher(LocalRulesFilePath);
            fileWatcher.Start();

            // Watcher errors are logged and swallowed, leaving the rules loaded but not reloaded
            // on change.
            fileWatcher.Changed += OnRulesFileChanged;
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }

    private void UnWatch()
    {
        if (fileWatcher != null)
        {
            fileWatcher.Stop();
            fileWatcher.Changed -= OnRulesFileChanged;
            fileWatcher = null;
        }
    }

    /// <summary>
    /// Setting the array to null makes the next Rules access reread both files; the lock keeps this
    /// from racing a lookup in progress.
    /// </summary>
    private void OnRulesFileChanged(object? sender, EventArgs e)
    {
        lock (_loadRulesLockObj)
        {
            rules = null;
        }
    }

    /// <summary>
    /// Fields map to columns of a rule line: 0 process, 1 title pattern, 2 document pattern, 5
    /// document replacement, 6 title replacement.
    /// </summary>
    private class CustomTitleRule
    {
        public string? ProcessName { get; set; }
        public string? TitlePattern { get; set; }
        public string? DocumentPattern { get; set; }
        public string? TitleReplacement { get; set; }
        public string? DocumentReplacement { get; set; }
    }

    private static CustomTitleRule[] GetRules(string filePath)
    {
        try
        {
            string rulesFileContent = "";
            IOHelper.PerformIOActionWithRetry(() =>
            {
                // A missing file leaves the content empty, which produces an empty rule array
                // rather than an error.
                if (File.Exists(filePath))
                    rulesFileContent = File.ReadAllText(filePath, Encoding.UTF8);
            });
            // Lines are split on the platform newline; comment lines starting with # and lines
            // without a pipe after the first character are dropped, so every kept line has at
            // least two columns.
            var ruleLines = rulesFileContent.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Where(r => r.StartsWith("#") == false && r.IndexOfAny(new[] { '|' }) > 0);

            return ruleLines.Select(r =>
            {
                var ruleColumns = r.Split('|');

                return new CustomTitleRule
                {
                    ProcessName = ruleColumns[0].Trim(),
                    TitlePattern = ruleColumns[1].Trim(),
                    DocumentPattern = GetRuleField(ruleColumns, 2),
                    TitleReplacement = GetRuleField(ruleColumns, 6),
                    DocumentReplacement = GetRuleField(ruleColumns, 5)
                };
            }).ToArray();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            // Any read or parse failure is logged and yields no rules from this file.
            return new CustomTitleRule[0];
        }
    }

    /// <summary>
    /// Returns the trimmed cell, or null when the column is absent or blank; for "notepad|(.*)|",
    /// index 2 is an empty cell and index 5 is past the end, so both give null.
    /// </summary>
    internal static string? GetRuleField(string[] columns, int index)
    {
        if (columns.Length <= index)
            return null;

        var cell = columns[index];

        cell = cell?.Trim();
        if (!string.IsNullOrEmpty(cell))
            return cell;

        return null;
    }
}

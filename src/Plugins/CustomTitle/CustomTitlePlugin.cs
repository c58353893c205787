/*
 * Creates the title-rewrite rules file when the plugin is built, and keeps the jump-list
 * recent-file retriever's enabled flag in step with the global settings. The constructor first
 * migrates a rules file from the CustomTitle folder under the data directory to the path the title
 * retriever reports. It then writes the default rules there if no file exists. Finally it applies
 * the current settings and subscribes to later changes. File errors during migration and creation
 * are logged, not thrown. Dispose ends the subscription and disposes the title retriever.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using System;
using System.IO;
using ManicTime.Api;
using Path = System.IO.Path;

namespace Plugins.CustomTitle;

/// <summary>
/// CustomTitlePlugin
/// </summary>
[Plugin]
public class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver customTitleRetreiver;
    private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
    private readonly IDisposable settingsSubscription;
    private const string FolderName = "CustomTitle";

    /// <summary>
    /// Plugin Constructor
    /// </summary>
    /// <param name="appSettings"></param>
    /// <param name="jumpListRecentFileRetriever"></param>
    /// <param name="customTitleRetreiver"></param>
    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        this.customTitleRetreiver = customTitleRetreiver;
        var snapshot = appSettings.GetSnapshot();

        // Migration runs before initialization, so a customized old file can take the new path
        // before a default one would be written there.
        MigrateRulesFile(Path.Combine(snapshot.DataDir(), FolderName, DefaultFiles.TitleRewriteRulesFileName), this.customTitleRetreiver.GetLocalRulesFilePath());

        InitializeRulesFile(this.customTitleRetreiver.GetLocalRulesFilePath());

        // Applies the snapshot taken above directly, so the retriever's flag is set before the
        // subscription is made.
        OnSettingsChanged(snapshot);
        this.settingsSubscription = appSettings.SafeSubscribe(OnSettingsChanged);
    }

    private void OnSettingsChanged(IGlobalAppSettingsSnapshot snapshot)
    {
        // A missing or null setting counts as disabled.
        var jumpListRecentFilesEnabled = snapshot.Get<bool?>(JumpListRecentFileRetriever.EnabledSettingName) ?? false;
        jumpListRecentFileRetriever.SetIsEnabled(jumpListRecentFilesEnabled);
    }

    private void MigrateRulesFile(string oldFile, string newFile)
    {
        try
        {
            if (!File.Exists(oldFile))
            {
                return;
            }

            // The whole text is compared with the built-in defaults, so any difference, even
            // whitespace, counts as a customized file.
            var oldIsDefault = File.ReadAllText(oldFile) == Resource.DefaultTitleRewriteRules;

            // Cases: a default old file is deleted. A custom old file is moved if no new file
            // exists. It replaces the new file if that one is default. If both are custom, both
            // stay as they are.
            if (oldIsDefault)
            {
                File.Delete(oldFile); // delete old file
            }
            else if (!File.Exists(newFile))
            {
                MoveRulesFileToNewLocation(oldFile, newFile); // if old file not default and new file does not exist, move and delete old file
            }
            else
            {
                var newFileIsDefault = File.ReadAllText(newFile) == Resource.DefaultTitleRewriteRules;

                if (newFileIsDefault)
                {
                    File.Delete(newFile); // delete default new file
                    // The new file is deleted first because File.Move throws when the destination
                    // already exists.
                    File.Move(oldFile, newFile); // move non default old file to new file
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are swallowed, so the constructor still goes on to create the rules file.
            ApplicationLog.WriteError(ex);
        }
    }

    private void InitializeRulesFile(string rulesFilePath)
    {
        try
        {
            // An existing file is left untouched, whatever it contains.
            if (!File.Exists(rulesFilePath))
            {
                CreateDirectoryIfNotExists(rulesFilePath);
                File.WriteAllText(rulesFilePath, Resource.DefaultTitleRewriteRules);
                ApplicationLog.WriteInfo("Created rules file {0}", rulesFilePath);
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }

    private static void CreateDirectoryIfNotExists(string rulesFilePath)
    {
        // GetDirectoryName returns null for a root path; then no folder is created.
        var rulesFileDirectoryPath = Path.GetDirectoryName(rulesFilePath);

        if (rulesFileDirectoryPath != null && !Directory.Exists(rulesFileDirectoryPath))
        {
            Directory.CreateDirectory(rulesFileDirectoryPath);
        }
    }

    private static void MoveRulesFileToNewLocation(string oldFile, string newFile)
    {
        CreateDirectoryIfNotExists(newFile);
        File.Move(oldFile, newFile);
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
        // Ends the settings subscription first, so no change handler runs against a disposed
        // retriever.
        settingsSubscription.Dispose();
        customTitleRetreiver.Dispose();
    }
}

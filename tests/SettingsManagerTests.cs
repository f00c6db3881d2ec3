using System.Collections.Generic;
using System.IO;
using MetroSidebarTile;
using Microsoft.Win32;
using Xunit;

public class SettingsManagerTests
{
    private readonly SettingsManager manager = new SettingsManager();

    public SettingsManagerTests()
    {
        // Windows always holds this value; the tests point it at a folder of their own.
        string appData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").SetValue("AppData", appData);
    }

    private void Save(params string[] pairs)
    {
        var settings = new List<SettingsManager.SettingData>();
        for (int i = 0; i < pairs.Length; i += 2)
            settings.Add(new SettingsManager.SettingData { keyword = pairs[i], value = pairs[i + 1] });
        manager.SaveSettings(settings);
    }

    [Fact]
    public void SavedSettingsAreReadBack()
    {
        Save("background", "FF1BA1E2", "time", "07:15", "comment", "Réveil à 7 h");

        Assert.Equal("FF1BA1E2", manager.GetSetting("background"));
        Assert.Equal("07:15", manager.GetSetting("TIME"));
        Assert.Equal("Réveil à 7 h", manager.GetSetting("comment"));
    }

    [Fact]
    public void KeywordNeverSavedIsNull()
    {
        Assert.Null(manager.GetSetting("background"));
        Save("background", "FF1BA1E2");
        Assert.Null(manager.GetSetting("interval"));
    }

    [Fact]
    public void SecondSaveKeepsOnlyItsOwnKeywords()
    {
        Save("background", "FF1BA1E2", "status", "on");
        Save("status", "off");

        Assert.Null(manager.GetSetting("background"));
        Assert.Equal("off", manager.GetSetting("status"));
    }
}

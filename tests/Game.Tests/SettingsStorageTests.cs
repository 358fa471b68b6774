using System.IO;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsStorageTests
{
    [Fact]
    public void DebugSettingsSurviveSaveAndLoad()
    {
        var save = Path.Combine(Path.GetTempPath(), "game-tests-" + Path.GetRandomFileName());
        Directory.CreateDirectory(save);
        Host.Reset(save);
        SettingsStorage._["spawn_prob"] = 0.25f;
        SettingsStorage._["spawn_min_trurn_space"] = 3;
        SettingsStorage.save();
        Assert.True(File.Exists(Path.Combine(save, "gameplay.cfg")));

        SettingsStorage._["spawn_prob"] = 0f;
        SettingsStorage._["spawn_min_trurn_space"] = 0;
        Assert.True(SettingsStorage.load());
        Assert.Equal(0.25f, SettingsStorage._["spawn_prob"]);
        Assert.Equal(3, SettingsStorage._["spawn_min_trurn_space"]);

        SettingsStorage.DeleteConfigFile();
        Assert.False(SettingsStorage.load());
    }
}

using DV.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    [Fact]
    public void J1_the_five_singletons_are_built_before_the_first_scene_and_their_behaviour_runs()
    {
        GameHost.Boot(TestData.NewFolder());
        Assert.NotNull(SingletonScriptableObject<BuildGameManager>.Instance);
        Assert.NotNull(SingletonScriptableObject<AchievementsManager>.Instance);
        Assert.NotNull(SingletonScriptableObject<GlobalEvents>.Instance);
        Assert.NotNull(SingletonScriptableObject<SoundManager>.Instance);
        Assert.Same(GameAssets.SaveGameManager, SaveGameManager.Instance);
        // BehaviourInstanceAwake loaded the three slots from the (empty) data folder.
        Assert.Equal(3, SaveGameManager.Instance.slots.Length);
        Assert.False(SaveGameManager.Instance.getSlot(0).isValid());
        Assert.True(SaveGameManager.BehaviourInstance.isActiveAndEnabled);
        Assert.Equal(BuildGameManager.PlatformTypes.Windows, BuildGameManager.Instance.Platform);
        // Booting without a scene path leaves the main menu scene active.
        Assert.Equal(GameAssets.MainMenuScene, SceneManager.GetActiveScene().path);
        EngineStandIn.Step(3);
        TestData.AssertNoErrors();
    }
}

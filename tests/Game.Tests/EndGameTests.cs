using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The end game, through the host: the last node of the skill tree fades to the final camera, hides the
/// top bar and the shop, swaps the music, shows the captions with the run's stats in turn, then brings the scene
/// back; a maxed end node replays it for free, and a load does not replay it.
/// </summary>
public class EndGameTests : SceneTest
{
    /// <summary>Starts from a save where the shark (a parent of the end node) is bought, with gum enough.</summary>
    void Start(int endLevel = 0)
    {
        TreeSave.Write(_dir, 1e9, (125, 1), (MainScene.EndGameNode, endLevel));
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
    }

    static Camera Final => MainScene.LastScene.Get<Camera>("FinalCamera");
    static UIDocument Doc(string name) => MainScene.LastScene.Get<UIDocument>(name);
    static Label Caption(string name) => Doc("EndGameUI").rootVisualElement.Q<Label>(name);
    static string Music => MainScene.LastScene.Get<AudioSource>("Music").clip.name;

    static float Sfx()
    {
        MainScene.LastScene.Get<AudioMixer>("AudioMixer").GetFloat("SfxVolume", out float value);
        return value;
    }

    void BuyEnd()
    {
        _host.Execute("key Tab");
        var node = MainScene.LastScene.Get<SkillTreeManager>("SkillTreeManager").nodeUIList
            .First(p => p.Value.id == MainScene.EndGameNode).Key.Q("node");
        _host.Execute("click node " + (UIHost.Find("node").IndexOf(node) + 1));
    }

    [Fact]
    public void TheEndNodePlaysTheSequenceAndRestoresTheScene()
    {
        Start();
        GameStats.TrashAddedToBin = 1234;
        BuyEnd();
        Assert.True(EndGameSequence.IsPlaying);
        Assert.Equal(1e9 - 1.4e7, Gm.gum);
        Assert.False(SkillTreeManager.SkillTreeOpen);
        _host.Wait(1f);
        Assert.True(Final.isActiveAndEnabled);
        Assert.Null(Camera.main);
        Assert.Equal(DisplayStyle.None, Doc("CurrencyDocument").rootVisualElement.resolvedStyle.display);
        Assert.Equal(DisplayStyle.None, Doc("UpgradesUI").rootVisualElement.resolvedStyle.display);
        Assert.Equal(-80f, Sfx());
        Assert.False(Caption("caption").enabledSelf);
        // The captions come in turn, 1.5 s apart, after the fade (about 1.85 s).
        _host.Wait(2.6f);
        Assert.True(Caption("caption").enabledSelf);
        Assert.False(Caption("recycled").enabledSelf);
        Assert.Equal("EndTheme", Music);
        _host.Wait(1.5f);
        Assert.True(Caption("recycled").enabledSelf);
        Assert.Equal("1,234 pieces of trash recycled", Caption("recycled").text);
        Assert.Equal("0 bags fished out of the sea", Caption("ocean").text);

        _host.Wait(12.5f);
        Assert.False(EndGameSequence.IsPlaying);
        Assert.False(Final.gameObject.activeSelf);
        Assert.NotNull(Camera.main);
        Assert.Equal(DisplayStyle.Flex, Doc("UpgradesUI").rootVisualElement.resolvedStyle.display);
        Assert.False(Caption("recycled").enabledSelf || Caption("thanks").enabledSelf);
        Assert.Equal(("MainTheme", -3.81f), (Music, MathF.Round(Sfx(), 2)));
        Assert.Contains(Achievements.TheEnd, SteamUserStats.AchievementsSet);
    }

    [Fact]
    public void TheMaxedEndNodeReplaysTheEndingForFree()
    {
        Start(endLevel: 1);
        BuyEnd();
        Assert.True(EndGameSequence.IsPlaying);
        Assert.Equal(1e9, Gm.gum);
    }

    [Fact]
    public void ALoadDoesNotReplayTheEnding()
    {
        Start(endLevel: 1);
        _host.Wait(1f);
        Assert.False(EndGameSequence.IsPlaying);
        Assert.False(Final.gameObject.activeSelf);
        Assert.NotNull(Camera.main);
    }

    [Fact]
    public void WithoutAFinalCameraTheSequenceStopsAndFadesBack()
    {
        Start();
        UnityEngine.Object.DestroyImmediate(Final.gameObject);
        BuyEnd();
        _host.Wait(1f);
        Assert.False(EndGameSequence.IsPlaying);
        Assert.Contains("missing MainCamera or FinalCamera", _log.ToString());
        Assert.NotNull(Camera.main);
        Assert.Equal(DisplayStyle.Flex, Doc("UpgradesUI").rootVisualElement.resolvedStyle.display);
        Assert.False(MainScene.LastScene.Get<Canvas>("FadeCanvas").enabled);
    }
}

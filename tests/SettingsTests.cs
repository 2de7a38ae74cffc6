/*
 * Drives the settings screen by picks and toggles. It checks that each choice reaches the quality
 * level, the screen and the voice devices, is written to PlayerPrefs and comes back at the next
 * start.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The settings screen and the FPS counter.</summary>
public class SettingsTests : GameTest
{
    [Fact]
    public void AChoiceIsAppliedSavedAndRestoredAtTheNextStart()
    {
        Run("click Settings");
        Assert.True(Shown("SettingsScreen"));
        Assert.False(Shown("MainMenu"));
        Run("pick Quality 1", "pick Resolution 0", "toggle Fullscreen", "pick Mic 1", "pick Out 1", "click SettingsBack");
        Assert.True(Shown("MainMenu"));
        Assert.False(Shown("SettingsScreen"));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.True(Screen.fullScreen);

        Start();
        Assert.Equal(new[] { 1, 0, 1, 1 }, new[] { "Quality", "Resolution", "Mic", "Out" }.Select(n => Get<TMP_Dropdown>(n).value));
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1280, Screen.width);

        // A start on a fullscreen display keeps it fullscreen, whatever the toggle held.
        Engine.Reset();
        Scene.Build();
        // Set after the scene is built but before the wait that runs start-up, so the display is
        // already fullscreen when the saved toggle is applied.
        Screen.fullScreen = true;
        Run("wait 2");
        Assert.True(Screen.fullScreen);
    }

    [Fact]
    public void ResetAppliesTheDefaultsAndForgetsTheChoices()
    {
        Run("click Settings", "pick Quality 2", "pick Resolution 0", "pick Mic 1", "pick Out 1", "click Reset");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        // The defaults are quality 0 and resolution option 2, which is 2560 wide; other values
        // were picked first so each must change back.
        Assert.Equal(2560, Screen.width);
        Assert.Equal(0, Get<TMP_Dropdown>("Mic").value);
        Assert.Equal(0, Get<TMP_Dropdown>("Out").value);
        Start();
        // After Reset, nothing picked before is restored: the fresh start shows the same defaults.
        Assert.Equal(new[] { 0, 2, 0, 0 }, new[] { "Quality", "Resolution", "Mic", "Out" }.Select(n => Get<TMP_Dropdown>(n).value));
    }

    [Fact]
    public void TheFpsCounterShowsTheFrameRate()
    {
        Run("wait 40");
        Assert.Equal("60 FPS", Get<TMP_Text>("FPS").text);
    }
}

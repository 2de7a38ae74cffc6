/*
 * Runs whole sessions through typed commands and checks the scene, the NetworkManager singleton
 * and the voice service after each step. Hosting reads the join code from the HUD. Joining as a
 * client first hosts and leaves, so the code it types still finds an allocation. "peer" commands
 * add and remove a second client by id, so the host can see another player come and go.
 */
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

/// <summary>Start-up, host, join, leave, pause, exit, a player leaving and voice chat.</summary>
public class SessionTests : GameTest
{
    [Fact]
    public void StartUpListsTheVoiceDevicesAndRestoresTheSavedQuality()
    {
        // Saved before the restart so that start-up reads it back; index 2 must reach both the
        // dropdown and the quality level.
        PlayerPrefs.SetInt("SelectedQuality", 2);
        Start();
        Assert.Equal(new[] { "Microphone 1", "Microphone 2" }, Get<TMP_Dropdown>("Mic").options);
        Assert.Equal(new[] { "Speakers 1", "Speakers 2" }, Get<TMP_Dropdown>("Out").options);
        Assert.Equal(2, Get<TMP_Dropdown>("Quality").value);
        Assert.Equal(2, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void HostingShowsTheCodeAndJoinsItsVoiceChannel()
    {
        var code = Host();
        Assert.Matches("^[A-Z0-9]{6}$", code);
        Assert.True(Voice.IsLoggedIn);
        // The channel name joins the prefix to the join code, so players in one relay share one
        // channel.
        Assert.Equal(new[] { "Proximity_" + code }, Voice.ActiveChannels);
        Assert.True(Shown("InGameButtons"));
        Assert.False(Shown("ServerButtons") || Shown("MainPanel"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(LocalPlayer.GetComponent<PlayerMovement>().playerCamera.enabled);
        Assert.Equal(new[] { "CliffChunk_-1", "CliffChunk_0", "CliffChunk_1" }, Chunks);
        Assert.Contains(LocalPlayer, Get<ProceduralCliff>("Generator").players);
    }

    [Fact]
    public void EscapePausesAndBackResumes()
    {
        JoinAsClient();
        var camera = LocalPlayer.GetComponent<PlayerMovement>().playerCamera;
        Run("key Escape");
        Assert.True(Shown("MainPanel"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(camera.enabled);
        Run("click Back");
        Assert.False(Shown("MainPanel"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(camera.enabled);
    }

    [Fact]
    public void LeavingEndsTheSessionAndHostingAgainWorks()
    {
        var first = Host();
        Run("key Escape", "click Leave");
        Assert.DoesNotContain(Engine.Scene, o => o.name == "Player(Clone)");
        Assert.True(Shown("ServerButtons"));
        Assert.False(Shown("InGameButtons") || Voice.IsLoggedIn);

        // Codes are drawn at random, so a second host gets a new one. With 32 symbols in six
        // places, two codes agree about once in 32^6, some 1.07 billion.
        Assert.NotEqual(first, Host());
        Assert.Equal(new[] { "CliffChunk_-1", "CliffChunk_0", "CliffChunk_1" }, Chunks);
        // Null entries are skipped: exactly one live player, the new host's, must be listed.
        Assert.Single(Get<ProceduralCliff>("Generator").players, p => p != null);
    }

    [Fact]
    public void JoinRefusesAnEmptyOrUnknownCodeAndConnectsWithAKnownOne()
    {
        Run("click Join");
        Assert.Contains("Join code cannot be empty.", log.ToString());
        // An unknown code makes the relay throw; the game must log the failure and return to the
        // server buttons with no client running.
        Run("type NOPE12", "click Join", "wait 2");
        Assert.Contains("Failed to join relay", log.ToString());
        Assert.True(Shown("ServerButtons"));
        Assert.False(Shown("Loading") || Network.IsClient);

        var code = JoinAsClient();
        Assert.False(Network.IsServer);
        // The host holds client id 0, so a non-zero id shows this is the joined client and not the
        // former host.
        Assert.NotEqual(0ul, Network.LocalClientId);
        Assert.Equal("Join Code: " + code, Hud);
        Assert.Equal(new[] { "Proximity_" + code }, Voice.ActiveChannels);
        Assert.True(Shown("InGameButtons"));
    }

    [Fact]
    public void APlayerWhoLeavesTakesTheirArmsAndTheOthersPlayOn()
    {
        var code = Host();
        // peer join adds client 1, whose arms are named Arms_1.
        Run("peer join", "wait 2");
        Assert.True(Shown("Arms_1"));
        Run("peer leave 1", "wait 2");
        // Every network object owned by client 1 must be gone, while the host's arms, voice
        // channel and chunks stay.
        Assert.DoesNotContain(Engine.Scene, o => o.GetComponent<NetworkObject>() is { OwnerClientId: 1 });
        Assert.Null(Engine.Find("Arms_1"));
        Assert.True(Shown("Arms_0"));
        Assert.True(Voice.IsLoggedIn);
        Assert.Equal(new[] { "Proximity_" + code }, Voice.ActiveChannels);
        Assert.Equal(new[] { "CliffChunk_-1", "CliffChunk_0", "CliffChunk_1" }, Chunks);
    }

    [Fact]
    public void VoiceFollowsThePlayerAndTheChosenDevices()
    {
        Host();
        Run("key W 30");
        // After walking, the last position sent to voice must be the player's current one.
        Assert.Equal(LocalPlayer.transform.position, Voice.LastPosition);
        Run("pick Mic 1", "pick Out 1");
        Assert.Same(Voice.AvailableInputDevices[1], Voice.ActiveInputDevice);
        Assert.Same(Voice.AvailableOutputDevices[1], Voice.ActiveOutputDevice);
    }

    [Fact]
    public void ExitQuits()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Run("click Exit");
        Assert.True(quit);
    }
}

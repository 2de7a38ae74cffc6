/*
 * Connects the owning player to Vivox proximity voice chat. SetupVoiceChat logs in with a name
 * built from the owner's client id and applies the devices chosen in settings. It then joins a
 * positional channel named after the given id. Once the join completes, Update sends the object's
 * position to that channel every frame. OnMicChanged and OnOutChanged pick devices by index, and
 * OnDestroy logs the owner out.
 */
using Unity.Netcode;
using Unity.Services.Vivox;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.UI;

public class PlayerVoiceChat : NetworkBehaviour
{
    public SettingsMenu settings;
    private string channel;
    private bool hasJoinedChannel = false;
    public async void SetupVoiceChat(string id)
    {
        hasJoinedChannel=false;
        // Only the owner joins voice, so each machine logs in once for its own player.
        if (!IsOwner) return;

        var loginOptions = new LoginOptions
        {
            DisplayName = "Player_" + OwnerClientId
        };

        await VivoxService.Instance.LoginAsync(loginOptions);

        // Players within 2 units are heard at full volume, fading linearly until they are out of
        // hearing at 30 units.
        var positionalProperties = new Channel3DProperties(
            30,      // hearing radius
            2,  // full volume distance
            1f,   // volume dropoff
            AudioFadeModel.LinearByDistance
        );
        // settings must already be assigned; the saved device indices are applied before joining.
        OnMicChanged(settings.selectedMic);
        OnOutChanged(settings.selectedOut);
        await VivoxService.Instance.JoinPositionalChannelAsync(
            "Proximity_" + id,
            ChatCapability.AudioOnly,
            positionalProperties
        );
        // Set only after the join completes, so Update never sends positions before the channel
        // exists.
        hasJoinedChannel=true;
        channel="Proximity_" + id;
    }
    void OnDestroy()
    {
        if (IsOwner && VivoxService.Instance.IsLoggedIn)
        {
            VivoxService.Instance.LogoutAsync().ContinueWith(task => {
                if (task.IsCompletedSuccessfully)
                {
                    Debug.Log("Logged out of Vivox successfully.");
                }
                else
                {
                    Debug.LogError("Failed to log out of Vivox: " + task.Exception);
                }
            });
        }
    }

    public void OnMicChanged(int index)
    {   
        // index must lie within Vivox's device list; SettingsMenu fills its dropdowns from the
        // same lists in the same order.
        var selectedMic = VivoxService.Instance.AvailableInputDevices[index];
        VivoxService.Instance.SetActiveInputDeviceAsync(selectedMic);
        Debug.Log("Mic changed to: " + selectedMic.DeviceName);
    }
    public void OnOutChanged(int index)
    {   
        var selectedOut = VivoxService.Instance.AvailableOutputDevices[index];
        VivoxService.Instance.SetActiveOutputDeviceAsync(selectedOut);
        Debug.Log("Output changed to: " + selectedOut.DeviceName);
    }
    void Update()
    {
        if (!IsOwner) return;
        
        if (VivoxService.Instance.IsLoggedIn && hasJoinedChannel)
        {
            VivoxService.Instance.Set3DPosition(gameObject, channel);
        }
    }
}

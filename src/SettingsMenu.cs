/*
 * Runs the graphics and audio settings screen. OnSetup needs AudioInputs and AudioOutputs already
 * filled. It builds four dropdowns, loads saved quality, resolution and device indices from
 * PlayerPrefs, applies them, and only then subscribes the setters. Each setter applies its value,
 * saves it to PlayerPrefs and moves its dropdown to match. The device setters also pass the index
 * to the player's PlayerVoiceChat once player is set. Resolution changes use
 * currentFullScreenMode, which the fullscreen toggle updates.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Vivox;
using Unity.Mathematics;

public class SettingsMenu : MonoBehaviour
{
    public TMP_Dropdown resolutionDropdown;
    public TMP_Dropdown qualityDropdown;
    public TMP_Dropdown micDropdown;
    public TMP_Dropdown outDropdown;
    public Toggle fullscreenToggle;
    public Button Back;
    public Button ResetBtn;
    public GameObject MainMenu;
    public GameObject SettingsPanel;
    
    public GameObject player;
    
    public List<string> AudioInputs;
    public List<string> AudioOutputs;

    /// <summary>
    /// Snapshot of Screen.resolutions taken in OnSetup; resolution dropdown indices map into it.
    /// </summary>
    Resolution[] resolutions;
    int currentResolutionIndex = 0;
    int currentQuality = 0;
    int currentMic=0;
    int currentOut=0;
    FullScreenMode currentFullScreenMode;
    /// <summary>
    /// Read by PlayerVoiceChat when it joins voice, so a choice made before connecting still
    /// applies.
    /// </summary>
    public int selectedMic=0;
    public int selectedOut=0;
    void SetQuality(int qualityIndex)
    {
        // The index refers to QualitySettings.names, from which the quality dropdown is built.
        QualitySettings.SetQualityLevel(qualityIndex);
        PlayerPrefs.SetInt("SelectedQuality", qualityIndex);
        Debug.Log("Quality set to: " + QualitySettings.names[qualityIndex]);
    
        // Setting a TMP_Dropdown to the value it already holds doesn't raise onValueChanged, so a
        // listener call isn't repeated.
        qualityDropdown.value = qualityIndex;
    }

    void SetResolution(int resolutionIndex)
    {   
        // Rejects bad indices, for example a saved index of 5 when the screen lists only 3
        // resolutions.
        if (resolutionIndex < 0 || resolutionIndex >= resolutions.Length)
        {
            Debug.LogError("Invalid resolution index: " + resolutionIndex);
            return;
        }
        PlayerPrefs.SetInt("SelectedResolution", resolutionIndex);
        Resolution res = resolutions[resolutionIndex];
        // The current fullscreen mode is kept, so a resolution change doesn't switch between
        // windowed and fullscreen.
        Screen.SetResolution(res.width, res.height, currentFullScreenMode, res.refreshRateRatio);
        Debug.Log("Resolution set to: " + res.width + " x " + res.height + " @ " + res.refreshRateRatio + "Hz");

        resolutionDropdown.value = resolutionIndex;
    }

    void SetMic(int index){
        selectedMic=index;
        PlayerPrefs.SetInt("SelectedMic", index);
        micDropdown.value = index;
        // player stays null until the local player connects, so early calls only store the index.
        // SetupVoiceChat applies it later.
        if (player != null && player.TryGetComponent(out PlayerVoiceChat pvc))
        {
            pvc.OnMicChanged(index);
        }
        
    }
    void SetOut(int index){
        selectedOut=index;
        PlayerPrefs.SetInt("SelectedOut", index);
        outDropdown.value = index;

        if (player != null && player.TryGetComponent(out PlayerVoiceChat pvc))
        {
            pvc.OnOutChanged(index);
        }
        
    }
    public void OnSetup()
    {

        outDropdown.ClearOptions();
        micDropdown.ClearOptions();
        resolutionDropdown.ClearOptions();
        qualityDropdown.ClearOptions();

        outDropdown.AddOptions(AudioOutputs);
        micDropdown.AddOptions(AudioInputs);

        // With nothing saved, the current quality level is used.
        currentQuality = PlayerPrefs.GetInt("SelectedQuality", QualitySettings.GetQualityLevel());
        currentMic = PlayerPrefs.GetInt("SelectedMic", 0);
        currentOut = PlayerPrefs.GetInt("SelectedOut", 0);

        resolutions = Screen.resolutions;


        List<string> options=new List<string>();
        for (int i = 0; i < resolutions.Length; i++) 
        {
            // The label rounds the refresh rate, for example 59.94 becomes 60Hz.
            string option = resolutions[i].width + " x " + resolutions[i].height + " @ " + math.round(resolutions[i].refreshRateRatio.value) + "Hz";
            options.Add(option);
    
            var res=resolutions[i].refreshRateRatio;
            var cres=Screen.currentResolution.refreshRateRatio;
            // A match needs the same width, height and exact refresh rate as the current screen.
            if (resolutions[i].width == Screen.currentResolution.width && 
                resolutions[i].height == Screen.currentResolution.height && res.value==cres.value)
            {
                currentResolutionIndex = i;

            }

        }
        // A saved resolution index wins over the match; if none matches and none is saved, index 0
        // is kept.
        currentResolutionIndex = PlayerPrefs.GetInt("SelectedResolution", currentResolutionIndex);

        resolutionDropdown.AddOptions(options);
        qualityDropdown.AddOptions(new List<string>(QualitySettings.names));
        // Read from the screen, so applying the saved resolution keeps the mode the game runs in.
        currentFullScreenMode=Screen.fullScreenMode;
        // Saved values are applied before any listeners are attached, and listeners are added
        // again on every call of OnSetup.
        SetQuality(currentQuality);
        SetResolution(currentResolutionIndex);
        SetMic(currentMic);
        SetOut(currentOut);


        qualityDropdown.onValueChanged.AddListener(SetQuality);
        resolutionDropdown.onValueChanged.AddListener(SetResolution);

        outDropdown.onValueChanged.AddListener(SetOut);
        micDropdown.onValueChanged.AddListener(SetMic);
        // Reset applies quality 0, the resolution matching the current screen and device 0.
        // DeleteAll then erases every PlayerPrefs key, including those just written, so later
        // setups fall back to defaults.
        ResetBtn.onClick.AddListener(() => {

            SetQuality(0);
            
            for (int i = 0; i < resolutions.Length; i++) 
            {
                string option = resolutions[i].width + " x " + resolutions[i].height + " @ " + math.round(resolutions[i].refreshRateRatio.value) + "Hz";
                options.Add(option);

                var res=resolutions[i].refreshRateRatio;
                var cres=Screen.currentResolution.refreshRateRatio;
                if (resolutions[i].width == Screen.currentResolution.width && 
                    resolutions[i].height == Screen.currentResolution.height && res.value==cres.value)
                {
                    SetResolution(i);
                }

            }

            SetMic(0);
            SetOut(0);
            PlayerPrefs.DeleteAll();

        });
        Back.onClick.AddListener(() => {
            // Reapplies quality, resolution and microphone from the dropdowns before going back to
            // the main menu.
            MainMenu.SetActive(true);
            SettingsPanel.SetActive(false);
            SetQuality(qualityDropdown.value);
            SetResolution(resolutionDropdown.value);
            SetMic(micDropdown.value);
            
            

        });
        // The toggle shows on only for exclusive fullscreen, not for other fullscreen modes.
        fullscreenToggle.isOn = (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen);
        fullscreenToggle.onValueChanged.AddListener((isFullscreen) =>
        {
            Screen.fullScreen = isFullscreen;
            // Screen.fullScreen switches now, and the stored mode is used by later resolution
            // changes.
            currentFullScreenMode=isFullscreen? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed;
        });
    }
}

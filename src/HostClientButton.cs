/*
 * Runs the main menu for hosting or joining a game through Unity Relay and Netcode. Start signs in
 * to Unity Services anonymously, initializes Vivox, fills the SettingsMenu device lists and then
 * calls its OnSetup. Hosting creates a relay allocation and join code, configures UnityTransport,
 * registers the connect and disconnect callbacks and starts the host. Joining uses the typed code
 * and starts a client. Both paths then use a coroutine that waits for the local connection and
 * wires the local player to the join code, voice chat, menu and settings.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Debug = UnityEngine.Debug;
using Unity.Services.Vivox;
using Unity.Services.Vivox.AudioTaps;

public class HostClientButton : NetworkBehaviour
{
    [SerializeField] private Button backBtn;
    [SerializeField] private Button serverLeaveBtn;
    [SerializeField] private Button hostBtn;
    [SerializeField] private Button clientBtn;
    [SerializeField] private Button settingsBtn;
    [SerializeField] private Button exitBtn;
    [SerializeField] private TMP_InputField joinCodeInput;
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private GameObject mainMenu;
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private GameObject settingScreen;
    [SerializeField] private GameObject serverButtons;
    [SerializeField] private GameObject inGameButtons;
    [SerializeField] private GameObject generator;
    
    // Start is called before the first frame update
    private async void Start()
    {
        // Initialization has to finish before sign-in, and Relay calls need the signed-in session.
        await UnityServices.InitializeAsync();
        await AuthenticationService.Instance.SignInAnonymouslyAsync();
        Debug.Log("Unity Services initialized and signed in anonymously.");

        
        await VivoxService.Instance.InitializeAsync();

        // Device names are added in Vivox's order, so a dropdown index later points to the same
        // position in the device lists that PlayerVoiceChat indexes.
        foreach (var output in VivoxService.Instance.AvailableOutputDevices){
            GetComponent<SettingsMenu>().AudioOutputs.Add(output.DeviceName);
        }

        foreach(var input in VivoxService.Instance.AvailableInputDevices){
            GetComponent<SettingsMenu>().AudioInputs.Add(input.DeviceName);
        }

        // Runs only after both lists are filled, because OnSetup copies them into the dropdowns.
        GetComponent<SettingsMenu>().OnSetup();
    }
    /// <summary>
    /// Registered only on the hosting path. For each remaining connected client, it sends an RPC to
    /// that client alone, so every client is told once to remove the departed client's arms. Each
    /// connected client needs a spawned player object with a Grabber.
    /// </summary>
    void OnClientDisconnected(ulong disconnectedClientId)
    {
        Debug.Log($"Client {disconnectedClientId} disconnected.");
        foreach (var client in NetworkManager.Singleton.ConnectedClients)
        {
            var clientId = client.Key;
            var networkClient = client.Value;
            
            Grabber grabber=networkClient.PlayerObject.gameObject.GetComponent<Grabber>();
            // TargetClientIds limits this RPC to the client from the current loop step.
            grabber.SendRemoveArmsClientRpc(disconnectedClientId, new ClientRpcParams{
                Send=new ClientRpcSendParams{
                    TargetClientIds=new ulong[]{clientId}
                }
            });

            Debug.Log($"Client connected: ID = {clientId}, PlayerObject = {networkClient.PlayerObject}, GrabberClient = {grabber}");
        }
    }

    /// <summary>
    /// Adds the new client's player object to the ProceduralCliff players list. A client whose
    /// player object isn't found yet is skipped.
    /// </summary>
    void OnClientConnected(ulong clientId)
    {
        var player = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(clientId);
        if (player != null){
            generator.GetComponent<ProceduralCliff>().players.Add(player.gameObject);
        }


    }
    async void CreateRelay()
    {
        try
        {   
            mainMenu.SetActive(false);
            loadingScreen.SetActive(true);
            // Create the relay
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(4);
            // This code is what joining players type in. It is also passed on to become the HUD
            // text and the voice channel name.
            string joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            Debug.Log($"Relay allocation created with join code: {joinCode}");

            // The transport needs the relay server data before StartHost, because it connects
            // through the relay instead of a direct address.
            NetworkManager.Singleton.GetComponent<UnityTransport>()
            .SetHostRelayData(
                allocation.RelayServer.IpV4,
                (ushort)allocation.RelayServer.Port,
                allocation.AllocationIdBytes,
                allocation.Key,
                allocation.ConnectionData
            );

            // Removed first, so hosting again in one session does not register them twice.
            NetworkManager.Singleton.OnClientConnectedCallback -= OnClientConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnected;
            NetworkManager.Singleton.OnClientConnectedCallback += OnClientConnected;
            NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnected;

            NetworkManager.Singleton.StartHost();
            // Starting the host doesn't mean the local player exists yet, so the coroutine polls
            // for the connection first.
            StartCoroutine(WaitForClientConnected(joinCode));


            // The menu switches to in-game buttons right away, without waiting for the coroutine.
            mainPanel.SetActive(false);
            serverButtons.SetActive(false);
            inGameButtons.SetActive(true);
            mainMenu.SetActive(true);
            loadingScreen.SetActive(false);

        }
        catch (RelayServiceException e)
        {
            // The menu comes back so another attempt can be made.
            mainMenu.SetActive(true);
            loadingScreen.SetActive(false);
            Debug.LogError("Failed to create relay allocation: " + e.Message);
        }
    }
    /// <summary>
    /// Yields each frame until the local client is connected, then looks up the local player
    /// object. It passes the join code to the HUD and voice chat and gives PlayerMovement the panel
    /// that Escape opens. It also gives SettingsMenu the player, so device changes reach that
    /// player's voice chat. Host and clients pass the same code, so they end up in the same voice
    /// channel.
    /// </summary>
    IEnumerator WaitForClientConnected(string code)
    {
        yield return new WaitUntil(() => NetworkManager.Singleton.IsConnectedClient);

        var clientId = NetworkManager.Singleton.LocalClientId;
        NetworkObject player=NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(clientId);
        player.gameObject.GetComponent<PlayerHUD>().SetText(code);
        player.GetComponent<PlayerMovement>().mainMenu=mainPanel;
        // Settings must be assigned before SetupVoiceChat, because that method reads selectedMic
        // and selectedOut from it.
        player.gameObject.GetComponent<PlayerVoiceChat>().settings=GetComponent<SettingsMenu>();
        player.gameObject.GetComponent<PlayerVoiceChat>().SetupVoiceChat(code);
        GetComponent<SettingsMenu>().player=player.gameObject;

        Debug.Log($"ur client_ID: {NetworkManager.Singleton.LocalClientId}");
    }
    async void JoinRelay(string joinCode)
    {
        // An empty code is rejected before any screen changes.
        if (string.IsNullOrEmpty(joinCode))
        {
            Debug.LogError("Join code cannot be empty.");
            return;
        }

        try
        {   
            mainMenu.SetActive(false);
            loadingScreen.SetActive(true);
            // An invalid code throws RelayServiceException, which the catch below handles.
            JoinAllocation allocation = await RelayService.Instance.JoinAllocationAsync(joinCode);
            // Unlike the host, a client also needs HostConnectionData to reach the host through
            // the relay.
            NetworkManager.Singleton.GetComponent<UnityTransport>()
            .SetClientRelayData(
                    allocation.RelayServer.IpV4,
                    (ushort)allocation.RelayServer.Port,
                    allocation.AllocationIdBytes,
                    allocation.Key,
                    allocation.ConnectionData,
                    allocation.HostConnectionData
            );

            NetworkManager.Singleton.StartClient();
            StartCoroutine(WaitForClientConnected(joinCode));


            mainPanel.SetActive(false);
            serverButtons.SetActive(false);
            inGameButtons.SetActive(true);
            mainMenu.SetActive(true);
            loadingScreen.SetActive(false);
        }
        catch (RelayServiceException e)
        {
            mainMenu.SetActive(true);
            loadingScreen.SetActive(false);
            Debug.LogError("Failed to join relay: " + e.Message);
        }
    }

    void Awake()
    {
        // Buttons are wired once, in Awake. Host and join start async methods without awaiting
        // them.
        hostBtn.onClick.AddListener(() =>
        {   
            CreateRelay();
        });
        clientBtn.onClick.AddListener(() =>
        {   
            JoinRelay(joinCodeInput.text);
        });
        settingsBtn.onClick.AddListener(() =>
        {
            mainMenu.SetActive(false);
            settingScreen.SetActive(true);
        });
        serverLeaveBtn.onClick.AddListener(() =>
        {   
            // Either role ends the session with Shutdown, and the host and join buttons come back.
            if (NetworkManager.Singleton.IsHost)
            {   
                NetworkManager.Singleton.Shutdown();
            }
            else 
            {
                NetworkManager.Singleton.Shutdown();
            }

            serverButtons.SetActive(true);
            inGameButtons.SetActive(false);
        });
        backBtn.onClick.AddListener(() =>
        {     
            // Requires a spawned local player. fromMenu locks the cursor again and turns its
            // camera back on.
            var clientId=NetworkManager.Singleton.LocalClientId;
            var player = NetworkManager.Singleton.SpawnManager.GetPlayerNetworkObject(clientId);
            player.GetComponent<PlayerMovement>().fromMenu();
            mainPanel.SetActive(false);
        });
        exitBtn.onClick.AddListener(() =>
        {      
            // Application.Quit has no effect in the Unity editor.
            Application.Quit();
            
        });
    }
    void Update()
    {

    }
}

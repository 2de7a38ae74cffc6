// The start: does the engine's part and no more. Builds in code the scene that a Unity scene file
// would hold, runs frames, and turns the commands typed on standard input into the player's input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the game from standard input: each line read is one command, which Scene.Run carries out
/// before running the frames that command asks for.
/// </summary>
public static class Program
{
    /// <summary>
    /// Stops at the end of input or once quitting has been raised. An exception from one command is
    /// printed as an error line, and the loop goes on to the next line, so a bad command (a missing
    /// word, a number that does not parse) does not end the run.
    /// </summary>
    public static void Main()
    {
        bool quit = false;
        // Application.Quit raises quitting, so a script that quits during a frame ends the loop
        // after the command that ran that frame.
        Application.quitting += () => quit = true;
        Scene.Build();
        string line;
        // quit is checked before ReadLine, so after a quit no further line is waited for.
        while (!quit && (line = Console.ReadLine()) != null)
        {
            try
            {
                Scene.Run(line);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
        }
    }
}

/// <summary>The game's scene, with the serialized values a scene file would hold, and the typed commands.</summary>
public static class Scene
{
    /// <summary>
    /// Printed for any first word Run does not know; a blank line prints nothing.
    /// </summary>
    public const string Commands = "Commands: wait N | click NAME | type TEXT | pick NAME INDEX | toggle NAME | key KEY... [N] | mouse DX DY | peer join | peer move ID X Y Z | peer leave ID | show";

    /// <summary>
    /// Builds the menu tree with its hidden panels, a NetworkManager whose player prefab carries
    /// camera, HUD, voice and grab scripts, and a generator with a cliff chunk prefab. No frame
    /// runs here, so Awake and Start of all these scripts wait for the first command.
    /// </summary>
    public static void Build()
    {
        var menu = new GameObject("Menu");
        var buttons = menu.AddComponent<HostClientButton>();
        var settings = menu.AddComponent<SettingsMenu>();
        var mainPanel = Node("MainPanel", menu);
        var mainMenu = Node("MainMenu", mainPanel);
        var serverButtons = Node("ServerButtons", mainMenu);
        // Hidden at start, like SettingsScreen and Loading; clicking a button under it reports
        // that the button is not on the screen until a script shows the panel.
        var inGameButtons = Node("InGameButtons", mainMenu, false);
        var settingsScreen = Node("SettingsScreen", mainPanel, false);

        var network = new GameObject("NetworkManager");
        network.AddComponent<UnityTransport>();
        // isPrefab keeps the player and its Camera and HUD children out of Engine.Scene, so they
        // neither run nor print until the NetworkManager clones them on connect.
        var player = new GameObject("Player") { isPrefab = true };
        player.AddComponent<CharacterController>();
        player.AddComponent<Rigidbody>();
        player.AddComponent<NetworkObject>();
        player.AddComponent<ClientNetworkTransform>();
        var movement = player.AddComponent<PlayerMovement>();
        movement.playerCamera = Add<Camera>("Camera", player);
        // Puts the camera 1.6 units above the player's origin.
        movement.playerCamera.transform.localPosition = new Vector3(0, 1.6f, 0);
        player.AddComponent<PlayerHUD>().TMP_Text = Add<TMP_Text>("HUD", player);
        player.AddComponent<PlayerVoiceChat>();
        player.AddComponent<Grabber>();
        network.AddComponent<NetworkManager>().NetworkConfig.PlayerPrefab = player;

        var generator = new GameObject("Generator");
        generator.AddComponent<MeshFilter>();
        generator.AddComponent<MeshRenderer>();
        generator.AddComponent<MeshCollider>();
        var chunk = new GameObject("CliffChunk") { isPrefab = true };
        var chunkGenerator = chunk.AddComponent<ChunkGenerator>();
        chunkGenerator.width = 100;
        chunkGenerator.height = 72;
        chunkGenerator.scale = 5;
        chunkGenerator.noiseStrength = 10;
        chunk.AddComponent<MeshFilter>();
        chunk.AddComponent<MeshCollider>();
        chunk.AddComponent<MeshRenderer>();
        chunk.AddComponent<NetworkObject>();
        generator.AddComponent<ProceduralCliff>().cliffChunkPrefab = chunk;

        // The names must match HostClientButton's field names exactly, private ones included; a
        // name that is not found leaves GetField null, and the call throws before the remaining
        // pairs are set.
        Wire(buttons, "hostBtn", Add<Button>("Host", serverButtons), "clientBtn", Add<Button>("Join", serverButtons),
            "joinCodeInput", Add<TMP_InputField>("JoinCode", serverButtons),
            "backBtn", Add<Button>("Back", inGameButtons), "serverLeaveBtn", Add<Button>("Leave", inGameButtons),
            "settingsBtn", Add<Button>("Settings", mainMenu), "exitBtn", Add<Button>("Exit", mainMenu),
            "mainPanel", mainPanel, "mainMenu", mainMenu, "loadingScreen", Node("Loading", mainPanel, false),
            "settingScreen", settingsScreen, "serverButtons", serverButtons, "inGameButtons", inGameButtons,
            "generator", generator);
        settings.qualityDropdown = Add<TMP_Dropdown>("Quality", settingsScreen);
        settings.resolutionDropdown = Add<TMP_Dropdown>("Resolution", settingsScreen);
        settings.micDropdown = Add<TMP_Dropdown>("Mic", settingsScreen);
        settings.outDropdown = Add<TMP_Dropdown>("Out", settingsScreen);
        settings.fullscreenToggle = Add<Toggle>("Fullscreen", settingsScreen);
        settings.Back = Add<Button>("SettingsBack", settingsScreen);
        settings.ResetBtn = Add<Button>("Reset", settingsScreen);
        settings.MainMenu = mainMenu;
        settings.SettingsPanel = settingsScreen;
        // The device lists start empty and are not filled here.
        settings.AudioInputs = new List<string>();
        settings.AudioOutputs = new List<string>();

        var fps = new GameObject("FPS");
        // The text is a component on the FPS object itself, so Show prints the count on that
        // object's own line.
        fps.AddComponent<FPSCounter>().fpsText = fps.AddComponent<TMP_Text>();
    }

    /// <summary>
    /// New objects start active; passing false hides the node and, through activeInHierarchy,
    /// everything under it.
    /// </summary>
    static GameObject Node(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The component sits on a new child with the given name, so Engine.Find(name) in Run reaches
    /// the object that carries it.
    /// </summary>
    static T Add<T>(string name, GameObject parent) where T : Component => Node(name, parent).AddComponent<T>();

    /// <summary>Sets serialized fields, private ones included, by name: pairs of name and value.</summary>
    static void Wire(object target, params object[] pairs)
    {
        // pairs alternates field name and value, so pairs[0] names the field that gets pairs[1];
        // an odd count throws on the last, unpaired name.
        for (int i = 0; i < pairs.Length; i += 2)
            target.GetType().GetField((string)pairs[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, pairs[i + 1]);
    }

    /// <summary>Carries out one typed command, then runs its frames (one unless it says otherwise).</summary>
    public static void Run(string line)
    {
        // Repeated spaces give no empty words; a blank line returns before any frame runs.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        // By default a command runs one frame with no keys held and no mouse movement.
        int frames = 1;
        var keys = new List<KeyCode>();
        var mouse = new Vector2();
        var network = NetworkManager.Singleton;
        switch (words[0])
        {
            case "wait":
                // "wait 0" runs no frame; a negative count also runs none, because the loop
                // condition fails at once.
                frames = int.Parse(words[1]);
                break;
            case "click":
                var target = Engine.Find(words[1]);
                // A button under a hidden parent counts as off the screen even if its own object
                // is active. A named object without a Button throws, and Main prints the error.
                if (target != null && target.activeInHierarchy) target.GetComponent<Button>().onClick.Invoke();
                else Console.WriteLine($"No button {words[1]} on the screen.");
                break;
            case "type":
                // Always the JoinCode field, whatever is on the screen. The words are joined with
                // single spaces, so "type  ab   cd" enters "ab cd".
                Engine.Find("JoinCode").GetComponent<TMP_InputField>().text = string.Join(" ", words.Skip(1));
                break;
            case "pick":
                // The index is set as given, with no check here against the number of options.
                Engine.Find(words[1]).GetComponent<TMP_Dropdown>().value = int.Parse(words[2]);
                break;
            case "toggle":
                var toggle = Engine.Find(words[1]).GetComponent<Toggle>();
                toggle.isOn = !toggle.isOn;
                break;
            case "key":
                // Words that start with a digit are counts and are skipped. The rest parse
                // case-insensitively, so "key w space 30" holds W and Space for 30 frames; an
                // unknown key name throws.
                keys = words.Skip(1).Where(w => !char.IsDigit(w[0])).Select(w => Enum.Parse<KeyCode>(w, true)).ToList();
                // Only the last word sets the count; "key" alone holds nothing for one frame.
                if (char.IsDigit(words[^1][0])) frames = int.Parse(words[^1]);
                break;
            case "mouse":
                // Invariant culture makes '.' the decimal point whatever the machine's locale is.
                mouse = new Vector2(Number(words[1]), Number(words[2]));
                break;
            // The order of the cases matters: this guard comes first, so on a client every peer
            // command stops here. On a host, a subcommand other than join, move or leave falls
            // through to default and prints the command list.
            case "peer" when !network.IsServer:
                Console.WriteLine("Only a host has remote players.");
                break;
            case "peer" when words[1] == "join":
                Console.WriteLine($"Client {network.ConnectRemoteClient()} joined.");
                break;
            case "peer" when words[1] == "move":
                // An id that is not connected throws from the dictionary. ReceiveState moves that
                // player as if its remote owner had sent the position.
                network.ConnectedClients[ulong.Parse(words[2])].PlayerObject.GetComponent<NetworkTransform>()
                    .ReceiveState(new Vector3(Number(words[3]), Number(words[4]), Number(words[5])));
                break;
            case "peer" when words[1] == "leave":
                network.DisconnectClient(ulong.Parse(words[2]));
                break;
            case "show":
                Console.Write(Show());
                break;
            // An unknown command returns without running any frame.
            default:
                Console.WriteLine(Commands);
                return;
        }
        // The keys are held again on every frame, but the mouse move goes only into the first. So
        // "mouse 10 0" turns once, while "key d 10" strafes for ten frames. GetKeyDown is true
        // only in the first of those frames, because EndFrame records the held keys as last.
        for (int i = 0; i < frames; i++)
        {
            Input.Hold(keys, i == 0 ? mouse : default);
            Engine.Frame();
        }
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>What the screen would show: the objects by depth, then cursor, screen, quality and voice.</summary>
    public static string Show()
    {
        var text = new StringBuilder();
        // Scene leaves prefabs out, and only parentless objects start a walk, so each object
        // prints once, under its parent.
        foreach (var root in Engine.Scene.Where(o => o.transform.parent == null)) Print(root, "", text);
        var voice = VivoxService.Instance;
        text.AppendLine($"cursor: {Cursor.lockState}{(Cursor.visible ? ", visible" : "")}");
        text.AppendLine($"screen: {Screen.width} x {Screen.height}, {Screen.fullScreenMode}; quality: {QualitySettings.GetQualityLevel()}");
        // A device that is not set prints as empty after "mic" or "output".
        text.AppendLine($"voice: {(voice.IsLoggedIn ? "logged in" : "logged out")}, channels [{string.Join(", ", voice.ActiveChannels)}], " +
            $"mic {voice.ActiveInputDevice?.DeviceName}, output {voice.ActiveOutputDevice?.DeviceName}, position {voice.LastPosition}");
        return text.ToString();
    }

    /// <summary>
    /// eulerAngles lies between 0 and 360; values over 180 print as negative, so 350 gives "-10.0"
    /// and 90 gives "90.0".
    /// </summary>
    static string Angle(float degrees) => (degrees > 180 ? degrees - 360 : degrees).ToString("F1");

    /// <summary>
    /// Each level of depth adds two spaces. An inactive object shows "(hidden)", but its children
    /// are still printed.
    /// </summary>
    static void Print(GameObject o, string indent, StringBuilder text)
    {
        text.Append(indent).Append(o.name).Append(o.activeSelf ? "" : " (hidden)");
        if (o.TryGetComponent(out NetworkManager network))
            text.Append(network.IsConnectedClient ? $" {(network.IsHost ? "host" : "client")}, client id {network.LocalClientId}" : " off");
        if (o.TryGetComponent(out NetworkObject networkObject)) text.Append($" owner {networkObject.OwnerClientId} at {o.transform.position}, yaw {Angle(o.transform.rotation.eulerAngles.y)}");
        if (o.TryGetComponent(out CharacterController controller)) text.Append($" height {controller.height}");
        if (o.TryGetComponent(out TMP_Text label)) text.Append($" \"{label.text}\"");
        if (o.TryGetComponent(out TMP_InputField field)) text.Append($" [{field.text}]");
        if (o.TryGetComponent(out TMP_Dropdown dropdown)) text.Append($" {dropdown.value} of [{string.Join(", ", dropdown.options)}]");
        if (o.TryGetComponent(out Toggle toggle)) text.Append(toggle.isOn ? " on" : " off");
        if (o.TryGetComponent(out Camera camera)) text.Append($" camera {(camera.enabled ? "on" : "off")}, pitch {Angle(o.transform.localRotation.eulerAngles.x)}");
        // A chunk's LOD and vertex count print only once its MeshFilter holds a mesh.
        if (o.TryGetComponent(out ChunkGenerator chunk) && o.GetComponent<MeshFilter>().mesh is Mesh mesh)
            text.Append($" LOD {chunk.currentLOD}, {mesh.vertexCount} vertices");
        text.AppendLine();
        foreach (Transform child in o.transform) Print(child.gameObject, indent + "  ", text);
    }
}

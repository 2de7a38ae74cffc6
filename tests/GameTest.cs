using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using Unity.Services.Vivox;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the game as the example does: a fresh scene, its own PlayerPrefs file, typed commands.</summary>
public abstract class GameTest
{
    protected readonly StringWriter log = new StringWriter();

    protected GameTest()
    {
        Console.SetOut(log);
        PlayerPrefs.path = Path.GetTempFileName();
        Start();
    }

    /// <summary>A new start of the game, keeping what PlayerPrefs saved.</summary>
    protected static void Start()
    {
        Engine.Reset();
        Scene.Build();
        Scene.Run("wait 2");
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands) Scene.Run(command);
    }

    protected static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();
    protected static bool Shown(string name) => Engine.Find(name) is GameObject o && o.activeSelf;
    protected static NetworkManager Network => NetworkManager.Singleton;
    protected static VivoxService Voice => VivoxService.Instance;
    protected static GameObject LocalPlayer => Network.SpawnManager.GetPlayerNetworkObject(Network.LocalClientId).gameObject;
    protected static string Hud => LocalPlayer.GetComponent<PlayerHUD>().TMP_Text.text;
    protected static string[] Chunks => Engine.Scene.Where(o => o.name.StartsWith("CliffChunk_")).Select(o => o.name).OrderBy(n => n).ToArray();

    /// <summary>Hosts a game and returns its join code, read from the HUD.</summary>
    protected static string Host()
    {
        Run("click Host", "wait 5");
        return Hud.Replace("Join Code: ", "");
    }

    /// <summary>Hosts, leaves and joins that game as a client, as a second player would.</summary>
    protected static string JoinAsClient()
    {
        var code = Host();
        Run("key Escape", "click Leave", "type " + code, "click Join", "wait 3");
        return code;
    }
}

// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and its Unity Transport: one peer per
// process and no wire. On a host, remote players are stood in for by calls the example makes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsServer => NetworkManager.Singleton is { IsServer: true };
        public ulong OwnerClientId => NetworkObject is { } o ? o.OwnerClientId : 0;
        public bool IsOwner => NetworkObject is { } o && NetworkManager.Singleton is { IsClient: true } m && o.OwnerClientId == m.LocalClientId;
        public virtual void OnNetworkSpawn() { }
    }

    public class NetworkObject : Component
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }

        /// <summary>Calls OnNetworkSpawn on the object's NetworkBehaviours.</summary>
        public void Spawn(bool destroyWithScene = false)
        {
            IsSpawned = true;
            NetworkManager.Singleton.spawned.Add(this);
            foreach (var b in GetComponents<NetworkBehaviour>()) b.OnNetworkSpawn();
        }
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            OwnerClientId = clientId;
            Spawn(destroyWithScene);
        }
        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            NetworkManager.Singleton.spawned.Remove(this);
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
    }

    public class NetworkSpawnManager
    {
        readonly NetworkManager manager;
        internal NetworkSpawnManager(NetworkManager manager) => this.manager = manager;
        public NetworkObject GetPlayerNetworkObject(ulong clientId) =>
            manager.clients.TryGetValue(clientId, out var c) ? c.PlayerObject : null;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; internal set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        /// <summary>Server only, as in Netcode: a client that reads it gets an exception.</summary>
        public Dictionary<ulong, NetworkClient> ConnectedClients =>
            IsServer ? clients : throw new InvalidOperationException("ConnectedClients should only be accessed on server.");
        internal readonly Dictionary<ulong, NetworkClient> clients = new Dictionary<ulong, NetworkClient>();
        public NetworkSpawnManager SpawnManager => new NetworkSpawnManager(this);
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        internal readonly List<NetworkObject> spawned = new List<NetworkObject>();
        ulong nextClientId = 1;
        bool connecting;

        void Awake() => Singleton = this;

        /// <summary>A client started last frame connects now.</summary>
        void Update()
        {
            if (!connecting) return;
            connecting = false;
            Connect(nextClientId++);
        }

        /// <summary>This process becomes server and client 0, with its player spawned.</summary>
        public bool StartHost()
        {
            IsServer = IsHost = true;
            Connect(0);
            return true;
        }
        public bool StartClient() => connecting = true;

        void Connect(ulong clientId)
        {
            LocalClientId = clientId;
            IsClient = IsConnectedClient = true;
            SpawnPlayer(clientId);
        }

        void SpawnPlayer(ulong clientId)
        {
            var player = Instantiate(NetworkConfig.PlayerPrefab).GetComponent<NetworkObject>();
            clients[clientId] = new NetworkClient { ClientId = clientId, PlayerObject = player };
            player.SpawnAsPlayerObject(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
        }

        /// <summary>Despawns and destroys what was spawned and clears the clients.</summary>
        public void Shutdown()
        {
            foreach (var o in spawned.ToList()) o.Despawn(true);
            clients.Clear();
            IsServer = IsHost = IsClient = IsConnectedClient = connecting = false;
        }

        /// <summary>Stand-in only: a remote player connects to this host; returns its client id.</summary>
        public ulong ConnectRemoteClient()
        {
            var clientId = nextClientId++;
            SpawnPlayer(clientId);
            return clientId;
        }

        /// <summary>The client's player is removed and destroyed first, then the callback is called.</summary>
        public void DisconnectClient(ulong clientId)
        {
            var player = ConnectedClients[clientId].PlayerObject;
            ConnectedClients.Remove(clientId);
            player.Despawn(true);
            OnClientDisconnectCallback?.Invoke(clientId);
        }
    }

    /// <summary>A value the server sets and every peer reads; with no wire it is only held.</summary>
    public class NetworkVariable<T>
    {
        public T Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ClientRpcSendParams
    {
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
    }
}

namespace Unity.Netcode.Components
{
    /// <summary>Keeps undoing local changes to the transform on a peer that is not its authority.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
        Vector3 position;
        Quaternion rotation;

        protected virtual bool OnIsServerAuthoritative() => true;
        bool IsAuthority => OnIsServerAuthoritative() ? IsServer : IsOwner;

        public override void OnNetworkSpawn() => Keep();
        void LateUpdate()
        {
            if (IsAuthority) Keep();
            else
            {
                transform.position = position;
                transform.rotation = rotation;
            }
        }
        void Keep()
        {
            position = transform.position;
            rotation = transform.rotation;
        }

        /// <summary>Stand-in only: a state sent by the authority, when that is a remote client.</summary>
        public void ReceiveState(Vector3 newPosition)
        {
            transform.position = newPosition;
            Keep();
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    /// <summary>Takes the relay data and sends nothing: there is no wire.</summary>
    public class UnityTransport : Component
    {
        public void SetHostRelayData(string ipAddress, ushort port, byte[] allocationIdBytes, byte[] key, byte[] connectionData, bool isSecure = false) { }
        public void SetClientRelayData(string ipAddress, ushort port, byte[] allocationIdBytes, byte[] key, byte[] connectionData, byte[] hostConnectionData, bool isSecure = false) { }
    }
}

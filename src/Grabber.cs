using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Makes a placeholder for each player's arms on every peer when that player spawns; the arms are
/// not a child of the player, so the host asks each client to remove those of a player who left.
/// </summary>
public class Grabber : NetworkBehaviour
{
    /// <summary>
    /// Every player's arms on this peer, by client id, so the local player's Grabber finds them all.
    /// </summary>
    static readonly Dictionary<ulong, GameObject> arms = new Dictionary<ulong, GameObject>();

    public override void OnNetworkSpawn()
    {
        if (arms.TryGetValue(OwnerClientId, out GameObject oldArms))
        {
            Destroy(oldArms);
        }
        arms[OwnerClientId] = new GameObject("Arms_" + OwnerClientId);
    }

    [ClientRpc]
    public void SendRemoveArmsClientRpc(ulong clientId, ClientRpcParams clientRpcParams = default)
    {
        if (arms.TryGetValue(clientId, out GameObject leftArms))
        {
            arms.Remove(clientId);
            Destroy(leftArms);
        }
    }
}

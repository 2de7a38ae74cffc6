using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshCollider))]

public class ProceduralCliff : NetworkBehaviour
{
    public List<GameObject> players = new List<GameObject>(); // References to the players

    public GameObject cliffChunkPrefab; // Prefab for the cliff chunks
    private Vector3 startingPosition; // Lets chunk generator know the start position

    private Dictionary<int, GameObject> chunks = new Dictionary<int, GameObject>();
    private int chunkHeight = 72; // replaced by the prefab's height in Start
    public int buffer = 1;

    void Start()
    {
        // Spacing chunks by the prefab's mesh height makes consecutive pieces meet without gaps or
        // overlap.
        chunkHeight = cliffChunkPrefab.GetComponent<ChunkGenerator>().height;
        startingPosition = gameObject.transform.position;
    }

    void Update()
    {
        // Only the host decides which chunks exist; clients receive them through spawning.
        if (!IsServer) return;
        HashSet<int> neededChunkIds = new HashSet<int>();
        List<int> chunksToDespawn = new List<int>();

        foreach (GameObject player in players)
        {
            if (player != null)
            {
                float playerY = player.transform.position.y;

                // Example: start y 0, height 72, player y 150 gives chunk 2; FloorToInt makes y
                // -10 give chunk -1.
                int currentChunkID = Mathf.FloorToInt((playerY - startingPosition.y) / chunkHeight);

                // With buffer 1, each player keeps three chunks: one below, their own, one above.
                for (int id = currentChunkID - buffer; id <= currentChunkID + buffer; id++)
                {
                    neededChunkIds.Add(id);

                    if (!chunks.ContainsKey(id) || chunks[id] == null)
                    {
                        // Spawn chunk with LOD based on distance in chunks
                        int chunkDistance = Mathf.Abs(id - currentChunkID);
                        // Distance 0 or 1 uses LOD 0, distance 2 uses LOD 2, anything farther uses
                        // LOD 4 (step 16).
                        int lodForChunk = chunkDistance <= 1 ? 0 : chunkDistance <= 2 ? 2 : 4;

                        GenerateNextChunk(id, lodForChunk); // Spawn chunk with LOD
                    }
                    else
                    {
                        // Update LOD of existing chunk if distance changed
                        int chunkDistance = Mathf.Abs(id - currentChunkID);
                        int lodForChunk = chunkDistance <= 1 ? 0 : chunkDistance <= 2 ? 2 : 4;

                        // A chunk near several players keeps the LOD set by the last player in the
                        // list.
                        if (chunks[id].GetComponent<ChunkGenerator>().currentLOD != lodForChunk)
                            chunks[id].GetComponent<ChunkGenerator>().UpdateLOD(lodForChunk);
                    }
                }
            }
        } // found all the needed chunks

        // find chunks we have spawned that are no longer needed
        foreach (var kvp in chunks)
        {
            int chunkId = kvp.Key;

            if (!neededChunkIds.Contains(chunkId))
            {
                chunksToDespawn.Add(chunkId); // Mark for removal
            }
        }
        // Removal runs in a separate pass because changing the dictionary while enumerating it
        // throws.
        foreach (int chunkId in chunksToDespawn)
        {
            if (chunks.TryGetValue(chunkId, out GameObject chunk))
            {
                if (chunk != null)
                {
                    if (chunk.GetComponent<NetworkObject>() != null)
                    {
                        chunk.GetComponent<NetworkObject>().Despawn(true);
                    }
                    Destroy(chunk);
                }
            }
            // The entry is dropped even if the object is already gone, so the id can be generated
            // again later.
            chunks.Remove(chunkId);
        }
    }


    void GenerateNextChunk(int id, int lodLevel = 1)
    {
        // instantiate a new chunk
        GameObject generatedChunk = Instantiate(cliffChunkPrefab);
        generatedChunk.name = "CliffChunk_" + id;


        // give new position
        generatedChunk.transform.position = new Vector3(startingPosition.x, startingPosition.y + id * chunkHeight, startingPosition.z);

        // The mesh is built before Spawn so the host's chunk is complete when clients are told
        // about it.
        generatedChunk.GetComponent<ChunkGenerator>().Initialize(id, lodLevel);
        generatedChunk.transform.SetParent(null);

        // spawns chunks on the server on other clients
        generatedChunk.GetComponent<NetworkObject>().Spawn();

        // store everything that has been instantiated
        chunks[id] = generatedChunk;
    }


}

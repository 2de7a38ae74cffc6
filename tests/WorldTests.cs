/*
 * Holds keys and moves the mouse through typed commands, then reads the local player's transform
 * and controller and the chunk objects named CliffChunk_ by id. Chunk positions, levels of detail
 * and vertex counts are checked against the numbers the generator must produce, including for a
 * chunk spawned with no session running.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using Xunit;

/// <summary>Player movement, the owner's transform, the cliff and its chunks.</summary>
public class WorldTests : GameTest
{
    static Vector3 Position => LocalPlayer.transform.position;
    static ChunkGenerator Chunk(int id) => Get<ChunkGenerator>("CliffChunk_" + id);

    [Fact]
    public void ThePlayerWalksRunsCrouchesJumpsAndLooks()
    {
        Host();
        // Each 60-step hold adds 6 when walking, then 12 more when running (to 18) and about 3
        // when crouching (to 21): running doubles the walk and crouching halves it.
        Run("key W 60");
        Assert.Equal(6, Position.z, 2);
        Run("key W LeftShift 60");
        Assert.Equal(18, Position.z, 2);
        Run("key LeftControl W 60");
        Assert.Equal(21, Position.z, 0);
        Assert.Equal(1, LocalPlayer.GetComponent<CharacterController>().height);
        Run("key Space", "wait 10");
        Assert.True(Position.y > 1);
        Run("wait 90");
        Assert.Equal(0, Position.y);

        // A mouse x of 10 turns the body 20 degrees; the camera pitch stops at 45 even after two
        // moves of -100.
        Run("mouse 10 0", "mouse 0 -100", "mouse 0 -100");
        Assert.Equal(20, LocalPlayer.transform.rotation.eulerAngles.y, 2);
        Assert.Equal(45, LocalPlayer.GetComponent<PlayerMovement>().playerCamera.transform.localRotation.eulerAngles.x, 2);
    }

    [Fact]
    public void WithMovementDisabledPhysicsMovesTheBodyUntilTheControllerTakesOver()
    {
        Host();
        var movement = LocalPlayer.GetComponent<PlayerMovement>();
        movement.MovementEnabled = false;
        Run("key Space 30");
        var saved = Position;
        Run("key Space");
        Assert.True(saved.y > 0);
        Assert.True(Position.y > saved.y);
        movement.MovementEnabled = true;
        Run("wait 1");
        Assert.True(LocalPlayer.GetComponent<CharacterController>().enabled);
        // Once the controller is back, the player must stand where saved was taken, not where the
        // last physics step left it.
        Assert.Equal(saved, Position);
    }

    [Fact]
    public void AJoinedClientMovesItsOwnPlayer()
    {
        JoinAsClient();
        Run("key W 60");
        Assert.Equal(6, Position.z, 2);
    }

    [Fact]
    public void TheCliffKeepsTheChunksAroundEveryPlayer()
    {
        Host();
        // Chunk id n sits at y = 72n.
        Assert.Equal(new[] { -72f, 0, 72 }, new[] { -1, 0, 1 }.Select(i => Chunk(i).transform.position.y));
        Run("peer join", "peer move 1 0 400 0", "wait 2");
        // A peer at y 400 lies in chunk 5, since 400 / 72 is about 5.6, so chunks 4 to 6 are added
        // beside the host's -1 to 1; moving it back removes them.
        Assert.Equal(new[] { "CliffChunk_-1", "CliffChunk_0", "CliffChunk_1", "CliffChunk_4", "CliffChunk_5", "CliffChunk_6" }, Chunks);
        Run("peer move 1 0 0 0", "wait 2");
        Assert.Equal(new[] { "CliffChunk_-1", "CliffChunk_0", "CliffChunk_1" }, Chunks);
    }

    [Fact]
    public void LevelOfDetailFallsWithDistanceAndChangesOnlyWithIt()
    {
        Get<ProceduralCliff>("Generator").buffer = 3;
        Run("click Host");
        Assert.Equal(new[] { 4, 2, 0, 0, 0, 2, 4 }, Enumerable.Range(-3, 7).Select(i => Chunk(i).currentLOD));
        // The counts fit a step of 2^LOD over a 100 by 72 grid: LOD 0 gives 101 x 73 = 7373, LOD 2
        // gives 26 x 19 = 494 and LOD 4 gives 7 x 5 = 35.
        Assert.Equal(new[] { 35, 494, 7373 }, new[] { -3, -2, 0 }.Select(i => Chunk(i).GetComponent<MeshFilter>().mesh.vertexCount));

        var mesh = Chunk(2).GetComponent<MeshFilter>().mesh;
        Run("wait 1");
        Assert.Same(mesh, Chunk(2).GetComponent<MeshFilter>().mesh);
        LocalPlayer.transform.position = new Vector3(0, 80, 0);
        Run("wait 1");
        Assert.Equal(0, Chunk(2).currentLOD);
        Assert.Equal(7373, Chunk(2).GetComponent<MeshFilter>().mesh.vertexCount);
        // The replaced mesh must compare equal to null, as a destroyed Unity object does.
        Assert.True(mesh == null);
    }

    [Fact]
    public void AChunkIsANoiseGridThatMeetsTheNextAndSharesItsMeshWithTheCollider()
    {
        Host();
        var mesh = Chunk(0).GetComponent<MeshFilter>().mesh;
        Assert.Same(mesh, Chunk(0).GetComponent<MeshCollider>().sharedMesh);
        var material = Chunk(0).GetComponent<MeshRenderer>().material;
        Assert.Equal("Universal Render Pipeline/Lit", material.shader.name);
        Assert.Equal(Color.gray, material.color);
        Assert.Contains(mesh.vertices, v => v.z != mesh.vertices[0].z);

        // The last of 73 rows of 101 vertices in chunk 0 must match the first row of chunk 1 in
        // height, so the chunks meet without a seam.
        var top = mesh.vertices.Skip(72 * 101).Select(v => v.z);
        var bottom = Chunk(1).GetComponent<MeshFilter>().mesh.vertices.Take(101).Select(v => v.z);
        Assert.Equal(top, bottom);

        Chunk(0).UpdateLOD(0);
        Assert.Same(mesh, Chunk(0).GetComponent<MeshFilter>().mesh);
    }

    [Fact]
    public void AChunkArrivingOnAClientBuildsItsOwnMesh()
    {
        var chunk = Object.Instantiate(Get<ProceduralCliff>("Generator").cliffChunkPrefab);
        chunk.GetComponent<ChunkGenerator>().ChunkID.Value = 1;
        chunk.GetComponent<NetworkObject>().Spawn();
        var mesh = chunk.GetComponent<MeshFilter>().mesh;
        // 51 by 37 fits a step of 2 over the same 100 by 72 grid.
        Assert.Equal(51 * 37, mesh.vertexCount);
        Assert.Equal(Mathf.PerlinNoise(0, 5) * 10, mesh.vertices[0].z);
    }
}

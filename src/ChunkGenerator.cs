/*
 * Builds a Perlin-noise height-field mesh for one numbered cliff chunk. The grid stands in the XY
 * plane, and the noise pushes vertices out along Z. The server builds the mesh through Initialize.
 * A client builds it on spawn from the replicated ChunkID at LOD 1. UpdateLOD rebuilds only when
 * the level changes. GenerateMesh samples noise at full-resolution coordinates, so coarser levels
 * trace the same surface.
 */
using UnityEngine;
using Unity.Netcode;

public class ChunkGenerator : NetworkBehaviour
{
  [Header("Identifier")]
  public NetworkVariable<int> ChunkID = new NetworkVariable<int>();

  [Header("Noise Settings")]
  public int width;
  public int height;
  public float scale;
  public float noiseStrength;
  public float verticalOffset;

  MeshFilter meshFilter;
  MeshCollider meshCollider;
  MeshRenderer meshRenderer;

  public int currentLOD = 1;

  public override void OnNetworkSpawn()
  {
    if (!IsServer)
    {
      GenerateMesh(ChunkID.Value, 1);
    }
  }


  public void Initialize(int id, int lodLevel = 1)
  {
    if (IsServer)
    {
      GenerateMesh(id, lodLevel);
    }
    GenerateMesh(id, lodLevel);
    currentLOD = lodLevel;
  }

  // overloading
  public void Initialize(int id)
  {
    Initialize(id, 1); // passes 1 as lodLevel
  }

  public void UpdateLOD(int lodLevel)
  {
    // Skipping an unchanged level avoids rebuilding the mesh and material.
    if (currentLOD != lodLevel)
    {
      GenerateMesh(ChunkID.Value, lodLevel);
      currentLOD = lodLevel;
    }
  }

  void GenerateMesh(int id, int lodLevel = 1)
  {
    if (meshFilter == null)
    {
      meshFilter = GetComponent<MeshFilter>();
    }

    if (meshCollider == null)
    {
      meshCollider = GetComponent<MeshCollider>();
    }

    if (meshRenderer == null)
    {
      meshRenderer = GetComponent<MeshRenderer>();
    }

    int step = 1 << lodLevel; // lodLevel 0 -> step 1, 1 -> step 2, 2 -> step 4 etc.

    // Integer division truncates: width 70 with step 4 gives 17 quads covering 68 units, leaving
    // the last 2 without geometry.
    int reducedWidth = width / step;
    int reducedHeight = height / step;

    // vertices and triangles based on larger chunks

    Vector3[] vertices = new Vector3[(reducedWidth + 1) * (reducedHeight + 1)];
    int[] triangles = new int[reducedWidth * reducedHeight * 6];
    Vector2[] uvs = new Vector2[vertices.Length];
    for (int i = 0, z = 0; z <= reducedHeight; z++)
    {
      for (int x = 0; x <= reducedWidth; x++)
      {
        // Use full resolution for noise sampling
        float sampleX = (float)(x * step) / width * scale;
        // Offsetting by id*height makes rows continue across chunks. Row 0 of chunk id samples
        // id*scale, which is exactly where chunk id-1's top row sampled, so seams meet.
        float sampleZ = (float)(z * step + id * height) / height * scale;
        float noise = Mathf.PerlinNoise(sampleX, sampleZ) * noiseStrength;

        // Use reduced resolution for vertex position
        vertices[i] = new Vector3(x * step, z * step, noise + verticalOffset);

        uvs[i] = new Vector2((float)(x * step) / width, (float)(z * step) / height);

        i++;
      }
    }

    // build the tris - indexes into the vertices to get the vertices
    int index = 0;
    for (int z = 0; z < reducedHeight; z++)
    {
      for (int x = 0; x < reducedWidth; x++)
      {
        // Adding reducedWidth+1 reaches the vertex directly above in the next row.
        int currentVert = z * (reducedWidth + 1) + x;

        triangles[index++] = currentVert;
        triangles[index++] = currentVert + reducedWidth + 1;
        triangles[index++] = currentVert + 1;

        triangles[index++] = currentVert + 1;
        triangles[index++] = currentVert + reducedWidth + 1;
        triangles[index++] = currentVert + reducedWidth + 2;
      }
    }

    Mesh mesh = new Mesh();
    mesh.vertices = vertices;
    mesh.triangles = triangles;
    mesh.uv = uvs;

    mesh.RecalculateNormals();

    // Unity does not collect meshes and materials, so those of the last build are destroyed here.
    Destroy(meshFilter.sharedMesh);
    Destroy(meshRenderer.sharedMaterial);
    meshFilter.mesh = mesh;
    meshCollider.sharedMesh = mesh;

    // Apply material
    meshRenderer.material = new Material(Shader.Find("Universal Render Pipeline/Lit"))
    {
      color = Color.gray
    };

    // id
    ChunkID.Value = id;

  }


}

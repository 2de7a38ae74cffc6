// Stand-in for the Unity engine's spatial types and built-in components (UnityEngine): vectors,
// quaternions, Mathf with Perlin noise, transforms, meshes, the character controller and rigidbody.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";

        /// <summary>Turns v by the unit quaternion (u, w): v + 2w(u x v) + 2u x (u x v).</summary>
        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Cross(u, v) * 2;
            return v + t * q.w + Cross(u, t);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>As Unity: turns about z, then x, then y, in degrees.</summary>
        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * MathF.PI / 360, s = MathF.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
        }
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.Rotate(q, v);

        /// <summary>The Euler angles in degrees, each in [0, 360), undoing Euler's z-x-y order.</summary>
        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
            Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
        static float Degrees(float radians) => (radians * 180 / MathF.PI % 360 + 360) % 360;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        /// <summary>Gradient noise: each lattice corner has a hashed gradient; the result is about 0 to 1.</summary>
        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)MathF.Floor(x), yi = (int)MathF.Floor(y);
            float fx = x - xi, fy = y - yi, u = Fade(fx), v = Fade(fy);
            float bottom = Lerp(Grad(xi, yi, fx, fy), Grad(xi + 1, yi, fx - 1, fy), u);
            float top = Lerp(Grad(xi, yi + 1, fx, fy - 1), Grad(xi + 1, yi + 1, fx - 1, fy - 1), u);
            // At whole-number x and y every corner term is zero, so the result is exactly 0.5; the
            // gradients differ from Unity's, so values here do not match Unity's noise.
            return (Lerp(bottom, top, v) + 1) / 2;
        }
        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        static float Lerp(float a, float b, float t) => a + (b - a) * t;
        static float Grad(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)ix * 374761393u + (uint)iy * 668265263u;
            h = (h ^ (h >> 13)) * 1274126177u;
            h ^= h >> 16;
            switch (h & 7)
            {
                case 0: return dx + dy;
                case 1: return -dx + dy;
                case 2: return dx - dy;
                case 3: return -dx - dy;
                case 4: return dx;
                case 5: return -dx;
                case 6: return dy;
                default: return -dy;
            }
        }
    }

    /// <summary>Enumerates its children, as in Unity.</summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public Vector3 position
        {
            // No scale is kept: the world position is the parent's position plus its rotation
            // applied to localPosition, where Unity also applies the parents' scale.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public void SetParent(Transform newParent)
        {
            // The local position is kept, so the world position moves with the new parent; Unity's
            // SetParent keeps the world position by default.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class Texture2D : Object { }
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        public Shader shader;
        public Color color;
        public Material(Shader shader) => this.shader = shader;
    }
    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector2[] uv;
        public int vertexCount => vertices.Length;
        /// <summary>Does nothing: nothing here reads normals.</summary>
        public void RecalculateNormals() { }
    }
    /// <summary>
    /// mesh and sharedMesh are one object here, where Unity's mesh getter makes a copy of the
    /// shared mesh the first time it is read.
    /// </summary>
    public class MeshFilter : Component { public Mesh mesh; public Mesh sharedMesh => mesh; }
    public class MeshCollider : Component { public Mesh sharedMesh; }
    /// <summary>Renders nothing: it holds its material.</summary>
    public class MeshRenderer : Component { public Material material; public Material sharedMaterial => material; }
    /// <summary>Renders nothing: only whether it is on.</summary>
    public class Camera : Behaviour { }

    /// <summary>Moves by the delta asked; the ground at y = 0 stops a fall. No other collision.</summary>
    public class CharacterController : Behaviour
    {
        public float height = 2;
        public bool isGrounded { get; private set; }
        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            isGrounded = p.y <= 0;
            if (isGrounded) p.y = 0;
            transform.position = p;
        }
    }

    /// <summary>Mass 1; moves only while no enabled CharacterController moves its object.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void AddForce(Vector3 force) => velocity += force * Time.fixedDeltaTime;
        internal void Step()
        {
            if (GetComponent<CharacterController>() is { enabled: true }) return;
            velocity.y -= 9.81f * Time.fixedDeltaTime;
            var p = position + velocity * Time.fixedDeltaTime;
            if (p.y < 0)
            {
                p.y = 0;
                velocity.y = 0;
            }
            position = p;
        }
    }
}

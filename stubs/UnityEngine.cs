// Stand-in for the engine: only what the mod, the example and the tests call.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static readonly Quaternion identity = new Quaternion { w = 1f };

        /// <summary>
        /// Rotates v: with u = (x, y, z) and t = 2 u × v, the result is v + w t + u × t.
        /// </summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.height = height;
        }
    }

    public class Mesh
    {
    }

    public class Material
    {
        public string name;

        public Material(string name)
        {
            this.name = name;
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Every draw ends here, so that the example can print and the tests read what was drawn.
        /// </summary>
        public static readonly List<KeyValuePair<string, Vector3>> drawn = new List<KeyValuePair<string, Vector3>>();

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
            drawn.Add(new KeyValuePair<string, Vector3>(material.name, position));
        }
    }
}

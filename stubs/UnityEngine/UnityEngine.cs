// Stand-in for the Unity engine: the few UnityEngine types and members that the scripts call.
using System;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public static void print(object message) => Debug.Log(message);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class GameObject
    {
        public Transform transform = new Transform();
    }

    public class Transform
    {
        /// <summary>
        /// These are fields, not Unity's properties, so a member such as position.x can be assigned
        /// here, which Unity rejects.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        // Turns by eulers degrees about the object's own axes, z then x then y, as Unity does.
        public void Rotate(Vector3 eulers)
        {
            const float toRadians = (float)Math.PI / 180f;
            var turned = System.Numerics.Quaternion.Normalize(
                new System.Numerics.Quaternion(rotation.x, rotation.y, rotation.z, rotation.w)
                * System.Numerics.Quaternion.CreateFromYawPitchRoll(eulers.y * toRadians, eulers.x * toRadians, eulers.z * toRadians));
            rotation = new Quaternion(turned.X, turned.Y, turned.Z, turned.W);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public override string ToString() => FormattableString.Invariant($"({x:0.###}, {y:0.###}, {z:0.###})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public override string ToString() => FormattableString.Invariant($"({x:0.###}, {y:0.###}, {z:0.###}, {w:0.###})");
    }

    public struct Rect
    {
        // Nothing is laid out here: the stand-in's GUI has no screen.
        public Rect(float x, float y, float width, float height) { }
    }

    // Unity's immediate GUI: each OnGUI call asks whether a button was clicked and what the field holds.
    // The host sets the input of one OnGUI call here.
    public static class GUI
    {
        public static string clicked;
        public static string typed;

        public static bool Button(Rect position, string text) => text == clicked;

        public static string TextField(Rect position, string text, int maxLength) =>
            typed == null ? text : typed.Substring(0, Math.Min(typed.Length, maxLength));
    }
}

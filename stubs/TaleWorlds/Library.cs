// Stands in for the game's TaleWorlds.Library: plain vector math, a list and the log.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Library
{
    public record struct Vec2(float x, float y)
    {
        public static Vec2 Zero => default;
    }

    public record struct Vec3
    {
        public float x, y, z;

        /// <summary>
        /// The w argument is dropped and no w is kept, while the game's Vec3 stores it as a fourth
        /// field.
        /// </summary>
        public Vec3(float x = 0f, float y = 0f, float z = 0f, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vec3 Zero => default;
        public float X => x;
        public float Y => y;
        public float Z => z;
        public float Length => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vec2 AsVec2 => new Vec2(x, y);

        public Vec3 NormalizedCopy()
        {
            var length = Length;
            return length > 0f ? new Vec3(x / length, y / length, z / length) : this;
        }
        public float Distance(Vec3 v) => (this - v).Length;
        public static float DotProduct(Vec3 a, Vec3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public class MBList<T> : List<T>
    {
    }

    public static class Debug
    {
        public static void Print(string message) => Console.Error.WriteLine(message);
    }
}

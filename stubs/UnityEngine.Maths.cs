// Stand-in for the engine's maths types (Vector3, Quaternion), with real results.
// Rotations are yaw only: creak and the players only turn about the vertical axis.
using System;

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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        //a vector too short to have a direction normalizes to zero
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;

        public void Normalize()
        {
            this = normalized;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (a - b).magnitude;
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal)
        {
            return inDirection - inNormal * (2f * Dot(inNormal, inDirection));
        }

        //angle in degrees between two directions
        public static float Angle(Vector3 from, Vector3 to)
        {
            float cos = Dot(from.normalized, to.normalized);
            return (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, cos))) * 180.0 / Math.PI);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        //equal when closer than float noise
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        //degrees about the vertical axis
        readonly float yaw;

        Quaternion(float yaw)
        {
            this.yaw = yaw;
        }

        public Vector3 eulerAngles => new Vector3(0f, ((yaw % 360f) + 360f) % 360f, 0f);

        public static Quaternion Euler(Vector3 euler)
        {
            // Only the y angle is kept, so x and z are lost; Unity's Euler also turns about x and
            // z.
            return new Quaternion(euler.y);
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            // The height of forward is dropped, so there is no pitch, unlike Unity's LookRotation;
            // a zero vector gives yaw 0.
            return new Quaternion((float)(Math.Atan2(forward.x, forward.z) * 180.0 / Math.PI));
        }

        //turns the shorter way round, t clamped to 0..1
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            float delta = ((b.yaw - a.yaw) % 360f + 540f) % 360f - 180f;
            return new Quaternion(a.yaw + delta * Math.Max(0f, Math.Min(1f, t)));
        }

        //for yaw alone a spherical blend is the same as Lerp
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return Lerp(a, b, t);
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion(-rotation.yaw);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.yaw + b.yaw);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            double rad = rotation.yaw * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad);
            float sin = (float)Math.Sin(rad);
            return new Vector3(point.x * cos + point.z * sin, point.y, point.z * cos - point.x * sin);
        }
    }
}

// Stand-in for the Unity engine's math types (UnityEngine.Vector3, Quaternion, Mathf) with the
// engine's meaning, written for this project from the game's calls; System.Numerics does the work.
using System;
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        internal N.Vector3 V { get { return new N.Vector3(x, y, z); } }

        internal static Vector3 From(N.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public float magnitude { get { return V.Length(); } }
        public float sqrMagnitude { get { return V.LengthSquared(); } }

        public Vector3 normalized
        {
            get { return magnitude > 1e-5f ? this / magnitude : zero; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.V + b.V); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.V - b.V); }
        public static Vector3 operator -(Vector3 a) { return From(-a.V); }
        public static Vector3 operator *(Vector3 a, float d) { return From(a.V * d); }
        public static Vector3 operator /(Vector3 a, float d) { return From(a.V / d); }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return N.Vector3.Dot(a.V, b.V);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return From(N.Vector3.Lerp(a.V, b.V, Mathf.Clamp01(t)));
        }

        /// <summary>Turns a toward b by the fraction t of the angle between them, its length moving from a's to b's.</summary>
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float lengthA = a.magnitude, lengthB = b.magnitude;
            if (lengthA < 1e-5f || lengthB < 1e-5f)
                return Lerp(a, b, t);
            N.Vector3 from = a.V / lengthA, to = b.V / lengthB;
            float angle = MathF.Acos(Math.Clamp(N.Vector3.Dot(from, to), -1f, 1f));
            N.Vector3 axis = N.Vector3.Cross(from, to);
            if (axis.LengthSquared() < 1e-10f)
            {
                if (angle < 1f)
                    return Lerp(a, b, t);
                axis = N.Vector3.Cross(from, Math.Abs(from.X) < 0.9f ? N.Vector3.UnitX : N.Vector3.UnitY);
            }
            N.Quaternion turn = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * t);
            return From(N.Vector3.Transform(from, turn) * (lengthA + (lengthB - lengthA) * t));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        N.Quaternion q;

        public static Quaternion identity { get { return new Quaternion { q = N.Quaternion.Identity }; } }

        /// <summary>Rotates z degrees about z, then x about x, then y about y, as the engine does.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad) };
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        /// <summary>Faces forward with the world's up kept up.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            // A zero forward becomes a zero normalized vector, so Asin(0) and Atan2(0, 0) give
            // Euler(0, 0, 0), the identity, with no message. Unity also returns the identity but
            // logs that the viewing vector is zero.
            return Euler(-MathF.Asin(Math.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg, MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
        }

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, u = this * Vector3.up, r = this * new Vector3(1, 0, 0);
                return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1f, 1f))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
            }
        }

        static float Degrees(float radians)
        {
            return (radians * Mathf.Rad2Deg + 360f) % 360f;
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion { q = N.Quaternion.Inverse(rotation.q) };
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion { q = a.q * b.q };
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            return Vector3.From(N.Vector3.Transform(point.V, rotation.q));
        }

        public override string ToString()
        {
            // This stub prints the rotation as Euler angles in degrees, unlike Unity, whose
            // Quaternion.ToString prints the x, y, z and w components.
            return eulerAngles.ToString();
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }

        /// <summary>Clamps t to 0..1.</summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float InverseLerp(float a, float b, float value)
        {
            return a == b ? 0f : Clamp01((value - a) / (b - a));
        }
    }
}

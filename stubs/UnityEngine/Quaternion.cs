// Stand-in for UnityEngine.Quaternion: rotations with Unity's Euler order (z, then x, then y) and products.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 0.000001f;

        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion AngleAxis(float fAngle, Vector3 axis)
        {
            axis = axis.normalized;
            if (axis == Vector3.zero)
                return identity;
            double dHalf = fAngle * Mathf.Deg2Rad * 0.5;
            float fSin = (float)Math.Sin(dHalf);
            return new Quaternion(axis.x * fSin, axis.y * fSin, axis.z * fSin, (float)Math.Cos(dHalf));
        }

        // Unity turns around z first, then x, then y (all in world axes).
        public static Quaternion Euler(float fX, float fY, float fZ)
        {
            return AngleAxis(fY, Vector3.up) * AngleAxis(fX, Vector3.right) * AngleAxis(fZ, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        // Angles in [0, 360), as Unity reports them.
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = normalized;
                float fSinX = 2f * (q.w * q.x - q.y * q.z);
                float fX, fY, fZ;
                if (Math.Abs(fSinX) > 0.99999f)
                {
                    // Looking straight up or down: z folds into y.
                    fX = Math.Sign(fSinX) * 90f;
                    fY = (float)Math.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z)) * Mathf.Rad2Deg;
                    fZ = 0f;
                }
                else
                {
                    fX = (float)Math.Asin(fSinX) * Mathf.Rad2Deg;
                    fY = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y)) * Mathf.Rad2Deg;
                    fZ = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z)) * Mathf.Rad2Deg;
                }
                return new Vector3(Wrap360(fX), Wrap360(fY), Wrap360(fZ));
            }
            set { this = Euler(value); }
        }

        static float Wrap360(float fAngle)
        {
            fAngle %= 360f;
            if (fAngle <= 0f)
                fAngle += 360f;
            // Rounding can leave 359.99998 for what is really 0 (and -0 must not print as "-0.00").
            return fAngle > 360f - 0.0001f ? 0f : fAngle;
        }

        // A zero quaternion (new Quaternion()) has no rotation in it; like Unity, it becomes identity.
        public Quaternion normalized
        {
            get
            {
                float fMag = (float)Math.Sqrt(Dot(this, this));
                return fMag < Mathf.Epsilon ? identity : new Quaternion(x / fMag, y / fMag, z / fMag, w / fMag);
            }
        }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        public static Quaternion Inverse(Quaternion q)
        {
            float fSqr = Dot(q, q);
            if (fSqr < Mathf.Epsilon)
                return q;
            return new Quaternion(-q.x / fSqr, -q.y / fSqr, -q.z / fSqr, q.w / fSqr);
        }

        /// <summary>
        /// A zero forward gives identity here silently; Unity also returns identity but logs that
        /// the look rotation viewing vector is zero.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 vect3Fwd = forward.normalized;
            if (vect3Fwd == Vector3.zero)
                return identity;
            Vector3 vect3Right = Vector3.Cross(upwards, vect3Fwd).normalized;
            if (vect3Right == Vector3.zero)
            {
                // Up parallel to forward: any right-angle axis will do.
                vect3Right = Vector3.Cross(Math.Abs(vect3Fwd.z) < 0.9f ? Vector3.forward : Vector3.right, vect3Fwd).normalized;
            }
            Vector3 vect3Up = Vector3.Cross(vect3Fwd, vect3Right);
            return FromBasis(vect3Right, vect3Up, vect3Fwd);
        }

        public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

        static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
            float fTrace = m00 + m11 + m22;
            float s;
            if (fTrace > 0f)
            {
                s = (float)Math.Sqrt(fTrace + 1f) * 2f;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
        }

        // a * b applies b first, then a.
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 vect3Q = new Vector3(q.x, q.y, q.z);
            Vector3 vect3T = 2f * Vector3.Cross(vect3Q, v);
            return v + q.w * vect3T + Vector3.Cross(vect3Q, vect3T);
        }

        public static bool operator ==(Quaternion a, Quaternion b) { return Dot(a, b) > 1f - kEpsilon; }
        public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

        public bool Equals(Quaternion other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
        public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }
}

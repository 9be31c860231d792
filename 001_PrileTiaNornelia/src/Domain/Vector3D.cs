/*
 * Three-component float vector used in battle messages, for example as the spawn position in
 * BattleSpawnRequestMsg. Unit, ScalarProject and Project build on Length, LengthSquare and Dot.
 * Each of them checks for a zero length before dividing, so a zero input yields Zero or 0 instead
 * of infinities. Equality compares each component exactly, and GetHashCode combines the same three
 * fields.
 */
using System;

namespace PrileTia.Nornelia.Domain
{
    /// <summary>
    /// A struct with plain fields: copied and compared by value, fields passed by ref to BinSerializer.
    /// </summary>
    public struct Vector3D : IEquatable<Vector3D>
    {
        /// <summary>
        /// Unit and Project return this when the input has no length.
        /// </summary>
        public static readonly Vector3D Zero = new Vector3D(0f, 0f, 0f);

        public float X;
        public float Y;
        public float Z;

        public Vector3D(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3D(Vector3D copy) : this(copy.X, copy.Y, copy.Z)
        {
        }

        /// <summary>
        /// Skips the square root, so (3,0,4) gives 25; Project divides by this value directly.
        /// </summary>
        public float LengthSquare { get { return X * X + Y * Y + Z * Z; } }

        /// <summary>
        /// Math.Sqrt works in double, and the result is narrowed back to float, so (3,0,4) gives 5.
        /// </summary>
        public float Length { get { return (float)Math.Sqrt(LengthSquare); } }

        /// <summary>
        /// The vector scaled to length 1; a zero vector stays zero.
        /// </summary>
        public Vector3D Unit()
        {
            // (3,0,4) has length 5 and becomes (0.6,0,0.8).
            float length = Length;
            return length > 0f ? this / length : Zero;
        }

        /// <summary>
        /// Length of this vector along the given one: a·b / |b|.
        /// </summary>
        public float ScalarProject(Vector3D onto)
        {
            float length = onto.Length;
            // (2,3,0) onto (4,0,0): the dot product 8 divided by length 4 gives 2. A zero target
            // gives 0.
            return length > 0f ? Dot(this, onto) / length : 0f;
        }

        /// <summary>
        /// This vector projected onto the given one: (a·b / |b|²) b.
        /// </summary>
        public Vector3D Project(Vector3D onto)
        {
            float lengthSquare = onto.LengthSquare;
            // (2,3,0) onto (4,0,0): 8 / 16 = 0.5, and (4,0,0) times 0.5 gives (2,0,0). Dividing by
            // the squared length avoids a square root.
            return lengthSquare > 0f ? onto * (Dot(this, onto) / lengthSquare) : Zero;
        }

        public static float Dot(Vector3D a, Vector3D b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public static Vector3D CrossProduct(Vector3D a, Vector3D b)
        {
            // (1,0,0) x (0,1,0) gives (0,0,1); swapping a and b flips the sign of the result.
            return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3D operator +(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector3D operator -(Vector3D a, Vector3D b)
        {
            return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3D operator *(Vector3D a, float f)
        {
            return new Vector3D(a.X * f, a.Y * f, a.Z * f);
        }

        public static Vector3D operator /(Vector3D a, float f)
        {
            // This operator has no zero check, so dividing by 0 follows float rules and gives
            // infinities or NaN. That is why Unit tests the length first.
            return new Vector3D(a.X / f, a.Y / f, a.Z / f);
        }

        public static bool operator ==(Vector3D a, Vector3D b)
        {
            // Exact float comparison with no tolerance, so vectors that differ only by rounding
            // compare unequal.
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3D a, Vector3D b)
        {
            return !(a == b);
        }

        public bool Equals(Vector3D other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // The type test returns false for null and for boxed values of any other type.
            return obj is Vector3D && this == (Vector3D)obj;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields that == compares.
            return HashCode.Combine(X, Y, Z);
        }
    }
}

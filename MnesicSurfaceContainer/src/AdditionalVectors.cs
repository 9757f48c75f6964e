/*
 * Defines three small value-type vectors: Vector2D holds integer steps (Card, Ord) plus the
 * whole-degree angles they map to, and ToVector3 turns those angles into a unit Vector3Float
 * direction. Vector3Short and Vector3Float give component-wise add, subtract and scalar scaling,
 * each returning a new value; Vector3Float adds magnitude, dot, cross and normalization. The ==
 * and != operators go through each type's typed Equals, which compares fields directly.
 */
using System;

namespace MnesicSurfaceContainer
{
    [Serializable]
    public struct Vector2D : IEquatable<Vector2D>
    {
        /// <summary>
        /// Card and Ord are the step counts; equality and hashing use only these two fields.
        /// </summary>
        public Int16 Card, Ord;
        public Int16 Phi, Theta;

        public Vector2D(Int16 iCard, Int16 iOrd, byte AnglesGranularity)
        {
            Card = iCard;
            Ord = iOrd;

            // Each step is 360 / AnglesGranularity degrees, rounded to a whole degree: with
            // granularity 8 and Card 3, Phi is 135.
            Phi = (Int16)Math.Round(360.0f / AnglesGranularity * Card);
            Theta = (Int16)Math.Round(360.0f / AnglesGranularity * Ord);

            // Wraps by subtracting 360 once: Card 8 of 8 gives 360 and becomes 0, and Card 9 gives
            // 405 and becomes 45, while a raw angle of 720 or more stays at 360 or above.
            if (Phi >= 360) Phi -= 360;
            if (Theta >= 360) Theta -= 360;
        }

        /// <summary>
        /// Treats Phi as the angle from the Z axis and Theta as the angle around it, giving
        /// (sinPhi·cosTheta, sinPhi·sinTheta, cosPhi): Phi 90 with Theta 0 gives (1, 0, 0), and Phi
        /// 0 gives (0, 0, 1).
        /// </summary>
        public Vector3Float ToVector3()
        {
            var phiRadians = Phi * Math.PI / 180.0;
            var thetaRadians = Theta * Math.PI / 180.0;
            // The local z holds sin(Phi) and x holds cos(Phi), so x ends up as the Z component.
            var z = Math.Sin(phiRadians);
            var x = Math.Cos(phiRadians);
            var sinTheta = Math.Sin(thetaRadians);
            var cosTheta = Math.Cos(thetaRadians);
            return new Vector3Float((float)(z * cosTheta), (float)(z * sinTheta), (float)x);
        }

        #region == Meat ==

        /// <summary>
        /// Phi and Theta are not compared, so values with equal steps built with different
        /// granularities are equal.
        /// </summary>
        public bool Equals(Vector2D Other)
        {
            return Card.Equals(Other.Card) && Ord.Equals(Other.Ord);
        }

        public override bool Equals(Object Other)
        {
            return false;
        }

        /// <summary>
        /// Built from Card and Ord alone, as Equals is.
        /// </summary>
        public override int GetHashCode()
        {
            // Card is sign-extended to int before the XOR, so a negative Card also sets the upper
            // bits; Card 1 with Ord 2 gives 1 ^ 131072 = 131073.
            return Card ^ (Ord << 16);
        }

        public static bool operator ==(Vector2D Left, Vector2D Right)
        {
            return Left.Equals(Right);
        }

        public static bool operator !=(Vector2D Left, Vector2D Right)
        {
            return !Left.Equals(Right);
        }

        #endregion
    }

    [Serializable]
    public struct Vector3Short : IEquatable<Vector3Short>
    {
        public Int16 X, Y, Z;

        #region == Operators w/ other Vector3 ==

        public Vector3Short(Int16 iX, Int16 iY, Int16 iZ)
        {
            X = iX; Y = iY; Z = iZ;
        }

        public Vector3Short Add(Vector3Short Other)
        {
            // Sums are computed as int and cast back to Int16, which wraps in an unchecked
            // context: 30000 + 10000 becomes -25536.
            return new Vector3Short((Int16)(X + Other.X), (Int16)(Y + Other.Y), (Int16)(Z + Other.Z));
        }

        public Vector3Short Subtract(Vector3Short Other)
        {
            return new Vector3Short((Int16)(X - Other.X), (Int16)(Y - Other.Y), (Int16)(Z - Other.Z));
        }

        #endregion

        #region == Operators w/ scalars ==

        public Vector3Short Mult(float Multiplier)
        {
            // The cast truncates each float product toward zero: X 5 times 0.5 gives 2, and X -5
            // gives -2.
            return new Vector3Short((Int16)(X * Multiplier), (Int16)(Y * Multiplier), (Int16)(Z * Multiplier));
        }

        #endregion

        #region == Comparison ==

        public bool Equals(Vector3Short Other)
        {
            return X == Other.X && Y == Other.Y && Z == Other.Z;
        }

        public override bool Equals(Object Other)
        {
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(Vector3Short Left, Vector3Short Right)
        {
            return Left.Equals(Right);
        }

        public static bool operator !=(Vector3Short Left, Vector3Short Right)
        {
            return !Left.Equals(Right);
        }

        #endregion
    }

    public struct Vector3Float : IEquatable<Vector3Float>
    {
        public float X, Y, Z;

        #region == Constructor ==

        public Vector3Float(float iX, float iY, float iZ)
        {
            X = iX; Y = iY; Z = iZ;
        }

        #endregion

        #region == Basic operators ==

        public Vector3Float CloneMe()
        {
            return new Vector3Float(X, Y, Z);
        }


        public float Mag()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }


        public float Dot(Vector3Float Other)
        {
            return X * Other.X + Y * Other.Y + Z * Other.Z;
        }

        /// <summary>
        /// Right-handed cross product: (1, 0, 0) crossed with (0, 1, 0) gives (0, 0, 1).
        /// </summary>
        public Vector3Float Cross(Vector3Float Other)
        {
            float iX = Y * Other.Z - Z * Other.Y;
            float iY = Z * Other.X - X * Other.Z;
            float iZ = X * Other.Y - Y * Other.X;
            return new Vector3Float(iX, iY, iZ);
        }


        /// <summary>
        /// For a zero vector the magnitude is 0, so every component becomes NaN.
        /// </summary>
        public Vector3Float Normalized()
        {
            float Mag = this.Mag();
            return new Vector3Float(X / Mag, Y / Mag, Z / Mag);
        }

        #endregion

        #region == Operators w/ other Vector3 ==

        public Vector3Float Add(Vector3Float Other)
        {
            return new Vector3Float(X + Other.X, Y + Other.Y, Z + Other.Z);
        }

        public Vector3Float Subtract(Vector3Float Other)
        {
            return new Vector3Float(X - Other.X, Y - Other.Y, Z - Other.Z);
        }

        #endregion

        #region == Operators w/ scalars ==

        public Vector3Float Mult(float Multiplier)
        {
            return new Vector3Float(X * Multiplier, Y * Multiplier, Z * Multiplier);
        }

        #endregion

        #region == False operators ==

        public bool Equals(Vector3Float Other)
        {
            // Exact float comparison: any NaN component makes it false, while 0 and -0 match.
            return X == Other.X && Y == Other.Y && Z == Other.Z;
        }

        public override bool Equals(Object Other)
        {
            throw new Exception("comparisons with objects is not allowed");
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(Vector3Float Left, Vector3Float Right)
        {
            return Left.Equals(Right);
        }

        public static bool operator !=(Vector3Float Left, Vector3Float Right)
        {
            return !Left.Equals(Right);
        }

        #endregion
    }
}

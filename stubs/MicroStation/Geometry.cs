// Part of the MicroStation stand-in: the geometry value types of Bentley.GeometryNET that the add-in uses.
using System;

namespace Bentley.GeometryNET
{
    public struct DPoint2d
    {
        public double X;
        public double Y;

        public DPoint2d(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct DPoint3d
    {
        public double X;
        public double Y;
        public double Z;

        public DPoint3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public DPoint3d(double x, double y) : this(x, y, 0)
        {
        }

        public DPoint3d(DPoint3d source) : this(source.X, source.Y, source.Z)
        {
        }
    }

    public struct DVector3d
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// A range is empty when its low corner lies above its high corner on either axis.
    /// </summary>
    public struct DRange2d
    {
        public DPoint2d Low;
        public DPoint2d High;

        public double XSize { get { return High.X - Low.X; } }

        public double YSize { get { return High.Y - Low.Y; } }

        public bool IsEmpty()
        {
            return Low.X > High.X || Low.Y > High.Y;
        }

        public static DRange2d FromUnion(DRange2d a, DRange2d b)
        {
            if (a.IsEmpty())
                return b;
            if (b.IsEmpty())
                return a;
            return new DRange2d
            {
                Low = new DPoint2d(Math.Min(a.Low.X, b.Low.X), Math.Min(a.Low.Y, b.Low.Y)),
                High = new DPoint2d(Math.Max(a.High.X, b.High.X), Math.Max(a.High.Y, b.High.Y))
            };
        }

        public static DRange2d FromIntersection(DRange2d a, DRange2d b)
        {
            return new DRange2d
            {
                Low = new DPoint2d(Math.Max(a.Low.X, b.Low.X), Math.Max(a.Low.Y, b.Low.Y)),
                High = new DPoint2d(Math.Min(a.High.X, b.High.X), Math.Min(a.High.Y, b.High.Y))
            };
        }
    }

    public struct Angle
    {
        internal double Radians;

        public static Angle FromDegrees(double degrees)
        {
            return new Angle { Radians = DegreesToRadians(degrees) };
        }

        public static Angle FromRadians(double radians)
        {
            return new Angle { Radians = radians };
        }

        public static double DegreesToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }
    }

    /// <summary>
    /// A 3x3 matrix by rows.
    /// </summary>
    public struct DMatrix3d
    {
        internal double Xx, Xy, Xz, Yx, Yy, Yz, Zx, Zy, Zz;

        public static DMatrix3d XYRotation(Angle angle)
        {
            double c = Math.Cos(angle.Radians), s = Math.Sin(angle.Radians);
            return new DMatrix3d { Xx = c, Xy = -s, Yx = s, Yy = c, Zz = 1 };
        }

        /// <summary>
        /// The angle in degrees of the rotation about Z that the matrix holds.
        /// </summary>
        internal double XYDegrees
        {
            get { return Angle.RadiansToDegrees(Math.Atan2(Yx, Xx)); }
        }
    }

    /// <summary>
    /// An affine transform: a 3x3 matrix by rows and a translation.
    /// </summary>
    public struct DTransform3d
    {
        internal double Qxx, Qxy, Qxz, Tx, Qyx, Qyy, Qyz, Ty, Qzx, Qzy, Qzz, Tz;

        public DTransform3d(double qxx, double qxy, double qxz, double tx, double qyx, double qyy, double qyz, double ty,
            double qzx, double qzy, double qzz, double tz)
        {
            Qxx = qxx; Qxy = qxy; Qxz = qxz; Tx = tx;
            Qyx = qyx; Qyy = qyy; Qyz = qyz; Ty = ty;
            Qzx = qzx; Qzy = qzy; Qzz = qzz; Tz = tz;
        }

        /// <summary>
        /// The inverse is the inverse matrix (adjugate over determinant) with the translation
        /// taken back through it; a singular matrix has none.
        /// </summary>
        public bool TryInvert(out DTransform3d inverse)
        {
            double det = Qxx * (Qyy * Qzz - Qyz * Qzy) - Qxy * (Qyx * Qzz - Qyz * Qzx) + Qxz * (Qyx * Qzy - Qyy * Qzx);
            if (det == 0)
            {
                inverse = this;
                return false;
            }
            double ixx = (Qyy * Qzz - Qyz * Qzy) / det, ixy = (Qxz * Qzy - Qxy * Qzz) / det, ixz = (Qxy * Qyz - Qxz * Qyy) / det;
            double iyx = (Qyz * Qzx - Qyx * Qzz) / det, iyy = (Qxx * Qzz - Qxz * Qzx) / det, iyz = (Qxz * Qyx - Qxx * Qyz) / det;
            double izx = (Qyx * Qzy - Qyy * Qzx) / det, izy = (Qxy * Qzx - Qxx * Qzy) / det, izz = (Qxx * Qyy - Qxy * Qyx) / det;
            inverse = new DTransform3d(
                ixx, ixy, ixz, -(ixx * Tx + ixy * Ty + ixz * Tz),
                iyx, iyy, iyz, -(iyx * Tx + iyy * Ty + iyz * Tz),
                izx, izy, izz, -(izx * Tx + izy * Ty + izz * Tz));
            return true;
        }

        internal DPoint3d Multiply(DPoint3d p)
        {
            return new DPoint3d(
                Qxx * p.X + Qxy * p.Y + Qxz * p.Z + Tx,
                Qyx * p.X + Qyy * p.Y + Qyz * p.Z + Ty,
                Qzx * p.X + Qzy * p.Y + Qzz * p.Z + Tz);
        }
    }
}

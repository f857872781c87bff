// Stand-in for RhinoCommon (Rhino's SDK): the value types of Rhino.Geometry that the plug-ins call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d point, Vector3d vector) => new Point3d(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", X, Y, Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool IsTiny() => Math.Abs(X) <= RhinoMath.ZeroTolerance && Math.Abs(Y) <= RhinoMath.ZeroTolerance && Math.Abs(Z) <= RhinoMath.ZeroTolerance;

        public bool Unitize()
        {
            double length = Length;
            if (!(length > 0))
                return false;
            this = this / length;
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator *(double t, Vector3d v) => v * t;
        public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.X / t, v.Y / t, v.Z / t);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3d other && this == other;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", X, Y, Z);
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
            : this()
        {
            Vector3d z = Vector3d.CrossProduct(xDirection, yDirection);
            xDirection.Unitize();
            z.Unitize();
            Origin = origin;
            XAxis = xDirection;
            ZAxis = z;
            YAxis = Vector3d.CrossProduct(z, xDirection);
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane Unset => new Plane { Origin = Point3d.Unset };

        public bool IsValid
        {
            get
            {
                double tolerance = RhinoMath.SqrtEpsilon;
                return Origin.IsValid
                    && Math.Abs(XAxis.Length - 1) <= tolerance && Math.Abs(YAxis.Length - 1) <= tolerance && Math.Abs(ZAxis.Length - 1) <= tolerance
                    && Math.Abs(XAxis * YAxis) <= tolerance && Math.Abs(YAxis * ZAxis) <= tolerance && Math.Abs(ZAxis * XAxis) <= tolerance;
            }
        }

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public bool Transform(Transform xform)
        {
            Point3d origin = xform * Origin;
            Plane plane = new Plane(origin, xform * (Origin + XAxis) - origin, xform * (Origin + YAxis) - origin);
            if (!plane.IsValid)
                return false;
            this = plane;
            return true;
        }

        public override string ToString() => "O(" + Origin + ") Z(" + ZAxis + ")";
    }

    public struct Transform
    {
        // Row-major 4x4 matrix.
        private readonly double[] m;

        private Transform(double[] values)
        {
            m = values;
        }

        /// <summary>
        /// The indexer is read-only in this stub, while RhinoCommon's Transform indexer can also
        /// set an entry; a default Transform has no array, so every entry reads as 0, matching
        /// RhinoCommon's zero matrix.
        /// </summary>
        public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];

        public static Transform Identity => Linear((i, j) => i == j ? 1 : 0, Point3d.Origin, Vector3d.Zero);

        public static Transform Translation(Vector3d motion) => Linear((i, j) => i == j ? 1 : 0, Point3d.Origin, motion);

        public static Transform Scale(Point3d anchor, double scaleFactor) => Linear((i, j) => i == j ? scaleFactor : 0, anchor, Vector3d.Zero);

        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            Vector3d k = rotationAxis;
            k.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
            double[] cross = { 0, -k.Z, k.Y, k.Z, 0, -k.X, -k.Y, k.X, 0 };
            return Linear((i, j) => (i == j ? c : 0) + (1 - c) * Component(k, i) * Component(k, j) + s * cross[i * 3 + j], rotationCenter, Vector3d.Zero);
        }

        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            return Linear(
                (i, j) => Component(plane1.XAxis, i) * Component(plane0.XAxis, j) + Component(plane1.YAxis, i) * Component(plane0.YAxis, j) + Component(plane1.ZAxis, i) * Component(plane0.ZAxis, j),
                plane0.Origin,
                plane1.Origin - plane0.Origin);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            double[] values = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        values[i * 4 + j] += a[i, k] * b[k, j];
            return new Transform(values);
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            // This divides by w directly, so a point that maps to w = 0 comes back with infinite
            // or NaN coordinates, whereas RhinoCommon only inverts w when it is not zero.
            double w = t[3, 0] * p.X + t[3, 1] * p.Y + t[3, 2] * p.Z + t[3, 3];
            return new Point3d(
                (t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3]) / w,
                (t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3]) / w,
                (t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]) / w);
        }

        // p -> linear(p - fixedPoint) + fixedPoint + shift
        private static Transform Linear(Func<int, int, double> linear, Point3d fixedPoint, Vector3d shift)
        {
            double[] values = new double[16];
            for (int i = 0; i < 3; i++)
            {
                double moved = Component(fixedPoint - Point3d.Origin, i) + Component(shift, i);
                for (int j = 0; j < 3; j++)
                {
                    values[i * 4 + j] = linear(i, j);
                    moved -= linear(i, j) * Component(fixedPoint - Point3d.Origin, j);
                }
                values[i * 4 + 3] = moved;
            }
            values[15] = 1;
            return new Transform(values);
        }

        private static double Component(Vector3d v, int index) => index == 0 ? v.X : index == 1 ? v.Y : v.Z;
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max)
            : this()
        {
            Min = min;
            Max = max;
        }

        public BoundingBox(IEnumerable<Point3d> points)
            : this()
        {
            this = Empty;
            foreach (Point3d point in points)
                Union(new BoundingBox(point, point));
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => new Point3d(0.5 * (Min.X + Max.X), 0.5 * (Min.Y + Max.Y), 0.5 * (Min.Z + Max.Z));

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
                return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        public void Inflate(double amount)
        {
            Min = new Point3d(Min.X - amount, Min.Y - amount, Min.Z - amount);
            Max = new Point3d(Max.X + amount, Max.Y + amount, Max.Z + amount);
        }
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
            : this()
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; set; }
        public double T1 { get; set; }

        public double ParameterAt(double normalizedParameter) => T0 + (T1 - T0) * normalizedParameter;
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
            : this()
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
    }

    public struct Box
    {
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
            : this()
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }

        // Bottom corners counter-clockwise, then the top ones above them.
        public Point3d[] GetCorners()
        {
            Point3d[] corners = new Point3d[8];
            double[] xs = { X.T0, X.T1, X.T1, X.T0 };
            double[] ys = { Y.T0, Y.T0, Y.T1, Y.T1 };
            for (int i = 0; i < 8; i++)
                corners[i] = Plane.PointAt(xs[i % 4], ys[i % 4]) + Plane.ZAxis * (i < 4 ? Z.T0 : Z.T1);
            return corners;
        }
    }

    /// <summary>
    /// These four structs are empty here and carry no data, while RhinoCommon's versions have
    /// members, such as a component index's type and index or a circle's plane and radius.
    /// </summary>
    public struct ComponentIndex
    {
    }

    public struct Circle
    {
    }

    public struct Arc
    {
    }

    public struct Rectangle3d
    {
    }
}

// Stand-in for RhinoCommon (Rhino's SDK): the geometry classes the plug-ins call.
// Every kind is held as points (a polyline, a parallelogram patch, or planar faces over vertices),
// so that transforms, morphs, bounding boxes, closest points and inside tests are computed from them.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Runtime;

namespace Rhino.Geometry
{
    public abstract class GeometryBase : CommonObject
    {
        internal List<Point3d> points = new List<Point3d>();
        internal List<int[]> faces = new List<int[]>();

        public override bool IsValid => points.Count > 0 && points.TrueForAll(p => p.IsValid);

        public GeometryBase Duplicate()
        {
            GeometryBase copy = (GeometryBase)MemberwiseClone();
            copy.points = new List<Point3d>(points);
            copy.faces = new List<int[]>(faces);
            return copy;
        }

        public bool Transform(Transform xform)
        {
            Map(p => xform * p);
            return true;
        }

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(points);

        internal void Map(Func<Point3d, Point3d> map)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = map(points[i]);
        }
    }

    public class Point : GeometryBase
    {
        public Point(Point3d location)
        {
            points.Add(location);
        }

        public Point3d Location => points[0];
    }

    /// <summary>A polyline through its points; parameter t runs from point i at i to point i + 1 at i + 1.</summary>
    public class Curve : GeometryBase
    {
        internal Curve(params Point3d[] vertices)
        {
            points.AddRange(vertices);
        }

        /// <summary>
        /// A curve whose ends meet counts as invalid here, so closed polylines fail, unlike Rhino.
        /// </summary>
        public override bool IsValid => base.IsValid && points.Count > 1 && points[0].DistanceTo(points[points.Count - 1]) > 0;

        /// <summary>
        /// The domain runs from 0 to the point count minus one, so a LineCurve from (0, 0, 0) to
        /// (2, 0, 0) has domain [0, 1] here, whereas Rhino gives a line curve the domain [0,
        /// length], that is [0, 2].
        /// </summary>
        public Interval Domain => new Interval(0, points.Count - 1);

        public Point3d PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(points.Count - 2, (int)Math.Floor(t)));
            return points[i] + (points[i + 1] - points[i]) * (t - i);
        }

        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = 0;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Vector3d segment = points[i + 1] - points[i];
                double s = Clamp01((testPoint - points[i]) * segment / (segment * segment));
                double distance = testPoint.DistanceTo(points[i] + segment * s);
                if (distance < best)
                {
                    best = distance;
                    t = i + s;
                }
            }
            return best < double.MaxValue;
        }

        public bool ClosestPoints(Curve otherCurve, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
        {
            pointOnThisCurve = pointOnOtherCurve = Point3d.Unset;
            double best = double.MaxValue;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                for (int j = 0; j + 1 < otherCurve.points.Count; j++)
                {
                    Vector3d d1 = points[i + 1] - points[i], d2 = otherCurve.points[j + 1] - otherCurve.points[j], r = points[i] - otherCurve.points[j];
                    double a = d1 * d1, b = d1 * d2, c = d1 * r, e = d2 * d2, f = d2 * r, denominator = a * e - b * b;
                    double s = denominator > 0 ? Clamp01((b * f - c * e) / denominator) : 0;
                    double u = (b * s + f) / e;
                    if (u < 0 || u > 1)
                    {
                        u = Clamp01(u);
                        s = Clamp01((b * u - c) / a);
                    }
                    Point3d onThis = points[i] + d1 * s, onOther = otherCurve.points[j] + d2 * u;
                    if (onThis.DistanceTo(onOther) < best)
                    {
                        best = onThis.DistanceTo(onOther);
                        pointOnThisCurve = onThis;
                        pointOnOtherCurve = onOther;
                    }
                }
            }
            return best < double.MaxValue;
        }

        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            Interval domain = Domain;
            // Parameters are spaced evenly in the domain, so on a polyline with unequal segments
            // the pieces differ in length, unlike Rhino, which divides by equal arc length.
            return Enumerable.Range(includeEnds ? 0 : 1, includeEnds ? segmentCount + 1 : segmentCount - 1)
                .Select(i => domain.ParameterAt(i / (double)segmentCount))
                .ToArray();
        }

        public Curve DuplicateCurve() => (Curve)Duplicate();

        internal static double Clamp01(double value) => Math.Max(0, Math.Min(1, value));
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to)
            : base(from, to)
        {
        }
    }

    /// <summary>A parallelogram patch: points 0, 1, 2, 3 at (u, v) = (0, 0), (1, 0), (1, 1), (0, 1).</summary>
    public class Surface : GeometryBase
    {
        internal Surface()
        {
        }

        /// <summary>
        /// PointAt and ClosestPoint use u and v from 0 to 1 across the patch; Rhino uses the
        /// surface's own domain, which for a PlaneSurface is its x and y extents.
        /// </summary>
        public Point3d PointAt(double u, double v) => points[0] + (points[1] - points[0]) * u + (points[3] - points[0]) * v;

        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Vector3d eu = points[1] - points[0], ev = points[3] - points[0], w = testPoint - points[0];
            double a = eu * eu, b = eu * ev, c = ev * ev, d = w * eu, e = w * ev, determinant = a * c - b * b;
            u = Curve.Clamp01((c * d - b * e) / determinant);
            v = Curve.Clamp01((a * e - b * d) / determinant);
            return determinant > 0;
        }

        public Brep ToBrep()
        {
            Brep brep = new Brep();
            brep.points.AddRange(points);
            brep.faces.Add(new[] { 0, 1, 2, 3 });
            return brep;
        }
    }

    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            points.Add(plane.PointAt(xExtents.T0, yExtents.T0));
            points.Add(plane.PointAt(xExtents.T1, yExtents.T0));
            points.Add(plane.PointAt(xExtents.T1, yExtents.T1));
            points.Add(plane.PointAt(xExtents.T0, yExtents.T1));
        }
    }

    public class Extrusion : Surface
    {
        private Extrusion()
        {
        }
    }

    /// <summary>A boundary representation held as planar faces over shared vertices.</summary>
    public class Brep : GeometryBase
    {
        private static readonly int[][] BoxFaces =
        {
            new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 },
            new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 }
        };

        public override bool IsValid => base.IsValid && faces.Count > 0;

        public bool IsSolid => Facets.IsClosed(this);

        public static Brep CreateFromBox(Box box)
        {
            Brep brep = new Brep();
            brep.points.AddRange(box.GetCorners());
            brep.faces.AddRange(BoxFaces);
            return brep;
        }

        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => Facets.IsInside(this, point, tolerance, strictlyIn);

        public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
        {
            // The component index stays empty and s and t stay 0, unlike Rhino, which reports the
            // nearest face and its surface parameters.
            ci = new ComponentIndex();
            s = t = 0;
            closestPoint = Facets.ClosestPoint(this, testPoint, out normal);
            return closestPoint.IsValid && closestPoint.DistanceTo(testPoint) <= maximumDistance;
        }

        public Brep DuplicateBrep() => (Brep)Duplicate();
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices => new MeshVertexList(this);

        public MeshFaceList Faces => new MeshFaceList(this);

        public override bool IsValid => base.IsValid && faces.Count > 0;

        public bool IsClosed => Facets.IsClosed(this);

        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => Facets.IsInside(this, point, tolerance, strictlyIn);

        public Point3d ClosestPoint(Point3d testPoint) => Facets.ClosestPoint(this, testPoint, out _);

        public Mesh DuplicateMesh() => (Mesh)Duplicate();
    }

    public class MeshVertexList
    {
        private readonly Mesh mesh;

        internal MeshVertexList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.points.Count;

        public int Add(double x, double y, double z)
        {
            mesh.points.Add(new Point3d(x, y, z));
            return mesh.points.Count - 1;
        }
    }

    public class MeshFaceList
    {
        private readonly Mesh mesh;

        internal MeshFaceList(Mesh mesh)
        {
            this.mesh = mesh;
        }

        public int Count => mesh.faces.Count;

        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new[] { vertex1, vertex2, vertex3 });

        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new[] { vertex1, vertex2, vertex3, vertex4 });

        private int AddFace(int[] face)
        {
            mesh.faces.Add(face);
            return mesh.faces.Count - 1;
        }
    }

    public abstract class SpaceMorph
    {
        public abstract Point3d MorphPoint(Point3d point);

        public bool Morph(GeometryBase geometry)
        {
            geometry.Map(MorphPoint);
            return true;
        }
    }

    /// <summary>Closest point, closedness and inside tests over the planar faces of a Brep or Mesh.</summary>
    internal static class Facets
    {
        // A ray direction along no edge, face or face diagonal of an axis-aligned box.
        private static readonly Vector3d RayDirection = new Vector3d(0.5773, 0.5779, 0.5786);

        public static bool IsClosed(GeometryBase geometry)
        {
            Dictionary<(int, int), int> edges = new Dictionary<(int, int), int>();
            foreach (int[] face in geometry.faces)
            {
                for (int i = 0; i < face.Length; i++)
                {
                    int a = face[i], b = face[(i + 1) % face.Length];
                    (int, int) edge = (Math.Min(a, b), Math.Max(a, b));
                    edges[edge] = edges.TryGetValue(edge, out int uses) ? uses + 1 : 1;
                }
            }
            return edges.Count > 0 && edges.Values.All(uses => uses == 2);
        }

        public static bool IsInside(GeometryBase geometry, Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsClosed(geometry))
                return false;
            if (ClosestPoint(geometry, point, out _).DistanceTo(point) <= tolerance)
                return !strictlyIn;
            return Triangles(geometry).Count(triangle => RayHits(point, triangle)) % 2 == 1;
        }

        public static Point3d ClosestPoint(GeometryBase geometry, Point3d testPoint, out Vector3d normal)
        {
            Point3d best = Point3d.Unset;
            normal = Vector3d.Zero;
            foreach (Point3d[] triangle in Triangles(geometry))
            {
                Point3d candidate = ClosestOnTriangle(testPoint, triangle[0], triangle[1], triangle[2]);
                if (!best.IsValid || candidate.DistanceTo(testPoint) < best.DistanceTo(testPoint))
                {
                    best = candidate;
                    normal = Vector3d.CrossProduct(triangle[1] - triangle[0], triangle[2] - triangle[0]);
                    normal.Unitize();
                }
            }
            return best;
        }

        private static IEnumerable<Point3d[]> Triangles(GeometryBase geometry)
        {
            return geometry.faces.SelectMany(face => Enumerable.Range(1, face.Length - 2)
                .Select(i => new[] { geometry.points[face[0]], geometry.points[face[i]], geometry.points[face[i + 1]] }));
        }

        private static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a, bp = p - b, cp = p - c;
            double d1 = ab * ap, d2 = ac * ap, d3 = ab * bp, d4 = ac * bp, d5 = ab * cp, d6 = ac * cp;
            if (d1 <= 0 && d2 <= 0)
                return a;
            if (d3 >= 0 && d4 <= d3)
                return b;
            if (d6 >= 0 && d5 <= d6)
                return c;
            double vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
            if (vc <= 0 && d1 >= 0 && d3 <= 0)
                return a + ab * (d1 / (d1 - d3));
            if (vb <= 0 && d2 >= 0 && d6 <= 0)
                return a + ac * (d2 / (d2 - d6));
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0)
                return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            return a + ab * (vb / (va + vb + vc)) + ac * (vc / (va + vb + vc));
        }

        private static bool RayHits(Point3d origin, Point3d[] triangle)
        {
            Vector3d e1 = triangle[1] - triangle[0], e2 = triangle[2] - triangle[0], h = Vector3d.CrossProduct(RayDirection, e2);
            double a = e1 * h;
            if (Math.Abs(a) < RhinoMath.ZeroTolerance)
                return false;
            Vector3d s = origin - triangle[0], q = Vector3d.CrossProduct(s, e1);
            double u = s * h / a, v = RayDirection * q / a;
            return u >= 0 && v >= 0 && u + v <= 1 && e2 * q / a > 0;
        }
    }
}

/*
 * Wraps one tagged piece of Rhino geometry, or a tagged plane, as Grasshopper geometric goo so it
 * can flow through parameters, preview and transform. A plane item stores a Point at the plane
 * origin as its Value and keeps the full Plane in PlaneValue. Bounds, drawing, casting and
 * transforms all check HasPlane first and then fall back to the geometry. Every constructor and
 * transform duplicates the geometry, so an item never shares a GeometryBase object with its
 * source.
 */
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Runtime;

namespace AgentPacker
{
    /// <summary>
    /// A Grasshopper-compatible, transformable geometry item with a tag.
    /// </summary>
    public class AgentGeoItem : GH_GeometricGoo<GeometryBase>, IGH_PreviewData
    {
        #region Constructors

        /// <summary>
        /// Creates an empty, non-plane item with a null Value. IsValid reports it as invalid.
        /// </summary>
        public AgentGeoItem()
            : base(null)
        {
            this.Tag = string.Empty;
            this.HasPlane = false;
            this.PlaneValue = Plane.Unset;
        }

        /// <summary>
        /// The geometry is duplicated before it is stored, so later edits to the caller's object do
        /// not reach the item. A null tag becomes an empty string.
        /// </summary>
        public AgentGeoItem(string tag, GeometryBase geometry)
            : base(DuplicateGeometryBase(geometry))
        {
            this.Tag = tag ?? string.Empty;
            this.HasPlane = false;
            this.PlaneValue = Plane.Unset;
        }

        /// <summary>
        /// A valid plane is stored as a Point at its origin and sets HasPlane. An invalid plane
        /// leaves Value null and HasPlane false, although the plane is still kept in PlaneValue.
        /// </summary>
        public AgentGeoItem(string tag, Plane plane)
            : base(plane.IsValid ? new Rhino.Geometry.Point(plane.Origin) : null)
        {
            this.Tag = tag ?? string.Empty;
            this.HasPlane = plane.IsValid;
            this.PlaneValue = plane;
        }

        /// <summary>
        /// Used by duplication, transforms and Clone. It copies HasPlane and the plane exactly as
        /// given instead of rechecking plane validity.
        /// </summary>
        private AgentGeoItem(string tag, GeometryBase geometry, bool hasPlane, Plane plane)
            : base(DuplicateGeometryBase(geometry))
        {
            this.Tag = tag ?? string.Empty;
            this.HasPlane = hasPlane;
            this.PlaneValue = plane;
        }

        #endregion

        #region Properties and state

        public string Tag { get; set; }

        public bool HasPlane { get; private set; }

        public Plane PlaneValue { get; private set; }

        /// <summary>
        /// For a plane item, only the plane's validity counts. Otherwise the item needs non-null,
        /// valid geometry.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (this.HasPlane)
                {
                    return this.PlaneValue.IsValid;
                }

                return this.Value != null && this.Value.IsValid;
            }
        }

        public override string TypeName
        {
            get { return "Agent Geo Item"; }
        }

        public override string TypeDescription
        {
            get { return "A tagged transformable geometry item."; }
        }

        /// <summary>
        /// A plane item is bounded by the zero-size box at its origin. A null Value gives
        /// BoundingBox.Empty.
        /// </summary>
        public override BoundingBox Boundingbox
        {
            get
            {
                if (this.HasPlane && this.PlaneValue.IsValid)
                {
                    return new BoundingBox(this.PlaneValue.Origin, this.PlaneValue.Origin);
                }

                if (this.Value == null)
                {
                    return BoundingBox.Empty;
                }

                return this.Value.GetBoundingBox(true);
            }
        }

        /// <summary>
        /// Works on copies, because Plane is a struct and the geometry is duplicated, so asking for
        /// the bounds never moves the item itself.
        /// </summary>
        public override BoundingBox GetBoundingBox(Transform xform)
        {
            if (this.HasPlane && this.PlaneValue.IsValid)
            {
                var p = this.PlaneValue;
                p.Transform(xform);
                return new BoundingBox(p.Origin, p.Origin);
            }

            if (this.Value == null)
            {
                return BoundingBox.Empty;
            }

            var v = DuplicateGeometryBase(this.Value);
            if (v == null)
            {
                return BoundingBox.Empty;
            }

            v.Transform(xform);
            return v.GetBoundingBox(true);
        }

        public override IGH_GeometricGoo DuplicateGeometry()
        {
            return new AgentGeoItem(this.Tag, this.Value, this.HasPlane, this.PlaneValue);
        }

        public override IGH_Goo Duplicate()
        {
            return this.DuplicateGeometry();
        }

        /// <summary>
        /// Returns a new item and leaves this one unchanged. For a plane item, the origin Point and
        /// the plane are both transformed, so Value stays at the plane origin.
        /// </summary>
        public override IGH_GeometricGoo Transform(Transform xform)
        {
            var dup = DuplicateGeometryBase(this.Value);
            if (dup != null)
            {
                dup.Transform(xform);
            }

            var plane = this.PlaneValue;
            if (this.HasPlane && plane.IsValid)
            {
                plane.Transform(xform);
            }

            return new AgentGeoItem(this.Tag, dup, this.HasPlane, plane);
        }

        /// <summary>
        /// A morph moves only the origin of a plane item, taken from the morphed Point. The plane's
        /// axes are carried over unchanged.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            var dup = DuplicateGeometryBase(this.Value);
            if (dup != null && xmorph != null)
            {
                xmorph.Morph(dup);
            }

            var plane = this.PlaneValue;
            if (this.HasPlane && dup is Rhino.Geometry.Point pt)
            {
                plane.Origin = pt.Location;
            }

            return new AgentGeoItem(this.Tag, dup, this.HasPlane, plane);
        }

        public BoundingBox ClippingBox
        {
            get
            {
                return this.Boundingbox;
            }
        }

        /// <summary>
        /// A plane is drawn as its origin point plus X and Y axis lines one unit long. The Z axis
        /// is not drawn. Geometry types other than the five listed are not drawn.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (this.HasPlane && this.PlaneValue.IsValid)
            {
                var o = this.PlaneValue.Origin;
                double scale = 1.0;
                args.Pipeline.DrawPoint(o, Rhino.Display.PointStyle.Simple, 4, args.Color);
                args.Pipeline.DrawLine(new Line(o, o + this.PlaneValue.XAxis * scale), args.Color, args.Thickness);
                args.Pipeline.DrawLine(new Line(o, o + this.PlaneValue.YAxis * scale), args.Color, args.Thickness);
                return;
            }

            if (this.Value == null)
            {
                return;
            }

            switch (this.Value)
            {
                // A curve is drawn as a wire in the preview colour and thickness.
                case Curve c:
                    args.Pipeline.DrawCurve(c, args.Color, args.Thickness);
                    break;
                case Brep b:
                    args.Pipeline.DrawBrepWires(b, args.Color, args.Thickness);
                    break;
                case Mesh m:
                    args.Pipeline.DrawMeshWires(m, args.Color);
                    break;
                case Rhino.Geometry.Point p:
                    args.Pipeline.DrawPoint(p.Location, Rhino.Display.PointStyle.Simple, 3, args.Color);
                    break;
                // A Surface has no wire draw call of its own here, so it is converted to a Brep
                // first. If the conversion fails, nothing is drawn.
                case Surface s:
                    var brep = s.ToBrep();
                    if (brep != null)
                    {
                        args.Pipeline.DrawBrepWires(brep, args.Color, args.Thickness);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Plane items and null geometry have no shaded preview. Only meshes, Breps and surfaces
        /// are shaded.
        /// </summary>
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (this.HasPlane)
            {
                return;
            }

            if (this.Value == null)
            {
                return;
            }

            switch (this.Value)
            {
                case Mesh m:
                    args.Pipeline.DrawMeshShaded(m, args.Material);
                    break;
                case Brep b:
                    args.Pipeline.DrawBrepShaded(b, args.Material);
                    break;
                case Surface s:
                    var brep = s.ToBrep();
                    if (brep != null)
                    {
                        args.Pipeline.DrawBrepShaded(brep, args.Material);
                    }
                    break;
                default:
                    break;
            }
        }

        public override string ToString()
        {
            string typeName = this.HasPlane ? "Plane" : (this.Value == null ? "Null Geometry" : this.Value.GetType().Name);
            return "AgentGeoItem: " + this.Tag + " (" + typeName + ")";
        }

        /// <summary>
        /// Scripts receive the Plane struct for plane items and the raw geometry for all other
        /// items.
        /// </summary>
        public override object ScriptVariable()
        {
            return this.HasPlane ? (object)this.PlaneValue : this.Value;
        }

        /// <summary>
        /// Casts are tried in order: the item itself, then its Plane if it has one, then the exact
        /// geometry type, then GeometryBase. For example, a plane item asked for a Point cast
        /// succeeds through the stored origin point.
        /// </summary>
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q).IsAssignableFrom(typeof(AgentGeoItem)))
            {
                object boxedSelf = this;
                target = (Q)boxedSelf;
                return true;
            }

            if (this.HasPlane && typeof(Q).IsAssignableFrom(typeof(Plane)))
            {
                object boxedPlane = this.PlaneValue;
                target = (Q)boxedPlane;
                return true;
            }

            if (this.Value == null)
            {
                return false;
            }

            if (typeof(Q).IsAssignableFrom(this.Value.GetType()))
            {
                object boxedValue = this.Value;
                target = (Q)boxedValue;
                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GeometryBase)))
            {
                object boxedBase = this.Value;
                target = (Q)boxedBase;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A CastFrom from another AgentGeoItem copies its tag, plane state and a duplicate of its
        /// geometry.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source == null)
            {
                return false;
            }

            AgentGeoItem item = source as AgentGeoItem;
            if (item != null)
            {
                this.Tag = item.Tag;
                this.Value = DuplicateGeometryBase(item.Value);
                this.HasPlane = item.HasPlane;
                this.PlaneValue = item.PlaneValue;
                return true;
            }

            // Other goo is unwrapped through ScriptVariable and cast again. The ReferenceEquals
            // check stops endless recursion when a goo returns itself.
            IGH_Goo goo = source as IGH_Goo;
            if (goo != null)
            {
                object script = goo.ScriptVariable();
                return script != null && !ReferenceEquals(script, source) && this.CastFrom(script);
            }

            // An invalid plane returns false but still overwrites Value and PlaneValue.
            if (source is Plane plane)
            {
                this.Value = plane.IsValid ? new Rhino.Geometry.Point(plane.Origin) : null;
                this.HasPlane = plane.IsValid;
                this.PlaneValue = plane;
                return this.HasPlane;
            }

            // A Point3d sets Value only and leaves Tag, HasPlane and PlaneValue as they were.
            if (source is Point3d point)
            {
                this.Value = new Rhino.Geometry.Point(point);
                return true;
            }

            GeometryBase geometry = source as GeometryBase;
            if (geometry != null)
            {
                this.Value = DuplicateGeometryBase(geometry);
                return true;
            }

            return false;
        }

        #endregion

        #region Private methods

        private static GeometryBase DuplicateGeometryBase(GeometryBase geometry)
        {
            if (geometry == null)
            {
                return null;
            }

            return geometry.Duplicate();
        }

        #endregion

        /// <summary>
        /// A typed copy that goes through the private constructor, so the geometry is duplicated.
        /// </summary>
        public AgentGeoItem Clone()
        {
            return new AgentGeoItem(this.Tag, this.Value, this.HasPlane, this.PlaneValue);
        }
    }
}

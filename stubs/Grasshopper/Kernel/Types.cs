// Stand-in for Grasshopper's SDK: the data types ("goo") that travel along wires.
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        object ScriptVariable();
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        BoundingBox GetBoundingBox(Transform xform);
        IGH_GeometricGoo DuplicateGeometry();
        IGH_GeometricGoo Transform(Transform xform);
        IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo()
        {
        }

        protected GH_Goo(T internal_data)
        {
            m_value = internal_data;
        }

        public virtual T Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public virtual bool IsValid => m_value != null;
        public virtual string TypeName => typeof(T).Name;
        public virtual string TypeDescription => TypeName;

        public virtual IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();

        public override string ToString() => m_value == null ? "Null" : m_value.ToString();

        public virtual object ScriptVariable() => m_value;

        public virtual bool CastFrom(object source) => false;

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (!(m_value is Q value))
                return false;
            target = value;
            return true;
        }
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo
    {
        protected GH_GeometricGoo()
        {
        }

        protected GH_GeometricGoo(T internal_data)
            : base(internal_data)
        {
        }

        public abstract BoundingBox Boundingbox { get; }
        public abstract BoundingBox GetBoundingBox(Transform xform);
        public abstract IGH_GeometricGoo DuplicateGeometry();
        public abstract IGH_GeometricGoo Transform(Transform xform);
        public abstract IGH_GeometricGoo Morph(SpaceMorph xmorph);
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper()
        {
        }

        public GH_ObjectWrapper(object data)
            : base(data)
        {
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number()
        {
        }

        public GH_Number(double number)
            : base(number)
        {
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) != typeof(int))
                return base.CastTo(ref target);
            target = (Q)(object)(int)System.Math.Round(m_value);
            return true;
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer()
        {
        }

        public GH_Integer(int number)
            : base(number)
        {
        }

        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) != typeof(double))
                return base.CastTo(ref target);
            target = (Q)(object)(double)m_value;
            return true;
        }
    }

    /// <summary>
    /// This class lacks the parameterless constructor that Grasshopper's GH_String has, so the
    /// CastFrom route of the data conversion cannot create it; the same holds for GH_Boolean.
    /// </summary>
    public class GH_String : GH_Goo<string>
    {
        public GH_String(string text)
            : base(text)
        {
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean(bool value)
            : base(value)
        {
        }
    }

    /// <summary>
    /// GH_Point, GH_Curve, GH_Brep and GH_Mesh derive from plain GH_Goo here, so they are no
    /// IGH_GeometricGoo and have no geometric casts, unlike Grasshopper, where they derive from
    /// GH_GeometricGoo.
    /// </summary>
    public class GH_Point : GH_Goo<Point3d>
    {
        public GH_Point(Point3d point)
            : base(point)
        {
        }
    }

    public class GH_Curve : GH_Goo<Curve>
    {
        public GH_Curve(Curve curve)
            : base(curve)
        {
        }
    }

    public class GH_Brep : GH_Goo<Brep>
    {
        public GH_Brep(Brep brep)
            : base(brep)
        {
        }
    }

    public class GH_Mesh : GH_Goo<Mesh>
    {
        public GH_Mesh(Mesh mesh)
            : base(mesh)
        {
        }
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(DisplayPipeline pipeline, System.Drawing.Color colour, int thickness)
        {
            Pipeline = pipeline;
            Color = colour;
            Thickness = thickness;
        }

        public DisplayPipeline Pipeline { get; }
        public System.Drawing.Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(DisplayPipeline pipeline, DisplayMaterial material)
        {
            Pipeline = pipeline;
            Material = material;
        }

        public DisplayPipeline Pipeline { get; }
        public DisplayMaterial Material { get; }
    }
}

/*
 * Wraps a Rhino Plane as Grasshopper goo, accepting a plane or any goo that unwraps to one, and
 * pairs it with a parameter that takes such planes as lists. A default instance starts as
 * Plane.Unset, so it reports itself as invalid until a real plane is cast in or given to the
 * constructor.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker.UI
{
    /// <summary>
    /// A directional volume: the plane that agents are created on.
    /// </summary>
    public class DirectionalVolume : GH_Goo<Plane>
    {
        #region Constructors

        /// <summary>
        /// Plane.Unset is not a valid plane, so IsValid is false until a plane is set.
        /// </summary>
        public DirectionalVolume()
            : base(Plane.Unset)
        {
        }

        public DirectionalVolume(Plane plane)
            : base(plane)
        {
        }

        #endregion

        #region Properties

        public Plane CurrentPlane
        {
            get { return this.Value; }
        }

        #endregion

        #region GH_Goo implementation

        public override bool IsValid
        {
            get { return this.Value.IsValid; }
        }

        public override string TypeName
        {
            get { return "Directional Volume"; }
        }

        public override string TypeDescription
        {
            get { return "The plane that agents are created on."; }
        }

        public override IGH_Goo Duplicate()
        {
            // Plane is a struct, so the duplicate holds its own copy of the plane.
            return new DirectionalVolume(this.Value);
        }

        public override string ToString()
        {
            return "DirectionalVolume: " + this.Value.ToString();
        }

        /// <summary>
        /// Takes a Plane, or a goo holding one, so that planes can be wired in.
        /// </summary>
        public override bool CastFrom(object source)
        {
            IGH_Goo goo = source as IGH_Goo;
            object value = goo != null ? goo.ScriptVariable() : source;
            // A GH_Plane unwraps to a Plane through ScriptVariable; anything else returns false
            // and keeps the current value.
            if (!(value is Plane))
                return false;

            this.Value = (Plane)value;
            return true;
        }

        #endregion
    }

    public class DirectionalVolumeParameter : GH_Param<DirectionalVolume>
    {
        public DirectionalVolumeParameter()
            : base("DirectionalVolume", "DirectionalVolume", "Directional volumes: planes that agents are created on.", "AgentPacker", "Params", GH_ParamAccess.list)
        {
        }

        public override Guid ComponentGuid
        {
            get { return ComponentGuids.DirectionalVolumeParameter; }
        }
    }
}

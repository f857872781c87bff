/*
 * Creates one AgentContentItem from a key and a list of Grasshopper values, tagged with an
 * AgentContentKind derived from those values. DetectContentKind classifies each value through
 * DetectSingleKind and folds the results. Unknown values are ignored, the first known kind is
 * kept, and any disagreement gives Mixed. A blank key is replaced by "Unnamed" with a warning.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker
{
    public class GHCdefineContentItem : GH_Component
    {
        public GHCdefineContentItem()
            : base(
                "Define Key for content Item",
                "DefKey",
                "Creates a keyed content item for AgentContent.",
                "Agent Packer",
                "Content")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Key",
                "K",
                "Dictionary key for this content item.",
                GH_ParamAccess.item);

            pManager.AddGenericParameter(
                "Values",
                "V",
                "Generic Grasshopper values stored under this key.",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Content Item",
                "I",
                "AgentContentItem output.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string key = string.Empty;
            List<IGH_Goo> values = new List<IGH_Goo>();

            // Without key data the solve stops and no item is produced.
            if (!DA.GetData(0, ref key))
                return;

            // The return value is ignored, so an empty values list still yields an item whose kind
            // is Unknown.
            DA.GetDataList(1, values);

            if (string.IsNullOrWhiteSpace(key))
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Key is empty. Using 'Unnamed'.");

                key = "Unnamed";
            }

            AgentContentKind kind = DetectContentKind(values);

            AgentContentItem item = new AgentContentItem(
                key,
                values,
                kind);

            DA.SetData(0, item);
        }

        /// <summary>
        /// Returns early on the first conflict. [GH_Number, null, GH_Integer] gives Numeric because
        /// null is Unknown and both numeric types map to Numeric. [GH_Number, GH_String] gives
        /// Mixed at the second value. An empty list, or a list of only unrecognised values, gives
        /// Unknown.
        /// </summary>
        private AgentContentKind DetectContentKind(List<IGH_Goo> values)
        {
            if (values == null || values.Count == 0)
                return AgentContentKind.Unknown;

            AgentContentKind found = AgentContentKind.Unknown;

            for (int i = 0; i < values.Count; i++)
            {
                AgentContentKind current = DetectSingleKind(values[i]);

                if (current == AgentContentKind.Unknown)
                    continue;

                if (found == AgentContentKind.Unknown)
                {
                    found = current;
                    continue;
                }

                if (found != current)
                    return AgentContentKind.Mixed;
            }

            return found;
        }

        /// <summary>
        /// Tests the Grasshopper goo types first. If none match, it tests the unwrapped
        /// ScriptVariable value against CLR numeric types, string, bool and Rhino geometry.
        /// Anything unmatched, including null, is Unknown.
        /// </summary>
        private AgentContentKind DetectSingleKind(IGH_Goo goo)
        {
            if (goo == null)
                return AgentContentKind.Unknown;

            if (goo is GH_Number || goo is GH_Integer)
                return AgentContentKind.Numeric;

            if (goo is GH_String)
                return AgentContentKind.Text;

            if (goo is GH_Boolean)
                return AgentContentKind.Boolean;

            if (goo is IGH_GeometricGoo)
                return AgentContentKind.Geometry;

            object raw = goo.ScriptVariable();

            if (raw is double || raw is float || raw is int || raw is long || raw is decimal)
                return AgentContentKind.Numeric;

            if (raw is string)
                return AgentContentKind.Text;

            if (raw is bool)
                return AgentContentKind.Boolean;

            // Point3d, Vector3d, Plane and the other listed structs do not derive from
            // GeometryBase, so each one needs its own check to count as Geometry.
            if (raw is GeometryBase ||
                raw is Point3d ||
                raw is Vector3d ||
                raw is Plane ||
                raw is Line ||
                raw is Circle ||
                raw is Arc ||
                raw is Rectangle3d ||
                raw is Box)
            {
                return AgentContentKind.Geometry;
            }

            return AgentContentKind.Unknown;
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid =>
            new Guid("52347C96-C482-4579-8AE9-BFB6BAAD3C67");
    }
}

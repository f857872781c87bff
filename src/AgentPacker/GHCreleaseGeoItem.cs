/*
 * Converts AgentGeoItem values back to standard Grasshopper geometry while keeping the input
 * tree's paths. Each item is resolved from its goo and passed to
 * BEAgentGeoItemOps.ReleaseGeometry. The returned GeometryBase is then wrapped in the matching
 * Grasshopper geometry type, and items that fail at any stage are skipped. Branches that end up
 * with nothing are kept as empty paths.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker
{
    public class GHCreleaseGeoItem : GH_Component
    {
        public GHCreleaseGeoItem()
          : base("Release Geo Item",
                 "ReleaseGeo",
                 "Releases AgentGeoItem data back to base Rhino geometry.",
                 "Agent Packer", "GeoContent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geo Items",
                                         "I",
                                         "AgentGeoItem tree to release.",
                                         GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry",
                                          "G",
                                          "Base Rhino geometry.",
                                          GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
            // A failed read or a null tree returns before any output is set.
            if (!DA.GetDataTree(0, out inputTree) || inputTree == null)
                return;

            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();

            for (int i = 0; i < inputTree.PathCount; i++)
            {
                GH_Path path = inputTree.Paths[i];
                IList<IGH_Goo> branch = inputTree.Branches[i];
                // Set only when a goo is actually appended, so a branch of unresolvable items
                // still becomes an empty path.
                bool appendedAny = false;

                if (branch != null)
                {
                    for (int j = 0; j < branch.Count; j++)
                    {
                        AgentGeoItem item = TryGetGeoItem(branch[j]);
                        if (item == null)
                            continue;

                        GeometryBase geometry = BEAgentGeoItemOps.ReleaseGeometry(item);
                        if (geometry == null)
                            continue;

                        // Geometry types that ToGeometryGoo does not handle are dropped here
                        // without a message.
                        IGH_Goo geometryGoo = ToGeometryGoo(geometry);
                        if (geometryGoo == null)
                            continue;

                        outputTree.Append(geometryGoo, path);
                        appendedAny = true;
                    }
                }

                if (!appendedAny)
                    outputTree.EnsurePath(path);
            }

            DA.SetDataTree(0, outputTree);
        }


        /// <summary>
        /// Tries the goo itself, then a wrapper's Value, then ScriptVariable, in that order; null
        /// or unrelated goo gives null.
        /// </summary>
        private AgentGeoItem TryGetGeoItem(IGH_Goo goo)
        {
            if (goo == null)
                return null;

            AgentGeoItem direct = goo as AgentGeoItem;
            if (direct != null)
                return direct;

            GH_ObjectWrapper wrapper = goo as GH_ObjectWrapper;
            if (wrapper != null)
                return wrapper.Value as AgentGeoItem;

            object script = goo.ScriptVariable();
            return script as AgentGeoItem;
        }

        /// <summary>
        /// Checks types in a fixed order and returns the first conversion that applies. Curves,
        /// breps and meshes are duplicated, so the output does not share objects with the released
        /// geometry, while a Point becomes a GH_Point built from its location only. Surfaces and
        /// extrusions become breps. A failed ToBrep falls through to the remaining checks and
        /// finally to null, as does any other geometry type.
        /// </summary>
        private IGH_Goo ToGeometryGoo(GeometryBase geometry)
        {
            if (geometry == null)
                return null;

            if (geometry is Curve)
                return new GH_Curve((geometry as Curve).DuplicateCurve());
            if (geometry is Brep)
                return new GH_Brep((geometry as Brep).DuplicateBrep());
            if (geometry is Mesh)
                return new GH_Mesh((geometry as Mesh).DuplicateMesh());
            if (geometry is Point)
                return new GH_Point((geometry as Point).Location);
            if (geometry is Surface)
            {
                Brep srfBrep = (geometry as Surface).ToBrep();
                if (srfBrep != null)
                    return new GH_Brep(srfBrep);
            }
            if (geometry is Extrusion)
            {
                Brep extBrep = (geometry as Extrusion).ToBrep();
                if (extBrep != null)
                    return new GH_Brep(extBrep);
            }

            return null;
        }

        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon_GeoContent_ReleaseGeoItem; } }

        public override Guid ComponentGuid
        {
            get { return new Guid("37be44cb-1cef-4976-82fb-9d4ce8739695"); }
        }
    }
}

/*
 * Converts a list of geometry into AgentGeoItem objects that all share one tag. Each input is
 * tried with AgentGeoItem.CastFrom. Inputs that fail the cast raise a warning naming their index
 * and are skipped, so the output list can be shorter than the input and indices need not line up.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCdefineGeoItem : GH_Component
    {
        public GHCdefineGeoItem()
            : base(
                "Define Geo Item",
                "DefGeoItem",
                "Creates tagged transformable AgentGeoItem objects from Rhino/Grasshopper geometry.",
                "Agent Packer",
                "GeoContent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Tag",
                "T",
                "Tag/key assigned to the geometry.",
                GH_ParamAccess.item,
                string.Empty);

            pManager.AddGenericParameter(
                "Geometry",
                "G",
                "Geometry to wrap as tagged AgentGeoItem objects. Supports common Rhino/Grasshopper geometry and planes.",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Geo Items",
                "I",
                "Tagged AgentGeoItem objects.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string tag = string.Empty;
            List<IGH_Goo> geometryInputs = new List<IGH_Goo>();

            // The tag is optional. Its return value is ignored, so the tag stays empty when
            // nothing arrives.
            DA.GetData(0, ref tag);

            // With no geometry list the solve stops and the output is left unset.
            if (!DA.GetDataList(1, geometryInputs))
                return;

            List<AgentGeoItem> output = new List<AgentGeoItem>();

            for (int i = 0; i < geometryInputs.Count; i++)
            {
                // A fresh item per input keeps each cast's result in its own object, so a failed
                // cast never leaves partial state in an emitted item.
                AgentGeoItem item = new AgentGeoItem();

                if (!item.CastFrom(geometryInputs[i]))
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        "Input item " + i + " is not supported geometry.");
                    continue;
                }

                // A null tag is stored as an empty string so later tag comparisons never meet
                // null.
                item.Tag = tag ?? string.Empty;
                output.Add(item);
            }

            DA.SetDataList(0, output);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_GeoContent_DefineGeoItem;

        public override Guid ComponentGuid =>
            new Guid("9f10d6ce-778d-41d2-8c6e-4f4fcfdb91b1");
    }
}

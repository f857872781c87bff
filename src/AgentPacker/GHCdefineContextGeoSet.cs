/*
 * Pairs a text key with an AgentGeoContent to form an AgentContextGeoSet. The geometry input is
 * required and is accepted only as the object itself or inside a GH_ObjectWrapper. Anything else
 * raises an error and produces no output. The key is optional, and a blank key only raises a
 * warning, so the set is still emitted with that key.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker
{
    public class GHCdefineContextGeoSet : GH_Component
    {
        public GHCdefineContextGeoSet()
            : base(
                "Define Context Geo Set",
                "ContextGeo",
                "Creates a named static context geometry set for solver-side collision rules.",
                "Agent Packer",
                "Solver")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Context Key",
                "K",
                "Name/key for this static context geometry set, for example boundary, columns, terrain.",
                GH_ParamAccess.item,
                string.Empty);

            pManager.AddGenericParameter(
                "Context GeoContent",
                "G",
                "Static context geometry packaged as AgentGeoContent.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Context Geo Set",
                "C",
                "Named static context geometry set.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string key = string.Empty;
            AgentGeoContent geoContent = null;

            // The return value is ignored, so the key stays empty when no data arrives and the
            // blank-key warning below then fires.
            DA.GetData(0, ref key);

            object goo = null;
            // With no geometry data the solve stops silently, before any type check or error.
            if (!DA.GetData(1, ref goo))
                return;

            // Only two forms are accepted here. A goo whose ScriptVariable would yield
            // AgentGeoContent is not unwrapped, so it falls through to the error.
            geoContent = goo as AgentGeoContent;

            if (geoContent == null && goo is GH_ObjectWrapper wrapper)
                geoContent = wrapper.Value as AgentGeoContent;

            if (geoContent == null)
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Error,
                    "Context GeoContent input must be an AgentGeoContent object.");
                return;
            }

            // The check comes after the geometry validation, so a bad geometry input reports only
            // the error and never this warning.
            if (string.IsNullOrWhiteSpace(key))
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Context Key is empty. This context set will be ignored by the solver later.");
            }

            AgentContextGeoSet contextSet =
                new AgentContextGeoSet(key, geoContent);

            DA.SetData(0, contextSet);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Solver_DefineContext;

        public override Guid ComponentGuid =>
            new Guid("FDF8E1F7-8363-49A8-A3B8-2E4A2B8D8147");
    }
}

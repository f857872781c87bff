/*
 * Turns a tree of AgentGeoItem objects into a tree of AgentGeoContent, one packed value per input
 * branch, under the same branch paths. TryGetGeoItem unwraps each entry and passes it through
 * BEAgentGeoItemOps.Duplicate. Entries that are not geo items are dropped without a message.
 * BEAgentGeoContentOps.Pack then builds the content appended at that branch's path.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCdefineGeoContent : GH_Component
    {
        public GHCdefineGeoContent()
            : base(
                "Define Geo Content",
                "DefGeoContent",
                "Compiles AgentGeoItem objects into AgentGeoContent groups.",
                "Agent Packer",
                "GeoContent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Geo Items",
                "I",
                "AgentGeoItem objects to compile into GeoContent.",
                GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Geo Content",
                "G",
                "Compiled AgentGeoContent.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            // A missing or null tree ends the solve without setting the output.
            if (!DA.GetDataTree(0, out tree) || tree == null)
                return;

            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();

            for (int p = 0; p < tree.PathCount; p++)
            {
                GH_Path path = tree.Paths[p];
                IList<IGH_Goo> branch = tree.Branches[p];

                List<AgentGeoItem> items = new List<AgentGeoItem>();

                // A null or empty branch still reaches Pack with an empty list, so every input
                // path is appended to the output tree.
                if (branch != null)
                {
                    for (int i = 0; i < branch.Count; i++)
                    {
                        AgentGeoItem item = TryGetGeoItem(branch[i]);
                        if (item != null)
                            items.Add(item);
                    }
                }

                // Using the input path keeps output branches aligned with input branches for
                // downstream matching.
                outputTree.Append(BEAgentGeoContentOps.Pack(items), path);
            }

            DA.SetDataTree(0, outputTree);
        }

        /// <summary>
        /// Accepts an AgentGeoItem directly, inside a GH_ObjectWrapper, or as a ScriptVariable
        /// result. Each match goes through BEAgentGeoItemOps.Duplicate before packing. Any other
        /// value returns null and is skipped by the caller.
        /// </summary>
        private AgentGeoItem TryGetGeoItem(IGH_Goo goo)
        {
            if (goo == null)
                return null;

            if (goo is AgentGeoItem direct)
                return BEAgentGeoItemOps.Duplicate(direct);

            if (goo is GH_ObjectWrapper wrapper &&
                wrapper.Value is AgentGeoItem wrappedItem)
            {
                return BEAgentGeoItemOps.Duplicate(wrappedItem);
            }

            object raw = goo.ScriptVariable();

            if (raw is AgentGeoItem rawItem)
                return BEAgentGeoItemOps.Duplicate(rawItem);

            return null;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_GeoContent_DefineGeoContent;

        public override Guid ComponentGuid =>
            new Guid("40e0f233-3d78-4820-a8de-0a8e8b392b5d");
    }
}

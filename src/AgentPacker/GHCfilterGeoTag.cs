/*
 * Filters a tree of AgentGeoItem objects by tag while keeping the branch layout. Mode selects
 * include or exclude and exact or substring matching. Exact matching goes through
 * BEAgentGeoItemOps.HasTag, and substring matching uses string.Contains. Each passing item goes
 * through BEAgentGeoItemOps.Duplicate before output. Branches with no survivors remain as empty
 * branches so paths stay aligned with the input.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCfilterGeoTag : GH_Component
    {
        public GHCfilterGeoTag()
            : base(
                "Filter Geo Tag",
                "FilterGeoTag",
                "Filters AgentGeoItem data by tag.",
                "Agent Packer",
                "GeoContent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Geo Items",
                "I",
                "AgentGeoItem tree to filter.",
                GH_ParamAccess.tree);

            pManager.AddTextParameter(
                "Tag",
                "T",
                "Tag text to match.",
                GH_ParamAccess.item,
                string.Empty);

            pManager.AddIntegerParameter(
                "Mode",
                "M",
                "-2 = exclude exact, -1 = exclude contains, 1 = include contains, 2 = include exact.",
                GH_ParamAccess.item,
                2);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Filtered Geo Items",
                "I",
                "Filtered AgentGeoItem tree.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> tree = new GH_Structure<IGH_Goo>();
            string tag = string.Empty;
            // Defaults to include-exact. Because the GetData results below are ignored, a missing
            // tag or mode keeps these defaults.
            int mode = 2;

            if (!DA.GetDataTree(0, out tree) || tree == null)
                return;

            DA.GetData(1, ref tag);
            DA.GetData(2, ref mode);

            GH_Structure<IGH_Goo> outTree = new GH_Structure<IGH_Goo>();

            for (int p = 0; p < tree.PathCount; p++)
            {
                GH_Path path = tree.Paths[p];
                IList<IGH_Goo> branch = tree.Branches[p];

                bool addedAny = false;

                if (branch != null)
                {
                    for (int i = 0; i < branch.Count; i++)
                    {
                        AgentGeoItem item = TryGetGeoItem(branch[i]);
                        // Entries that are not geo items are dropped silently, with no warning.
                        if (item == null)
                            continue;

                        if (!PassesFilter(item, tag, mode))
                            continue;

                        AgentGeoItem copy = BEAgentGeoItemOps.Duplicate(item);
                        // A null result from Duplicate is skipped, so it neither appears in the
                        // output nor counts toward addedAny.
                        if (copy == null)
                            continue;

                        outTree.Append(copy, path);
                        addedAny = true;
                    }
                }

                // EnsurePath creates an empty branch for a path where nothing passed, so
                // downstream components still see every input path.
                if (!addedAny)
                    outTree.EnsurePath(path);
            }

            DA.SetDataTree(0, outTree);
        }

        /// <summary>
        /// Any mode other than -2, -1 or 1, such as 0 or 5, falls through to include-exact.
        /// Example: item tag "wall_ext" and filter "wall" pass mode 1 and fail mode -1 on the
        /// substring test, while modes 2 and -2 depend on HasTag. An empty filter is contained in
        /// every tag, so mode 1 keeps all items and mode -1 drops all.
        /// </summary>
        private bool PassesFilter(AgentGeoItem item, string tag, int mode)
        {
            string itemTag = item.Tag ?? string.Empty;
            tag = tag ?? string.Empty;

            bool exactMatch = BEAgentGeoItemOps.HasTag(item, tag);
            // string.Contains(string) compares ordinally, so this substring match is
            // case-sensitive.
            bool containsMatch = itemTag.Contains(tag);

            if (mode == -2)
                return !exactMatch;

            if (mode == -1)
                return !containsMatch;

            if (mode == 1)
                return containsMatch;

            return exactMatch;
        }

        /// <summary>
        /// Returns the found item itself, because duplication happens in SolveInstance only after
        /// filtering. A wrapper whose Value is not a geo item returns null without trying
        /// ScriptVariable.
        /// </summary>
        private AgentGeoItem TryGetGeoItem(IGH_Goo goo)
        {
            if (goo == null)
                return null;

            AgentGeoItem directItem = goo as AgentGeoItem;
            if (directItem != null)
                return directItem;

            GH_ObjectWrapper wrapper = goo as GH_ObjectWrapper;
            if (wrapper != null)
                return wrapper.Value as AgentGeoItem;

            object raw = goo.ScriptVariable();
            return raw as AgentGeoItem;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_GeoContent_FilterTag;

        public override Guid ComponentGuid =>
            new Guid("a8a7d02e-8d77-478c-bf83-919a5124d61f");
    }
}

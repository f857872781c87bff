/*
 * Walks a tree of geo contents branch by branch, expanding each AgentGeoContent into its items via
 * BEAgentGeoContentOps.GetItems. Every item passes through BEAgentGeoItemOps.Duplicate, and the
 * non-null results are appended to the output tree. TryGetGeoContent accepts a content directly,
 * inside a GH_ObjectWrapper, or through its ScriptVariable; anything else is skipped. A one-item
 * branch keeps its path, while larger branches get one sub-path per recognized content. Empty or
 * unrecognized branches still produce an empty output branch, so the path structure is preserved.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    /// <summary>
    /// Unpacks <see cref="AgentGeoContent"/> into fresh <see cref="AgentGeoItem"/> instances.
    /// Processing is tree-based: each input branch is processed independently and written
    /// back to the corresponding output path.
    /// </summary>
    public class GHCunpackGeoContent : GH_Component
    {
        public GHCunpackGeoContent()
            : base(
                "Unpack Geo Content",
                "UnpackGeo",
                "Unpacks AgentGeoContent into AgentGeoItem trees.",
                "Agent Packer",
                "GeoContent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Geo Content",
                "G",
                "AgentGeoContent tree to unpack.",
                GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Geo Items",
                "I",
                "Unpacked AgentGeoItem tree.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
            // The out argument replaces the instance created above; a false result or a null tree
            // ends the solve without setting the output.
            if (!DA.GetDataTree(0, out inputTree) || inputTree == null)
                return;

            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();

            for (int pathIndex = 0; pathIndex < inputTree.PathCount; pathIndex++)
            {
                GH_Path branchPath = inputTree.Paths[pathIndex];
                IList<IGH_Goo> branch = inputTree.Branches[pathIndex];

                if (branch == null || branch.Count == 0)
                {
                    // Empty input branches are kept as empty output branches so downstream path
                    // matching stays aligned.
                    outputTree.EnsurePath(branchPath);
                    continue;
                }

                // Counts only recognized contents, so skipped items leave no gaps in sub-path
                // numbering.
                int geoIndex = 0;

                for (int i = 0; i < branch.Count; i++)
                {
                    AgentGeoContent geo = TryGetGeoContent(branch[i]);
                    if (geo == null)
                        continue;

                    List<AgentGeoItem> items = BEAgentGeoContentOps.GetItems(geo);
                    // The test uses the raw branch size, not the recognized count. Branch {0} with
                    // a single content writes to {0}. Branch {0} with three items whose second is
                    // not a content writes to {0;0} and {0;1}. Two items with one recognized still
                    // go to {0;0}.
                    GH_Path targetPath = (branch.Count == 1) ? branchPath : branchPath.AppendElement(geoIndex);

                    for (int j = 0; j < items.Count; j++)
                    {
                        // A null duplicate is dropped rather than appended.
                        AgentGeoItem duplicatedItem = BEAgentGeoItemOps.Duplicate(items[j]);
                        if (duplicatedItem != null)
                            outputTree.Append(duplicatedItem, targetPath);
                    }

                    // Registers the path even when GetItems returned nothing or every duplicate
                    // was null, so each recognized content still yields a branch.
                    outputTree.EnsurePath(targetPath);
                    geoIndex++;
                }

                // A non-empty branch with no recognized content still maps to an empty branch at
                // its original path.
                if (geoIndex == 0)
                    outputTree.EnsurePath(branchPath);
            }

            DA.SetDataTree(0, outputTree);
        }

        /// <summary>
        /// Checks run in order: the direct type, then the wrapper's Value, then ScriptVariable. A
        /// null goo or any other type returns null, which the caller skips.
        /// </summary>
        private AgentGeoContent TryGetGeoContent(IGH_Goo goo)
        {
            if (goo == null)
                return null;

            if (goo is AgentGeoContent direct)
                return direct;

            if (goo is GH_ObjectWrapper wrapper)
                return wrapper.Value as AgentGeoContent;

            object scriptVariable = goo.ScriptVariable();
            return scriptVariable as AgentGeoContent;
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_GeoContent_UnpackGeoContent;

        public override Guid ComponentGuid => new Guid("c4249171-46e4-4cb7-9d7d-7f7ab8779a01");
    }
}

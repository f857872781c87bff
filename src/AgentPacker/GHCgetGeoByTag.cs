/*
 * Pulls tagged geometry out of AgentGeoContent objects and returns it as plain Rhino geometry,
 * branch by branch. In each input branch, every item that resolves to an AgentGeoContent is
 * searched by contains-tag or exact-tag matching. Each match is passed through
 * BEAgentGeoItemOps.ReleaseGeometry, and non-null results are appended under that branch's path.
 * Branches with no result are still created, so the output tree has the same paths as the input.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker
{
    public class GHCgetGeoByTag : GH_Component
    {
        public GHCgetGeoByTag()
          : base("Get Geo By Tag",
                 "GetGeoTag",
                 "Extracts tagged AgentGeoItem geometry from AgentGeoContent.",
                 "Agent Packer", "GeoContent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Tag",
                                      "T",
                                      "Tag/key to search for.",
                                      GH_ParamAccess.item,
                                      string.Empty);

            pManager.AddIntegerParameter("Match Mode",
                                         "M",
                                         "0 = contains tag, 1 = exact tag match.",
                                         GH_ParamAccess.item,
                                         1);

            pManager.AddGenericParameter("Geo Content",
                                         "G",
                                         "AgentGeoContent tree.",
                                         GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("Geometry",
                                          "G",
                                          "Matching tagged geometry. Empty branches are preserved.",
                                          GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string tag = string.Empty;
            int matchMode = 1;

            // Both read results are ignored: an unread tag stays empty and an unread mode stays 1,
            // which selects exact matching.
            DA.GetData(0, ref tag);
            DA.GetData(1, ref matchMode);

            GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
            // A failed read or a null tree returns before any output is set.
            if (!DA.GetDataTree(2, out inputTree) || inputTree == null)
                return;

            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();

            for (int i = 0; i < inputTree.PathCount; i++)
            {
                GH_Path path = inputTree.Paths[i];
                IList<IGH_Goo> branch = inputTree.Branches[i];

                // Records whether this branch produced any geometry, so an empty branch can be
                // kept instead of dropped.
                bool appendedAny = false;

                if (branch != null)
                {
                    // Every item of the branch is searched, and matches from several contents
                    // accumulate in item order.
                    for (int b = 0; b < branch.Count; b++)
                    {
                        AgentGeoContent content = TryGetGeoContent(branch[b]);
                        if (content == null || content.Items == null)
                            continue;

                        List<AgentGeoItem> matches = GetMatches(content, tag, matchMode);

                        for (int m = 0; m < matches.Count; m++)
                        {
                            GeometryBase geom = BEAgentGeoItemOps.ReleaseGeometry(matches[m]);
                            // Items that release to null are skipped and do not count toward
                            // appendedAny.
                            if (geom == null)
                                continue;

                            // The released geometry is wrapped in a GH_ObjectWrapper so it can be
                            // stored in the IGH_Goo tree.
                            outputTree.Append(new GH_ObjectWrapper(geom), path);
                            appendedAny = true;
                        }
                    }
                }

                if (!appendedAny)
                    outputTree.EnsurePath(path);
            }

            DA.SetDataTree(0, outputTree);
        }

        /// <summary>
        /// Mode 0 uses the content's own contains-tag search; every other value, including
        /// negatives, uses exact lookup through BEAgentGeoContentOps.
        /// </summary>
        private List<AgentGeoItem> GetMatches(AgentGeoContent content, string tag, int matchMode)
        {
            if (matchMode == 0)
                return content.GetByContainsTag(tag);

            return BEAgentGeoContentOps.GetByTag(content, tag);
        }

        /// <summary>
        /// Tries the goo itself, then a wrapper's Value, then ScriptVariable, in that order; null
        /// or unrelated goo gives null.
        /// </summary>
        private AgentGeoContent TryGetGeoContent(IGH_Goo goo)
        {
            if (goo == null)
                return null;

            AgentGeoContent direct = goo as AgentGeoContent;
            if (direct != null)
                return direct;

            GH_ObjectWrapper wrapper = goo as GH_ObjectWrapper;
            if (wrapper != null)
                return wrapper.Value as AgentGeoContent;

            object script = goo.ScriptVariable();
            return script as AgentGeoContent;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.Icon_GeoContent_GetByTag; }
        }

        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("2057dd77-86a7-4db6-97fb-89c33d0cb497");
            }
        }
    }
}

/*
 * Looks up one key in the AgentContent at the head of each input branch and outputs the values
 * stored under it. Match mode 0 gathers values from every entry whose key contains the search
 * text; any other mode looks up the exact key. The output reuses each input path, so results stay
 * aligned with their content branch by branch.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCgetContentByKey : GH_Component
    {
        public GHCgetContentByKey()
          : base("Get Content By Key",
                 "GetByKey",
                 "Extracts values from an AgentContent tree using exact or partial key matching.",
                 "Agent Packer",
                 "Content")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Key",
                                      "K",
                                      "Key to extract from each AgentContent branch.",
                                      GH_ParamAccess.item,
                                      string.Empty);

            pManager.AddIntegerParameter("Match Mode",
                                         "M",
                                         "0 = contains key, 1 = exact key match.",
                                         GH_ParamAccess.item,
                                         1);

            pManager.AddGenericParameter("Content",
                                         "C",
                                         "AgentContent tree.",
                                         GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Values",
                                         "V",
                                         "Values found for the given key.",
                                         GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string key = string.Empty;
            int matchMode = 1;

            // If the key cannot be read, the component stops without setting any output.
            if (!DA.GetData(0, ref key))
                return;

            DA.GetData(1, ref matchMode);

            GH_Structure<IGH_Goo> inputTree = new GH_Structure<IGH_Goo>();
            // GetDataTree replaces the placeholder tree; a failed read or a null tree leaves the
            // output unset.
            if (!DA.GetDataTree(2, out inputTree) || inputTree == null)
                return;

            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();

            for (int i = 0; i < inputTree.PathCount; i++)
            {
                GH_Path path = inputTree.Paths[i];
                IList<IGH_Goo> branch = inputTree.Branches[i];

                AgentContent content = null;
                // Only the first item of each branch is examined; a branch whose first item is not
                // an AgentContent yields an empty output branch.
                if (branch != null && branch.Count > 0)
                    content = branch[0] as AgentContent;

                List<IGH_Goo> branchValues = new List<IGH_Goo>();

                if (content != null && content.Value != null)
                {
                    // Any mode other than 0, including out-of-range values such as 2 or -1, falls
                    // through to exact matching.
                    if (matchMode == 0)
                    {
                        foreach (var kvp in content.Value)
                        {
                            // string.Contains is ordinal and case-sensitive; for example the key
                            // "len" matches "length" and "len_max" but not "Length".
                            if (kvp.Key != null && kvp.Key.Contains(key))
                            {
                                List<IGH_Goo> vals = kvp.Value;
                                if (vals != null)
                                    branchValues.AddRange(vals);
                            }
                        }
                    }
                    else
                    {
                        // Exact lookup uses the dictionary's own key comparer, and an entry
                        // holding a null list adds nothing.
                        if (content.Value.ContainsKey(key))
                        {
                            List<IGH_Goo> vals = content.Value[key];
                            if (vals != null)
                                branchValues.AddRange(vals);
                        }
                    }
                }

                if (branchValues.Count > 0)
                {
                    // Each value is appended under the same path as the branch it came from.
                    for (int j = 0; j < branchValues.Count; j++)
                        outputTree.Append(branchValues[j], path);
                }
                else
                {
                    // Preserve empty branches
                    outputTree.EnsurePath(path);
                }
            }

            DA.SetDataTree(0, outputTree);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }

        public override GH_Exposure Exposure
        {
            // Hidden exposure keeps the component off the toolbar panels.
            get { return GH_Exposure.hidden; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("a6a5b7a8-74a1-4f1d-9f9f-33af6fd0b2de"); }
        }
    }
}

/*
 * Expands a tree of AgentContent into one tree output per content key. Each solve first collects
 * the sorted union of keys from the first item of every branch. SyncOutputs then rebuilds the
 * output parameters when that key list differs from the current outputs. Finally each key gets a
 * tree with the input's paths holding that key's values. _outputKeys links each output index to
 * its key and is refreshed before any output is written. The variable-parameter members reject
 * every user edit, so incoming data alone decides the outputs.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCgetContent : GH_Component, IGH_VariableParameterComponent
    {
        /// <summary>
        /// Entry i is the key written to output i, matching the Params.Output order that
        /// SyncOutputs sets up.
        /// </summary>
        private readonly List<string> _outputKeys = new List<string>();

        public GHCgetContent()
            : base(
                "Get All Content from input",
                "GetContent",
                "Expands an AgentContent tree into variable outputs.",
                "Agent Packer",
                "Content")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Content",
                "C",
                "AgentContent tree.",
                GH_ParamAccess.tree);
        }

        /// <summary>
        /// A placeholder output present before the first solve. The first solve rebuilds the
        /// outputs because the key count or nicknames differ, and this placeholder is then replaced
        /// or removed.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "No Content",
                "No Content",
                "Connect AgentContent data.",
                GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<IGH_Goo> contentTree = new GH_Structure<IGH_Goo>();
            // With no input tree the solve ends early and the outputs keep their current layout.
            if (!DA.GetDataTree(0, out contentTree) || contentTree == null)
                return;

            List<string> allKeys = CollectAllKeys(contentTree);
            SyncOutputs(allKeys);

            for (int outIndex = 0; outIndex < _outputKeys.Count; outIndex++)
            {
                string key = _outputKeys[outIndex];
                GH_Structure<IGH_Goo> outTree = new GH_Structure<IGH_Goo>();

                for (int branchIndex = 0; branchIndex < contentTree.PathCount; branchIndex++)
                {
                    GH_Path path = contentTree.Paths[branchIndex];
                    IList<IGH_Goo> branch = contentTree.Branches[branchIndex];

                    AgentContent content = null;
                    // Only the first item of each branch is read. Any later items in the branch
                    // are ignored here and in CollectAllKeys.
                    if (branch != null && branch.Count > 0)
                        content = branch[0] as AgentContent;

                    // A branch that lacks the key, or whose first item is not AgentContent,
                    // becomes an empty branch at the same path.
                    if (content != null &&
                        content.Value != null &&
                        content.Value.ContainsKey(key))
                    {
                        // A null stored list is treated as empty, so nothing is appended for that
                        // path.
                        List<IGH_Goo> values = content.Value[key] ?? new List<IGH_Goo>();

                        for (int i = 0; i < values.Count; i++)
                        {
                            outTree.Append(values[i], path);
                        }
                    }
                    else
                    {
                        outTree.EnsurePath(path);
                    }
                }

                DA.SetDataTree(outIndex, outTree);
            }
        }

        /// <summary>
        /// Collects the union of keys across all branches, sorted ordinally, so output order does
        /// not depend on branch order. Branch 0 with {b, a} and branch 1 with {c, a} give [a, b,
        /// c]. Branches that are empty or whose first item is not AgentContent contribute nothing.
        /// </summary>
        private List<string> CollectAllKeys(GH_Structure<IGH_Goo> contentTree)
        {
            List<string> keys = new List<string>();

            for (int p = 0; p < contentTree.PathCount; p++)
            {
                IList<IGH_Goo> branch = contentTree.Branches[p];
                if (branch == null || branch.Count == 0)
                    continue;

                AgentContent content = branch[0] as AgentContent;
                if (content == null || content.Value == null)
                    continue;

                foreach (string key in content.Value.Keys)
                {
                    if (!keys.Contains(key))
                        keys.Add(key);
                }
            }

            keys.Sort(StringComparer.Ordinal);
            return keys;
        }

        /// <summary>
        /// Compares the keys to the output nicknames position by position and rebuilds only when
        /// the count or any nickname differs, which leaves existing wires in place when the keys
        /// are unchanged. Outputs [a, b] with keys [a, b, c] trigger a rebuild, and so does no keys
        /// with one placeholder output, which leaves zero outputs.
        /// </summary>
        private void SyncOutputs(List<string> keys)
        {
            bool mustRebuild = keys.Count != Params.Output.Count;

            if (!mustRebuild)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    if (Params.Output[i].NickName != keys[i])
                    {
                        mustRebuild = true;
                        break;
                    }
                }
            }

            // _outputKeys is refreshed before the early return, so SolveInstance's loop always
            // uses this solve's keys.
            _outputKeys.Clear();
            _outputKeys.AddRange(keys);

            if (!mustRebuild) return;

            // Clearing and re-registering the outputs drops their existing connections. This is
            // why the rebuild is skipped whenever the keys already match.
            Params.Output.Clear();

            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];

                Param_GenericObject p = new Param_GenericObject
                {
                    Name = key,
                    NickName = key,
                    Description = "Content for " + key + ".",
                    Access = GH_ParamAccess.tree
                };

                Params.RegisterOutputParam(p);
            }

            Params.OnParametersChanged();
            // Changing parameters mid-solve needs a fresh solution. On that next solve the
            // nicknames match the keys, so SyncOutputs does not rebuild again.
            ExpireSolution(true);
        }

        /// <summary>
        /// Every variable-parameter request is refused, so only SyncOutputs adds or removes
        /// outputs.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;
        public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;
        public bool DestroyParameter(GH_ParameterSide side, int index) => false;
        public void VariableParameterMaintenance() { }

        protected override System.Drawing.Bitmap Icon => null;
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override Guid ComponentGuid =>
            new Guid("f3a0d4d5-6b58-4ef5-9f08-8cf5d1a6b2d4");
    }
}

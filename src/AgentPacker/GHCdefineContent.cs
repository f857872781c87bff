/*
 * Merges a list of AgentContentItem objects into one AgentContent dictionary keyed by item key.
 * TryGetContentItem unwraps each input. Items that share a key have their values concatenated in
 * input order under that key. Inputs that are not content items raise a warning and are skipped,
 * and items with blank keys are dropped silently.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCdefineContent : GH_Component
    {
        public GHCdefineContent()
            : base(
                "Define Content",
                "DefContent",
                "Builds an AgentContent dictionary from AgentContentItem inputs.",
                "Agent Packer",
                "Content")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Content Items",
                "I",
                "AgentContentItem objects to combine into one AgentContent dictionary.",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Content",
                "C",
                "AgentContent dictionary.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<IGH_Goo> inputItems = new List<IGH_Goo>();
            // With no input data the component ends without setting its output.
            if (!DA.GetDataList(0, inputItems))
                return;

            // Ordinal comparison makes keys case-sensitive, so "Height" and "height" become
            // separate entries.
            Dictionary<string, List<IGH_Goo>> contentDictionary =
                new Dictionary<string, List<IGH_Goo>>(StringComparer.Ordinal);

            for (int i = 0; i < inputItems.Count; i++)
            {
                if (!TryGetContentItem(inputItems[i], out AgentContentItem item))
                {
                    AddRuntimeMessage(
                        GH_RuntimeMessageLevel.Warning,
                        "Input item " + i + " is not an AgentContentItem.");
                    continue;
                }

                // A null item or a blank key is skipped without a warning, unlike an unrecognised
                // input.
                if (item == null || string.IsNullOrWhiteSpace(item.Key))
                    continue;

                // Duplicate keys accumulate: item A with key "w" and values [1,2], then item B
                // with key "w" and values [3], give "w": [1,2,3]. A key whose Values is null still
                // gets an empty list entry.
                if (!contentDictionary.ContainsKey(item.Key))
                    contentDictionary[item.Key] = new List<IGH_Goo>();

                if (item.Values != null)
                    contentDictionary[item.Key].AddRange(item.Values);
            }

            DA.SetData(0, new AgentContent(contentDictionary));
        }

        /// <summary>
        /// Checks a GH_ObjectWrapper around an item first, then falls back to the goo's
        /// ScriptVariable result. It returns false for null goo or any other type, and item is then
        /// null.
        /// </summary>
        private bool TryGetContentItem(IGH_Goo goo, out AgentContentItem item)
        {
            item = null;

            if (goo == null)
                return false;

            if (goo is GH_ObjectWrapper wrapper && wrapper.Value is AgentContentItem wrappedItem)
            {
                item = wrappedItem;
                return true;
            }

            object raw = goo.ScriptVariable();
            if (raw is AgentContentItem rawItem)
            {
                item = rawItem;
                return true;
            }

            return false;
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        public override Guid ComponentGuid =>
            new Guid("0b4a3f65-3d86-4d3e-8f9c-7a4d3d8e5b21");
    }
}

/*
 * Packs one local transform, a target tag filter and a center-plane tag into an "ACTION_TRANSFORM"
 * gene through AgentGeneInstruction's six-argument constructor. Null tags are coalesced to empty
 * strings before use, and an unwired transform input leaves the identity transform. When both tags
 * name the same thing, ignoring case, the component raises a Remark but still emits the gene.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// Creates a transform action gene (ACTION_TRANSFORM).
    /// </summary>
    public class GHCruleTransform : GH_Component
    {
        public GHCruleTransform()
            : base("Rule Transform", "RuleTransform", "Creates an ACTION_TRANSFORM gene instruction using one local Transform.", "Agent Packer", "Rules")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Target Tag", "T", "Optional tag filter. Leave empty to affect all content.", GH_ParamAccess.item, string.Empty);
            pManager.AddTextParameter("Center Tag", "C", "Tag of the center plane stored in geo content.", GH_ParamAccess.item, string.Empty);
            pManager.AddTransformParameter("Transform", "X", "Transform applied locally around the resolved Center Key plane.", GH_ParamAccess.item);
            // Index 2 is the transform; when it is unwired, GetData leaves the identity assigned
            // at declaration.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "ACTION_TRANSFORM gene instruction.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string targetTag = string.Empty;
            string centerKey = string.Empty;
            Transform transform = Transform.Identity;

            DA.GetData(0, ref targetTag);
            DA.GetData(1, ref centerKey);
            DA.GetData(2, ref transform);

            targetTag = targetTag ?? string.Empty;
            centerKey = centerKey ?? string.Empty;

            // Blank tags on either side skip the check, so the default pair of empty tags raises
            // nothing. Because case is ignored, "Frame" and "frame" count as the same.
            if (!string.IsNullOrWhiteSpace(targetTag) &&
                !string.IsNullOrWhiteSpace(centerKey) &&
                string.Equals(targetTag, centerKey, StringComparison.OrdinalIgnoreCase))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Target Tag and Center Key are the same. This is allowed, but it transforms only the reference item used as the local frame. This can cause accumulated frame drift in iterative/generative workflows.");
            }

            // The Ordinal comparer makes the key case-sensitive; "Transform" is the only entry.
            var parameters = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "Transform", transform }
            };

            // targetTag and centerKey are both strings passed by position, so swapping them would
            // still compile; keep them in the constructor's order.
            var gene = new AgentGeneInstruction(
                "ACTION_TRANSFORM",
                targetTag,
                centerKey,
                string.Empty,
                string.Empty,
                parameters);

            DA.SetData(0, gene);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Rule_Transformation;

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("d1c1fd07-ff7d-4b1c-8f4b-0f06ec8dfe51");
    }
}

/*
 * Packs a rule group and an optional affected tag into an "ACTION_KILL" gene, pairing the kill
 * with a collision rule through the group name; no kill logic runs here.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace AgentPacker
{
    /// <summary>
    /// Creates a kill action gene.
    /// </summary>
    public class GHCruleKill : GH_Component
    {
        public GHCruleKill()
            : base("Rule Kill", "RuleKill", "Creates a kill action gene. If Affected Tag is empty, the whole agent instance is killed.", "Agent Packer", "Rules")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // The default group here is "collision", unlike the escape component's empty default,
            // so the two pair only if a group is supplied explicitly.
            pManager.AddTextParameter("Rule Group", "G", "Rule group used to pair this kill action with a collision detection rule.", GH_ParamAccess.item, "collision");
            pManager.AddTextParameter("Affected Tag", "T", "Optional geo tag to kill. If empty, the whole agent instance is killed.", GH_ParamAccess.item, string.Empty);
            // Index 1 is the affected tag; only it is marked optional, while the rule group relies
            // on its default.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "Kill action gene.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string ruleGroup = "collision";
            string affectedTag = string.Empty;
            DA.GetData(0, ref ruleGroup);
            DA.GetData(1, ref affectedTag);


            // Only the affected tag is coalesced to an empty string; the rule group is stored
            // exactly as read, both in this case-sensitive dictionary and in the gene's RuleGroup.
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "ruleGroup", ruleGroup },
                { "AffectedTag", affectedTag ?? string.Empty }
            };

            var gene = new AgentGeneInstruction
            {
                Key = "ACTION_KILL",
                RuleGroup = ruleGroup,
                RequiresSubIteration = false,
                Parameters = parameters
            };

            DA.SetData(0, gene);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Rule_Kill;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("C639DA3B-EBE1-4DA2-A3C8-6B7B5A88B435");
    }
}

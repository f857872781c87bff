/*
 * Builds the Grasshopper component that packs rule group, affected tag, three axis flags,
 * multiplier and distance power into an "ACTION_ESCAPE" AgentGeneInstruction.
 * RuleActionEscape.Execute in this document consumes that gene. It checks the agent's collision
 * status against the rule group, averages the escape candidates weighted by distance power, and
 * zeroes the locked axes. It then scales by the multiplier and translates either the whole agent
 * or only the items whose tag matches. The component does no range checks; a negative distance
 * power is clamped to zero downstream.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace AgentPacker
{
    /// <summary>
    /// Creates an escape action gene.
    /// </summary>
    public class GHCruleActionEscape : GH_Component
    {
        public GHCruleActionEscape()
            : base("Rule Escape", "Escape", "Creates an escape action gene paired by ruleGroup with collision detection.", "Agent Packer", "Rules")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // An empty group makes RuleActionEscape.HasCollision accept a collision from any
            // group. A non-empty group must equal the blackboard's "collision_rule_group" ignoring
            // case, unless that entry is absent or blank.
            pManager.AddTextParameter("Rule Group", "G", "Shared rule group key used to pair this action with a collision detector.", GH_ParamAccess.item, string.Empty);
            // When this is blank, RuleActionEscape falls back to the gene's TargetTag, which is
            // set to the same value below. So the whole LocalGeoContent and the agent's
            // CurrentPlane are translated together.
            pManager.AddTextParameter("Affected Tag", "A", "Optional tag of content affected by escape. Leave empty to move the entire agent.", GH_ParamAccess.item, string.Empty);

            pManager.AddBooleanParameter("Free X", "X", "Allow escape movement in world X.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Free Y", "Y", "Allow escape movement in world Y.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Free Z", "Z", "Allow escape movement in world Z.", GH_ParamAccess.item, true);
            pManager.AddNumberParameter("Multiplier", "M", "Multiplier applied to the final escape vector.", GH_ParamAccess.item, 1.0);
            // Example with power 1: candidates (2,0,0) at distance 1 and (0,2,0) at distance 2 get
            // weights 1 and 0.5. The sum is (2,1,0) and the total weight is 1.5, giving
            // (1.333,0.667,0).
            pManager.AddNumberParameter("Distance Power", "D", "Vector weight power used when averaging escape vectors. 0 = equal weight, 1 = 1/d, 2 = 1/d^2.", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "Collision escape action gene.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string ruleGroup = string.Empty;
            string affectedTag = string.Empty;
            bool freeX = true;
            bool freeY = true;
            bool freeZ = true;
            double multiplier = 1.0;
            double distancePower = 1.0;

            DA.GetData(0, ref ruleGroup);
            DA.GetData(1, ref affectedTag);
            DA.GetData(2, ref freeX);
            DA.GetData(3, ref freeY);
            DA.GetData(4, ref freeZ);
            DA.GetData(5, ref multiplier);
            DA.GetData(6, ref distancePower);

            // The parameter dictionary ignores key case. The rule group and affected tag are
            // stored both as gene properties and as parameters, and each is coalesced to an empty
            // string so neither copy is null.
            AgentGeneInstruction gene = new AgentGeneInstruction
            {
                Key = "ACTION_ESCAPE",
                TargetTag = affectedTag ?? string.Empty,
                RuleGroup = ruleGroup ?? string.Empty,
                RequiresSubIteration = false,
                Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "ruleGroup", ruleGroup ?? string.Empty },
                    { "AffectedTag", affectedTag ?? string.Empty },
                    { "FreeX", freeX },
                    { "FreeY", freeY },
                    { "FreeZ", freeZ },
                    { "Multiplier", multiplier },
                    { "DistancePower", distancePower }
                }
            };

            DA.SetData(0, gene);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Rule_Escape;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        /// <summary>
        /// Grasshopper identifies saved instances of this component by this GUID, so changing it
        /// orphans existing definitions.
        /// </summary>
        public override Guid ComponentGuid => new Guid("E5C40DF7-0F6A-4E4C-9E0C-4E1F6F0E6F21");
    }
}

/*
 * Builds one gene instruction that asks the solver to test an agent's tagged content as a
 * collision proxy against neighbouring content. All four inputs are read as items with defaults,
 * so a gene is emitted even when nothing is connected. The gene carries its target tag and rule
 * group both as properties and in its Parameters dictionary, and is flagged with
 * RequiresSubIteration.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace AgentPacker
{
    public class GHCruleDetectCollisionProxy : GH_Component
    {
        public GHCruleDetectCollisionProxy()
          : base("Rule Detect Collision Proxy",
                 "RuleColProxy",
                 "Creates a collision proxy detection gene with ruleGroup support.",
                 "Agent Packer",
                 "Rules")
        {
        }

        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon_Rule_CollisionProxy; } }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Target Tag",
                "T",
                "Tag of the agent content to test as the collision proxy.",
                GH_ParamAccess.item,
                string.Empty
            );

            pManager.AddTextParameter(
                "Neighbor Tag",
                "N",
                "Optional tag of neighbor content to test against. Leave empty to test all content.",
                GH_ParamAccess.item,
                string.Empty
            );

            pManager.AddNumberParameter(
                "Clearance",
                "C",
                "Collision clearance distance.",
                GH_ParamAccess.item,
                0.0
            );

            pManager.AddTextParameter(
                "Rule Group",
                "G",
                "Shared rule group key used to pair this detector with action rules.",
                GH_ParamAccess.item,
                string.Empty
            );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Gene",
                "G",
                "Collision proxy detection gene.",
                GH_ParamAccess.item
            );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string targetTag = string.Empty;
            string neighborTag = string.Empty;
            double clearance = 0.0;
            string ruleGroup = string.Empty;

            // Read results are ignored, so an unconnected input keeps its default: empty tags,
            // zero clearance and an empty rule group.
            DA.GetData(0, ref targetTag);
            DA.GetData(1, ref neighborTag);
            DA.GetData(2, ref clearance);
            DA.GetData(3, ref ruleGroup);

            // The ?? guards ensure that no null string reaches the gene's properties or
            // parameters.
            AgentGeneInstruction gene = new AgentGeneInstruction
            {
                Key = "DETECT_COLLISION_PROXY",
                TargetTag = targetTag ?? string.Empty,
                RuleGroup = ruleGroup ?? string.Empty,
                RequiresSubIteration = true,
                Parameters = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase)
                {
                    { "TargetTag", targetTag ?? string.Empty },
                    { "NeighborTag", neighborTag ?? string.Empty },
                    { "Clearance", clearance },
                    { "ruleGroup", ruleGroup ?? string.Empty },
                    { "RequiresSubIteration", true }
                }
            };

            DA.SetData(0, gene);
        }

        public override GH_Exposure Exposure
        {
            // Secondary exposure places the component in the second section of its panel.
            get { return GH_Exposure.secondary; }
        }

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("2C3B7D79-6C51-4A07-A7B8-3F1F3A6E6C91"); }
        }
    }
}

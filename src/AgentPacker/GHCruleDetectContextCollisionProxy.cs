/*
 * Builds a gene instruction that asks the solver to test an agent's tagged point or curve proxy
 * against a named set of static context geometry. Those sets are the ones the Iteration Solver
 * collects from its Context Geo Sets input. Inputs are read as items with defaults, and the
 * collision mode is clamped to 0 or 1. An empty context key raises a warning but still yields a
 * gene. As with the neighbour collision rule, the tag and rule group are stored both as properties
 * and in a case-insensitive Parameters dictionary, with RequiresSubIteration set.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace AgentPacker
{
    public class GHCruleDetectContextCollisionProxy : GH_Component
    {
        public GHCruleDetectContextCollisionProxy()
          : base("Rule Detect Context Collision Proxy",
                 "RuleCtxCol",
                 "Creates a context collision proxy detection gene. Tests agent point/curve proxies against named static context geometry.",
                 "Agent Packer",
                 "Rules")
        {
        }

        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.Icon_Rule_ContextCollisionProxy; } }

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
                "Context Key",
                "K",
                "Name/key of the static context geometry set to test against.",
                GH_ParamAccess.item,
                string.Empty
            );

            pManager.AddTextParameter(
                "Context Tag",
                "C",
                "Optional tag filter for context geometry. Leave empty to test all geometry in the context set.",
                GH_ParamAccess.item,
                string.Empty
            );

            pManager.AddNumberParameter(
                "Clearance",
                "D",
                "Collision clearance distance.",
                GH_ParamAccess.item,
                0.0
            );
            // Only 0 and 1 are meaningful; SolveInstance clamps any other value into that range.
            pManager.AddIntegerParameter(
            "Collision Mode",
            "M",
            "Collision mode. 0 = proximity shell, 1 = solid closed context.",
            GH_ParamAccess.item,
            0
            );
            pManager.AddTextParameter(
                "Rule Group",
                "G",
                "Shared rule group key used to pair this detector with action rules such as Escape or Kill.",
                GH_ParamAccess.item,
                string.Empty
            );
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Gene",
                "G",
                "Context collision proxy detection gene.",
                GH_ParamAccess.item
            );
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string targetTag = string.Empty;
            string contextKey = string.Empty;
            string contextTag = string.Empty;
            double clearance = 0.0;
            int collisionMode = 0;
            string ruleGroup = string.Empty;

            // Read results are ignored, so unconnected inputs keep their defaults: empty strings,
            // zero clearance and mode 0.
            DA.GetData(0, ref targetTag);
            DA.GetData(1, ref contextKey);
            DA.GetData(2, ref contextTag);
            DA.GetData(3, ref clearance);
            DA.GetData(4, ref collisionMode);
            DA.GetData(5, ref ruleGroup);

            // Clamps the mode into 0..1, so -2 becomes 0 and 5 becomes 1, and the gene never
            // carries any other mode.
            if (collisionMode < 0) collisionMode = 0;
            if (collisionMode > 1) collisionMode = 1;

            // Whitespace-only keys also trigger the warning. The gene is still produced, so a
            // missing key shows up only as this warning and does not stop the component.
            if (string.IsNullOrWhiteSpace(contextKey))
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Context Key is empty. This rule will not find a context geometry set."
                );
            }

            // ContextKey and ContextTag exist only in Parameters, while TargetTag and RuleGroup
            // are also set as properties on the gene.
            AgentGeneInstruction gene = new AgentGeneInstruction
            {
                Key = "DetectContextCollisionProxy",
                TargetTag = targetTag ?? string.Empty,
                RuleGroup = ruleGroup ?? string.Empty,
                RequiresSubIteration = true,
                Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "TargetTag", targetTag ?? string.Empty },
                    { "ContextKey", contextKey ?? string.Empty },
                    { "ContextTag", contextTag ?? string.Empty },
                    { "Clearance", clearance },
                    { "CollisionMode", collisionMode },
                    { "ruleGroup", ruleGroup ?? string.Empty },
                    { "RequiresSubIteration", true }
            }
            };

            DA.SetData(0, gene);
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("8B7B8B5A-047E-4D46-9E34-65E6B5C96F6A"); }
        }
    }
}

/*
 * Produces an "ACTION_EXPAND" gene from a child base-plane tag, a parent expansion-plane tag, a
 * per-plane spawn count and optional extra child transforms. SolveInstance normalizes the inputs
 * before packing them. An empty transform list becomes a single identity transform, and spawn
 * counts below one are raised to one. The child tag travels as the gene's CenterKey, while the
 * plane tag, count and transform list go into the parameter dictionary.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace AgentPacker
{
    /// <summary>
    /// Creates an expansion gene that instantiates child agents from matching parent expansion planes.
    /// </summary>
    public class GHCruleExpansion : GH_Component
    {
        public GHCruleExpansion()
            : base("Rule Expansion", "RuleExpand", "Creates an expansion gene that spawns child agents from matching parent expansion planes.", "Agent Packer", "Rules")
        { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Center Tag", "C", "Tag of the child base plane in GeoContent.", GH_ParamAccess.item, "basePlane");
            pManager.AddTextParameter("Expansion Plane Tag", "E", "Tag of the parent expansion plane in GeoContent. All matching planes are used.", GH_ParamAccess.item, "expansionPlane");
            pManager.AddIntegerParameter("Spawn Count", "N", "Number of child agents to spawn per matching expansion plane.", GH_ParamAccess.item, 1);
            // The index returned here is kept so the Optional flag lands on this list input; the
            // other three inputs rely on their defaults instead.
            int transformIndex = pManager.AddTransformParameter("Child Transforms", "T", "Optional list of extra transforms applied to spawned children after plane alignment. Transforms are reused per expansion plane by index.", GH_ParamAccess.list);
            pManager[transformIndex].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "Expansion gene instruction.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string centerKey = "basePlane";
            string expansionPlaneKey = "expansionPlane";
            int spawnCount = 1;
            var childTransforms = new List<Transform>();

            DA.GetData(0, ref centerKey);
            DA.GetData(1, ref expansionPlaneKey);
            DA.GetData(2, ref spawnCount);
            DA.GetDataList(3, childTransforms);
            // With no wired transforms the list holds exactly one identity, so the gene never
            // carries an empty ChildTransforms list.
            if (childTransforms.Count == 0) childTransforms.Add(Transform.Identity);

            // Zero or negative counts are clamped, e.g. -3 becomes 1; there is no upper bound.
            if (spawnCount < 1) spawnCount = 1;

            // TargetTag is left empty. Unlike the escape gene, this parameter dictionary uses the
            // default case-sensitive key comparer, so keys must be looked up with exactly this
            // casing.
            AgentGeneInstruction gene = new AgentGeneInstruction
            {
                Key = "ACTION_EXPAND",
                CenterKey = centerKey,
                TargetTag = string.Empty,
                Parameters = new Dictionary<string, object>
                {
                    { "ExpansionPlaneKey", expansionPlaneKey },
                    { "SpawnCount", spawnCount },
                    { "ChildTransforms", childTransforms }
                }
            };

            DA.SetData(0, gene);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Rule_Expand;
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public override Guid ComponentGuid => new Guid("1B7D3DD2-B405-470E-A0DB-159543D5B247");
    }
}

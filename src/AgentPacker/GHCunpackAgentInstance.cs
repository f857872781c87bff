/*
 * Reads one AgentInstance and outputs its definition's AgentName and its LocalGeoContent. It
 * returns without setting outputs when the input is missing or resolves to null. An agent with no
 * Definition yields an empty name instead of being skipped.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    /// <summary>
    /// Unpacks an AgentInstance into its definition name and mutated geo content.
    /// </summary>
    public class GHCunpackAgentInstance : GH_Component
    {
        public GHCunpackAgentInstance()
            : base(
                "Unpack Agent Instance",
                "UnpackAgent",
                "Unpacks an AgentInstance into definition name and mutated GeoContent.",
                "Agent Packer",
                "Agent")
        {
        }

        public override Guid ComponentGuid => new Guid("67A91F1B-1F4B-47A5-B342-76C94C4E1F24");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "AgentInstance",
                "A",
                "AgentInstance to unpack.",
                GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "AgentName",
                "N",
                "Name of the underlying AgentDefinition.",
                GH_ParamAccess.item);

            pManager.AddGenericParameter(
                "GeoContent",
                "G",
                "Mutated local AgentGeoContent.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AgentInstance agent = null;

            // GetData returns false when nothing usable arrives. The null check after it covers
            // input that is accepted but holds no agent.
            if (!DA.GetData(0, ref agent))
                return;

            if (agent == null)
                return;

            // Falling back to an empty string keeps the name output populated whenever an agent
            // exists, even without a Definition.
            string agentName = agent.Definition != null
                ? agent.Definition.AgentName
                : string.Empty;

            DA.SetData(0, agentName);
            DA.SetData(1, agent.LocalGeoContent);
        }
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Agent_UnpackAgent;
    }
}

/*
 * Packages an agent name, an optional AgentGeoContent and a list of gene instructions into one
 * AgentDefinition. SolveInstance reads the three inputs in order, then unwraps the geometry and
 * the genes through two recursive helpers that peel off GH_ObjectWrapper and IGH_Goo layers. It
 * writes the definition to the single output and adds a remark counting genes and geo items. A
 * missing or unrecognised geometry input leaves the content null but does not stop the solve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCdefineAgent : GH_Component
    {
        public GHCdefineAgent()
            : base(
                "Define Agent",
                "DefAgent",
                "Creates an AgentDefinition instance.",
                "Agent Packer",
                "Agent")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Agent Name",
                "N",
                "Name of the agent definition.",
                GH_ParamAccess.item,
                "Agent");

            pManager.AddGenericParameter(
                "Geo Content",
                "GC",
                "AgentGeoContent used as the agent archetype geometry.",
                GH_ParamAccess.item);

            pManager.AddGenericParameter(
                "DNA",
                "DNA",
                "Ordered list of gene instructions.",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Agent Definition",
                "A",
                "Created AgentDefinition instance.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string agentName = "Agent";
            // If the name input delivers no data, the solve ends with no output. The "Agent"
            // fallback below applies only when a value arrives but is blank.
            if (!DA.GetData(0, ref agentName))
                return;

            if (string.IsNullOrWhiteSpace(agentName))
                agentName = "Agent";

            // geoContent stays null when input 1 is empty or holds something that does not unwrap
            // to AgentGeoContent, and the definition is still built with it.
            AgentGeoContent geoContent = null;
            object geoGoo = null;
            if (DA.GetData(1, ref geoGoo))
                geoContent = ExtractGeoContent(geoGoo);

            List<AgentGeneInstruction> dna = new List<AgentGeneInstruction>();
            List<object> rawDna = new List<object>();

            // Each raw entry may be a gene, a wrapper, a goo or a nested collection.
            // AddGenesFromObject flattens all of them into dna in input order.
            if (DA.GetDataList(2, rawDna))
            {
                for (int i = 0; i < rawDna.Count; i++)
                    AddGenesFromObject(rawDna[i], dna);
            }

            AgentDefinition agentDefinition = new AgentDefinition(agentName, geoContent, dna);

            // The item count reads 0 when either the content or its Items list is null, so the
            // remark never dereferences null.
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Remark,
                "Packaged AgentDefinition with " +
                dna.Count +
                " gene(s) and " +
                (geoContent != null && geoContent.Items != null ? geoContent.Items.Count : 0) +
                " geo item(s).");

            DA.SetData(0, agentDefinition);
        }

        /// <summary>
        /// Peels layers recursively until a known type appears. A direct AgentGeoContent is
        /// returned as is, a wrapper recurses into Value, and any other goo recurses into its
        /// ScriptVariable result. For example, a GH_ObjectWrapper around an AgentGeoContent returns
        /// the inner object after one recursion. Anything else gives null.
        /// </summary>
        private static AgentGeoContent ExtractGeoContent(object source)
        {
            if (source == null)
                return null;

            if (source is AgentGeoContent direct)
                return direct;

            if (source is GH_ObjectWrapper wrapped)
                return ExtractGeoContent(wrapped.Value);

            if (source is IGH_Goo goo)
                return ExtractGeoContent(goo.ScriptVariable());

            return null;
        }

        /// <summary>
        /// Uses the same peeling as ExtractGeoContent and also flattens collections. A typed gene
        /// sequence is added directly, with null entries skipped. An untyped enumerable is walked
        /// item by item, so nested lists flatten in order: [[g1, g2], g3] gives g1, g2, g3. Strings
        /// are rejected before the walk so their characters are never visited.
        /// </summary>
        private static void AddGenesFromObject(object source, List<AgentGeneInstruction> genes)
        {
            // A null source or a null target list does nothing, with no message.
            if (source == null || genes == null)
                return;

            if (source is AgentGeneInstruction gene)
            {
                genes.Add(gene);
                return;
            }

            if (source is GH_ObjectWrapper wrapped)
            {
                AddGenesFromObject(wrapped.Value, genes);
                return;
            }

            if (source is IGH_Goo goo)
            {
                AddGenesFromObject(goo.ScriptVariable(), genes);
                return;
            }

            if (source is IEnumerable<AgentGeneInstruction> typedGenes)
            {
                foreach (AgentGeneInstruction item in typedGenes)
                {
                    if (item != null)
                        genes.Add(item);
                }

                return;
            }

            if (!(source is IEnumerable enumerable) || source is string)
                return;

            foreach (var item in enumerable)
                AddGenesFromObject(item, genes);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Icon_Agent_DefineAgent;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so changing it
        /// detaches existing instances.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("4f9efb98-7568-488b-9f16-9b2adfe42b65");
    }
}

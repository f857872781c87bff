/*
 * Runs a single solver step on an AgentDefinition cut down to its first N genes and outputs the
 * resulting instance with a short text log. The definition's DNA is copied into a new
 * AgentDefinition with null genes dropped. That definition is wrapped in an AgentInstance at
 * WorldXY and passed to AgentSolver.Step with one sub-iteration. When the input is null or has no
 * GeoContent, only the log output is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace AgentPacker
{
    public class GHC1IterationSolver : GH_Component
    {
        public GHC1IterationSolver()
            : base("1IterationSolver", "1IterSolver", "Runs the first N genes of an AgentDefinition through AgentSolver.", "Agent Packer", "Solver")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("7F2E8D4D-5F9A-4DF9-9E73-31C5B5E7E6A1"); }
        }

        protected override Bitmap Icon
        {
            get { return null; }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("AgentDefinition", "D", "AgentDefinition to solve.", GH_ParamAccess.item);
            pManager.AddIntegerParameter("RuleCount", "N", "Number of genes to execute.", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("AgentInstance", "A", "Solved AgentInstance.", GH_ParamAccess.item);
            pManager.AddTextParameter("Log", "L", "Debug log.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AgentDefinition definition = null;
            int ruleCount = 1;
            // Without a definition the component returns before setting either output.
            if (!DA.GetData(0, ref definition))
                return;
            // If the count input cannot be read, ruleCount keeps its default of 1.
            DA.GetData(1, ref ruleCount);

            List<string> log = new List<string>();
            if (definition == null)
            {
                log.Add("Input AgentDefinition is null.");
                DA.SetDataList(1, log);
                return;
            }

            if (definition.GeoContent == null)
            {
                log.Add("AgentDefinition has no GeoContent.");
                DA.SetDataList(1, log);
                return;
            }

            IReadOnlyList<AgentGeneInstruction> genes = definition.DNA;
            int availableGenes = genes != null ? genes.Count : 0;
            // The count is clamped to the available genes so genes[i] stays in range. For example,
            // N = 5 with 3 genes runs 3, and N = -2 runs 0. Null DNA gives 0 available genes, so
            // the loop never touches genes.
            int runCount = Math.Max(0, Math.Min(ruleCount, availableGenes));

            List<AgentGeneInstruction> limitedGenes = new List<AgentGeneInstruction>();
            // Null genes are skipped, so the definition passed to the solver can hold fewer genes
            // than the "Genes executed" count in the log.
            for (int i = 0; i < runCount; i++)
            {
                AgentGeneInstruction gene = genes[i];
                if (gene != null)
                    limitedGenes.Add(gene);
            }

            // The cut-down DNA goes into a new definition, so the input definition's DNA is left
            // as it was.
            AgentDefinition limitedDefinition = new AgentDefinition(definition.AgentName, definition.GeoContent, limitedGenes);
            AgentInstance instance = new AgentInstance(limitedDefinition, Plane.WorldXY, limitedDefinition.GeoContent);

            AgentSolver solver = new AgentSolver();
            AgentSolverSettings settings = new AgentSolverSettings();
            // One sub-iteration together with one Step call limits the run to a single pass.
            settings.SubIterations = 1;

            List<AgentInstance> solved = solver.Step(new List<AgentInstance> { instance }, settings);
            // Only the first returned instance is kept. When the solver returns nothing, result is
            // null and output 0 carries no data.
            AgentInstance result = solved != null && solved.Count > 0 ? solved[0] : null;

            log.Add("Agent: " + definition.AgentName);
            log.Add("Genes available: " + availableGenes.ToString());
            log.Add("Genes executed: " + runCount.ToString());
            log.Add("Solver returned instance: " + (result != null).ToString());

            DA.SetData(0, result);
            DA.SetDataList(1, log);
        }
    }
}

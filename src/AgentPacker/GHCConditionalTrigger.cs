/*
 * Copies an incoming AgentGeneInstruction and sets the given trigger expression on the copy,
 * leaving the input gene as it was. The copy takes its key, tags, keys, parameters, rule group,
 * sub-iteration flag and previous trigger from the source. The new expression is then set last.
 * The expression text is stored as given, without being parsed here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;

namespace AgentPacker
{
    public class GHCConditionalTrigger : GH_Component
    {
        public GHCConditionalTrigger()
            : base(
                  "Conditional Trigger",
                  "CondTrigger",
                  "Append an iteration-based trigger condition to an AgentGeneInstruction.",
                  "Agent Packer",
                  "Rules")
        {
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B4A5670F-4B6E-4E1A-86D5-5B9F196D6A31"); }
        }

        protected override System.Drawing.Bitmap Icon => AgentPacker.Properties.Resources.Icon_Rule_ConditionalTrigger;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "Input AgentGeneInstruction.", GH_ParamAccess.item);
            pManager.AddTextParameter(
                "Expression",
                "E",
                "Trigger expression using n as current iteration. Example: n mod 2 == 0",
                GH_ParamAccess.item,
                string.Empty);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "AgentGeneInstruction with trigger condition appended.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            AgentGeneInstruction gene = null;
            string expression = string.Empty;

            if (!DA.GetData(0, ref gene))
                return;

            // The expression input is optional. An unread input keeps the empty default.
            DA.GetData(1, ref expression);

            if (gene == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input gene is null.");
                return;
            }

            // Working on a copy keeps the SetTriggerCondition call below from changing the gene
            // object that arrived at the input.
            AgentGeneInstruction output = DuplicateGene(gene);
            // This call comes after DuplicateGene has already copied the source's trigger, so the
            // typed expression is the last value set on the copy.
            output.SetTriggerCondition(expression ?? string.Empty);
            DA.SetData(0, output);
        }

        private static AgentGeneInstruction DuplicateGene(AgentGeneInstruction source)
        {
            // The dictionary is copied as a new instance with an ordinal comparer, whatever
            // comparer the source used. The parameter values are shared with the source, not
            // copied.
            Dictionary<string, object> paramsCopy = source.Parameters != null
                ? new Dictionary<string, object>(source.Parameters, StringComparer.Ordinal)
                : new Dictionary<string, object>(StringComparer.Ordinal);

            // Argument order here is Key, TargetTag, CenterKey, InputKey, OutputKey, read from the
            // source's properties.
            AgentGeneInstruction gene = new AgentGeneInstruction(
                source.Key,
                source.TargetTag,
                source.CenterKey,
                source.InputKey,
                source.OutputKey,
                paramsCopy);

            // These three settings are not constructor arguments, so they are copied separately to
            // make the copy match the source.
            gene.SetRuleGroup(source.GetRuleGroup());
            gene.SetRequiresSubIteration(source.GetRequiresSubIteration());
            gene.SetTriggerCondition(source.GetTriggerCondition());

            return gene;
        }
    }
}

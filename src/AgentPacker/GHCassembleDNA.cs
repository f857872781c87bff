/*
 * A Grasshopper component with a user-adjustable number of item inputs. It gathers
 * AgentGeneInstruction objects from every input, in input order, into one list output. Each input
 * value is unwrapped recursively through object wrappers, Goo script values and enumerables, and
 * anything that is not a gene is ignored. The IGH_VariableParameterComponent members allow only
 * input parameters to be added or removed, always keep at least one, and renumber nicknames as G1,
 * G2 and so on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace AgentPacker
{
    public class GHCassembleDNA : GH_Component, IGH_VariableParameterComponent
    {
        public GHCassembleDNA()
          : base("Assemble DNA", "DNA", "Combines rule gene instructions into an ordered DNA stack.", "Agent Packer", "Rules")
        {
        }

        /// <summary>
        /// Only one input exists at first. Further inputs come from the variable-parameter members
        /// below.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Gene", "G", "Ordered gene instruction.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("DNA", "DNA", "Ordered list of gene instructions.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<AgentGeneInstruction> genes = new List<AgentGeneInstruction>();

            // Gene order follows input order. An input with no data is skipped rather than ending
            // the loop.
            for (int i = 0; i < Params.Input.Count; i++)
            {
                object geneObj = null;
                if (!DA.GetData(i, ref geneObj))
                    continue;

                AddGenesFromObject(geneObj, genes);
            }

            // A Blank-level message shows the gene count on the component without raising a
            // warning.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Assembled DNA with " + genes.Count + " gene(s).");
            DA.SetDataList(0, genes);
        }

        /// <summary>
        /// The checks run in a fixed order: a gene itself, GH_ObjectWrapper, IGH_Goo via
        /// ScriptVariable, a typed gene sequence, then any other enumerable. Values that match none
        /// of these are dropped silently.
        /// </summary>
        private static void AddGenesFromObject(object source, List<AgentGeneInstruction> genes)
        {
            if (source == null || genes == null)
                return;

            AgentGeneInstruction direct = source as AgentGeneInstruction;
            if (direct != null)
            {
                genes.Add(direct);
                return;
            }

            GH_ObjectWrapper wrapper = source as GH_ObjectWrapper;
            if (wrapper != null)
            {
                AddGenesFromObject(wrapper.Value, genes);
                return;
            }

            IGH_Goo goo = source as IGH_Goo;
            if (goo != null)
            {
                AddGenesFromObject(goo.ScriptVariable(), genes);
                return;
            }

            IEnumerable<AgentGeneInstruction> typedEnumerable = source as IEnumerable<AgentGeneInstruction>;
            if (typedEnumerable != null)
            {
                // Genes from a typed sequence are added directly, with null entries skipped and no
                // further unwrapping.
                foreach (AgentGeneInstruction gene in typedEnumerable)
                {
                    if (gene != null)
                        genes.Add(gene);
                }
                return;
            }

            IEnumerable enumerable = source as IEnumerable;
            // Strings are excluded because they enumerate their characters, and none of those
            // could ever be a gene.
            if (enumerable != null && !(source is string))
            {
                foreach (object item in enumerable)
                    AddGenesFromObject(item, genes);
                return;
            }
        }

        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Removal is refused when only one input is left, so the component always keeps at
            // least one gene input.
            return side == GH_ParameterSide.Input && Params.Input.Count > 1;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input)
                return null;

            // New inputs use item access, like the first input, so each one supplies a single
            // value per solution.
            Param_GenericObject param = new Param_GenericObject();
            param.Name = "Gene";
            param.NickName = "G";
            param.Description = "Gene instruction.";
            param.Access = GH_ParamAccess.item;
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return side == GH_ParameterSide.Input && Params.Input.Count > 1;
        }

        public void VariableParameterMaintenance()
        {
            // Names are rebuilt after every insert or remove, so three inputs end up as G1, G2 and
            // G3, whatever order they were added in.
            for (int i = 0; i < Params.Input.Count; i++)
            {
                Params.Input[i].Name = "Gene";
                Params.Input[i].NickName = "G" + (i + 1).ToString();
                Params.Input[i].Description = "Gene instruction.";
                Params.Input[i].Access = GH_ParamAccess.item;
            }
        }

        protected override System.Drawing.Bitmap Icon => AgentPacker.Properties.Resources.Icon_Rule_DNA;

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("7e65bb32-0eec-43e6-8f18-2c047d7e69e8"); }
        }
    }
}

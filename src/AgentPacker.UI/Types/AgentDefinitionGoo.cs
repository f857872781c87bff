/*
 * Wraps an AgentDefinition as Grasshopper goo: it is valid only while it holds a definition, and
 * it accepts either a bare definition or any goo that unwraps to one.
 */
using Grasshopper.Kernel.Types;

namespace AgentPacker.UI
{
    /// <summary>
    /// Carries one AgentDefinition along Grasshopper wires.
    /// </summary>
    public class AgentDefinitionGoo : GH_Goo<AgentDefinition>
    {
        #region Constructors

        public AgentDefinitionGoo()
        {
        }

        public AgentDefinitionGoo(AgentDefinition definition)
            : base(definition)
        {
        }

        #endregion

        #region GH_Goo implementation

        public override bool IsValid
        {
            get { return this.Value != null; }
        }

        public override string TypeName
        {
            get { return "Agent Definition"; }
        }

        public override string TypeDescription
        {
            get { return "A reusable AgentDefinition registry item."; }
        }

        public override IGH_Goo Duplicate()
        {
            // Wraps the same AgentDefinition object rather than a copy, so a change made through
            // either goo shows in both.
            return new AgentDefinitionGoo(this.Value);
        }

        public override string ToString()
        {
            return this.Value == null ? "Null AgentDefinition" : this.Value.ToString();
        }

        /// <summary>
        /// Takes an AgentDefinition, or a goo holding one such as the GH_ObjectWrapper that Define Agent puts out.
        /// </summary>
        public override bool CastFrom(object source)
        {
            IGH_Goo goo = source as IGH_Goo;
            // Other goo is unwrapped through ScriptVariable first. Anything that is not an
            // AgentDefinition, null included, returns false and leaves Value untouched.
            AgentDefinition definition = (goo != null ? goo.ScriptVariable() : source) as AgentDefinition;
            if (definition == null)
                return false;

            this.Value = definition;
            return true;
        }

        #endregion
    }
}

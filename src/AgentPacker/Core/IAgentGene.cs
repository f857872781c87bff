/*
 * Contract for a named step that Execute runs on one agent, given the solver context.
 */
namespace AgentPacker
{
    public interface IAgentGene
    {
        string Name { get; }
        void Execute(AgentSolverContext context, AgentInstance agent);
    }
}

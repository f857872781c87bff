/*
 * Routes one gene to its rule by comparing the gene key, ignoring case, against six fixed names,
 * then calls that rule's Execute with the agent, the gene and the context, in that order. A null
 * gene returns at once. A null key is treated as empty, and a key that matches none of the names
 * does nothing.
 */
using System;

namespace AgentPacker
{
    /// <summary>
    /// Centralized dispatcher for supported AgentGeneInstruction keys.
    /// Interprets the gene key and delegates to the correct rule executor.
    /// </summary>
    public static class AgentGeneDispatcher
    {
        public static void Dispatch(AgentSolverContext context, AgentInstance agent, AgentGeneInstruction gene)
        {
            if (gene == null) return;
            string key = gene.Key ?? string.Empty;

            if (string.Equals(key, "ACTION_TRANSFORM", StringComparison.OrdinalIgnoreCase))
            {
                RuleActionTransformation.Execute(agent, gene, context);
            }
            else if (string.Equals(key, "ACTION_EXPAND", StringComparison.OrdinalIgnoreCase))
            {
                RuleActionExpansion.Execute(agent, gene, context);
            }
            else if (string.Equals(key, "DETECT_COLLISION_PROXY", StringComparison.OrdinalIgnoreCase))
            {
                RuleDetectionCollisionProxy.Execute(agent, gene, context);
            }
            else if (string.Equals(key, "ACTION_ESCAPE", StringComparison.OrdinalIgnoreCase))
            {
                RuleActionEscape.Execute(agent, gene, context);
            }
            else if (string.Equals(key, "ACTION_KILL", StringComparison.OrdinalIgnoreCase))
            {
                RuleActionKill.Execute(agent, gene, context);
            }
            else if (string.Equals(key, "DetectContextCollisionProxy", StringComparison.OrdinalIgnoreCase))
            {
                RuleDetectionContextCollisionProxy.Execute(agent, gene, context);
            }
            // Unknown keys are fail-safe: they stay inert and the agent keeps running.
        }
    }
}

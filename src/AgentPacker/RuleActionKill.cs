/*
 * Kills an agent, or strips tagged items from it, when its blackboard reports a collision. It also
 * needs the collision's rule group to agree with the gene's. Execute passes through null, killed,
 * active, collision and rule-group checks in that order. The gene's AffectedTag parameter then
 * picks between killing the whole agent and removing matching items. If removing items leaves the
 * content empty, the agent is killed as a whole.
 */
using System;

namespace AgentPacker
{
    public static class RuleActionKill
    {
        public static void Execute(
            AgentInstance agent,
            AgentGeneInstruction gene,
            AgentSolverContext context)
        {
            if (agent == null || gene == null)
                return;

            if (agent.IsKilled)
                return;

            if (!agent.IsActive)
                return;

            // Collision must be reported before the rule group is compared.
            if (!HasCollision(agent))
                return;

            if (!HasMatchingRuleGroup(agent, gene))
                return;

            var affectedTag = GetAffectedTag(gene);

            // Only an exactly empty tag kills the whole agent; a whitespace-only tag still goes to
            // RemoveByTag.
            if (affectedTag == string.Empty)
            {
                KillWholeAgent(agent);
            }
            else
            {
                KillAffectedTag(agent, affectedTag);
            }
        }

        /// <summary>
        /// Reads "collision_status" as a bool, or as text that bool.TryParse accepts ("True",
        /// "true"); any other value or a missing key counts as no collision.
        /// </summary>
        private static bool HasCollision(
            AgentInstance agent)
        {
            if (agent.Blackboard == null)
                return false;

            if (!agent.Blackboard.TryGetValue("collision_status", out var statusObj))
                return false;

            if (statusObj is bool flag)
                return flag;

            return bool.TryParse(Convert.ToString(statusObj), out var parsed) && parsed;
        }

        /// <summary>
        /// The gene's group comes from RuleGroup or else its "ruleGroup" parameter; the agent's
        /// comes from "collision_rule_group" or else "ruleGroup". A blank group on either side
        /// matches everything; otherwise the comparison ignores case.
        /// </summary>
        private static bool HasMatchingRuleGroup(
            AgentInstance agent,
            AgentGeneInstruction gene)
        {
            var geneRuleGroup = gene.RuleGroup;

            if (string.IsNullOrWhiteSpace(geneRuleGroup))
                geneRuleGroup = GetStringParameter(gene, "ruleGroup");

            if (string.IsNullOrWhiteSpace(geneRuleGroup))
                return true;

            var collisionRuleGroup = GetBlackboardString(agent, "collision_rule_group");

            if (string.IsNullOrWhiteSpace(collisionRuleGroup))
                collisionRuleGroup = GetBlackboardString(agent, "ruleGroup");

            if (string.IsNullOrWhiteSpace(collisionRuleGroup))
                collisionRuleGroup = GetBlackboardString(agent, "ruleGroup");

            if (string.IsNullOrWhiteSpace(collisionRuleGroup))
                return true;

            return string.Equals(
                geneRuleGroup,
                collisionRuleGroup,
                StringComparison.OrdinalIgnoreCase);
        }

        private static string GetAffectedTag(AgentGeneInstruction gene)
        {
            return GetStringParameter(gene, "AffectedTag") ?? string.Empty;
        }

        /// <summary>
        /// Sets both flags and, when a blackboard exists, records "kill_status" so later readers
        /// can see the kill.
        /// </summary>
        private static void KillWholeAgent(AgentInstance agent)
        {
            if (agent == null)
                return;

            agent.IsKilled = true;
            agent.IsActive = false;

            if (agent.Blackboard != null)
                agent.Blackboard["kill_status"] = true;
        }

        /// <summary>
        /// Removes every item with the tag, then escalates to a whole-agent kill if nothing
        /// remains.
        /// </summary>
        private static void KillAffectedTag(
            AgentInstance agent,
            string affectedTag)
        {
            if (agent.LocalGeoContent == null)
                return;

            agent.LocalGeoContent.RemoveByTag(affectedTag);

            if (agent.LocalGeoContent.Items == null ||
                agent.LocalGeoContent.Items.Count == 0)
            {
                KillWholeAgent(agent);
            }
        }

        /// <summary>
        /// Exact-key lookup only; a missing or null value becomes an empty string.
        /// </summary>
        private static string GetStringParameter(
            AgentGeneInstruction gene,
            string key)
        {
            if (gene.Parameters == null || string.IsNullOrWhiteSpace(key))
                return string.Empty;

            if (!gene.Parameters.TryGetValue(key, out var value) || value == null)
                return string.Empty;

            return Convert.ToString(value);
        }

        /// <summary>
        /// Blackboard counterpart of GetStringParameter: exact key, empty string for missing or
        /// null values.
        /// </summary>
        private static string GetBlackboardString(
            AgentInstance agent,
            string key)
        {
            if (agent.Blackboard == null || string.IsNullOrWhiteSpace(key))
                return string.Empty;

            if (!agent.Blackboard.TryGetValue(key, out var value) || value == null)
                return string.Empty;

            return Convert.ToString(value);
        }
    }
}

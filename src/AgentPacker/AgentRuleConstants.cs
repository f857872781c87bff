/*
 * Holds the shared string keys and integer codes that agent rules agree on, grouped by use: keys
 * for entries on an agent's blackboard, keys for values read from a gene instruction, action
 * identifiers, and kill-scale codes. The context collision detector in this document reads its
 * TargetTag, ContextKey, ContextTag, Clearance and CollisionMode values under the same spellings
 * as the Parameters constants. It writes its results under the Blackboard keys.
 */
namespace AgentPacker
{
    public static class AgentRuleConstants
    {
        /// <summary>
        /// Keys for collision and kill results on an agent's blackboard. The context collision
        /// detector clears or resets every key here except kill_status before each run, and fills
        /// them when it finds contact.
        /// </summary>
        public static class Blackboard
        {
            public const string CollisionStatus = "collision_status";
            public const string EscapeVector = "escape_vector";
            public const string CollidingContentKey = "colliding_content_key";
            public const string CollidingAgentId = "colliding_agent_id";
            public const string CollisionPoint = "collision_point";
            public const string CollisionDistance = "collision_distance";
            public const string CollisionRuleGroup = "collision_rule_group";
            public const string KillStatus = "kill_status";
        }

        public static class Parameters
        {
            public const string RuleGroup = "ruleGroup";
            public const string RequiresSubIteration = "RequiresSubIteration";
            public const string Transform = "Transform";
            public const string TargetTag = "TargetTag";
            public const string NeighborTag = "NeighborTag";
            public const string Clearance = "Clearance";
            public const string AffectedTag = "AffectedTag";
            public const string TriggerCondition = "triggerCondition";
            public const string ContextKey = "ContextKey";
            public const string ContextTag = "ContextTag";
            public const string CollisionMode = "CollisionMode";
        }

        public static class Actions
        {
            public const string ActionTransform = "ACTION_TRANSFORM";
            public const string ActionExpand = "ACTION_EXPAND";
            public const string DetectCollisionProxy = "DETECT_COLLISION_PROXY";
            public const string DetectCollisionMesh = "DETECT_COLLISION_MESH";
            public const string ActionEscape = "ACTION_ESCAPE";
            public const string ActionKill = "ACTION_KILL";
            public const string DetectContextCollisionProxy = "DetectContextCollisionProxy";
        }

        /// <summary>
        /// Plain int codes, not an enum: 0 selects the whole agent and 1 selects specific content.
        /// Any other number matches neither constant.
        /// </summary>
        public static class KillScale
        {
            public const int EntireAgent = 0;
            public const int SpecificContent = 1;
        }
    }
}

/*
 * Holds the description text shown for each AgentPacker component. Each entry is a const string,
 * and several are built from literals joined with +, which the compiler still folds into a single
 * constant. The components pass these strings as the description argument of the GH_Component
 * constructor. The long AgentDefinition entry doubles as a user guide to the recipe language:
 * trigger conditions, Core Detectors, Bridge and Pulse control flow, and queries versus updaters.
 */
namespace AgentPacker.UI
{
    /// <summary>
    /// Human-readable descriptions identified by component GUID.
    /// </summary>
    public static class ComponentMessages
    {
        #region Setup

        /// <summary>
        /// A verbatim string, so line breaks and indentation appear exactly as written in the
        /// component description, and each doubled quote prints as one quote mark. The guide's tick
        /// rules say that until is exclusive and that counting starts at 0. For example, [from 10
        /// until 20] covers ticks 10 to 19, and [each 5] over 10 ticks fires on ticks 0 and 5.
        /// IterateComponent produces ticks on the same basis by passing gen - 1 as the solver Tick.
        /// </summary>
        public const string AgentDefinition =
@"Agent Packer

Defines an Agent DNA recipe.

How to Read the Recipe
[Trigger Condition] Core Detector
  Instruction Key
  { Required Parameter }
    (Optional Parameter)

Each line is one instruction.
Execution order is from top to bottom.
Indented lines belong to the nearest Core Detector above them.

Trigger Condition
[each 1]
  Run every tick from tick 0 onward.
  This is the default when no [...] condition is present.

[from 10 until 20]
  Run from tick 10 until tick 19.

  from   = first tick where the instruction becomes active.
  until  = first tick where the instruction stops being active.
  until  is exclusive.

[each 5]
  Run every fifth tick.
  In a 10-tick simulation, this runs on ticks 0 and 5.

[+ 7]
  Run starting from tick 7 onward.

Core Detector
[Start]
  Defines the beginning of this whole definition.

  This is the anchor or root of the agent group definition.
  Every Agent Definition should start from this Core Detector.

  The whole definition does not execute unless a Core Detector exists.

[Accessing]
  Declares access to named shared geometry content.

[Mutating]
  Applies geometry or agent-state changes.

[Spawning]
  Creates new agent instances.

[Killing]
  Removes the current agent.

How a Core Detector Works
  [Start] starts the whole definition.
  [Accessing] defines a reusable group of instructions.

  Inside an [Accessing] group:
  - Queries gather and match data.
  - Update Instructions apply results back to agent state or content.
  - Custom Updaters can be added for specialized behavior.
  - Inside the same [Accessing], normal Updaters order the group as one block.
  - Optional Pulse Counts repeat later same-pulse blocks.
  - Pulse Count does NOT loop the queries and updaters before it in the same block.
  - Control Flow lets later [Accessing] groups react to query results.

Control Flow
  Bridge controls flow between [Accessing] groups.
  Agent Flow = Bridge → Pulse Count.
  Pulse Count follows the current Bridge result by one Pulse.
  Bridge does not add a Pulse.
  Agent reads the final Bridge result when the next [Accessing] 
  begins.

  Agent Lifecycle
    STARTED
      ↓
    ACTIVE AGENT
      ↕ Control Flow
      ┌──────────────────────┐
      ↓                      ↓
    KILLED               SPAWNED
      ↓                      ↓
    FINISHED            ACTIVE AGENT

  1. Bridge
    Bridge sets how the following [Accessing] groups should be controlled.

    Bridge Modifiers
      Default
        Runs the following [Accessing] groups in order.
      If Match
        Skips following [Accessing] groups when the latest query fails.
      End
        Stops the current lifecycle and switches to a different lifecycle:
        Return to Start: starts again from [Start].
        Kill: ends the agent.
      Repeat
        Restarts the current Accessing group from its beginning.
      Until Match
        Loops the current Accessing group until the latest query succeeds.
      Count
        Loops the current Accessing group a fixed number of times.

      Bridge controls how following [Accessing] groups execute relative to each other.
      Pulses do not control whether a [Start] or [Accessing] group may run.
      Pulses only describe how already-running work is repeated or stretched over time.

  2. Pulse_Count
    Bridge determines what Pulse Count applies to.
    Pulse Count applies to the immediately following [Accessing...] group.
    Pulse Count follows the current Bridge by one Pulse.

    Pulse Modifiers
      Pulse 1
        Runs once at normal speed.
      Pulse 3
        Runs once and extends over 3 Pulses.
        Use this for slow actions such as movement or growth.
      Pulse 3 Repeat
        Runs every 3 Pulses.
      Pulse 3 Until Match
        Runs every 3 Pulses until it reports 'match'.

    Pulse Count does not loop the queries and updaters before it in 
    the same block.
    Pulse Count must come after an [Accessing...] block.
    Pulse Count loops the following [Accessing...] group.
    Only the next following group is affected.
    Groups after that group are not affected.

  3. Agent Flow Behavior
    When Bridge If Match and Pulse Count are used together:

      If Match
        Switches the following [Accessing...] group based on the 
        Match Status result from the previous [Accessing...].

      Pulse M
        Extends one run of the [Accessing...] group across M Pulses.

      Pulse_M Repeat
        Repeats the [Accessing...] group every M Pulses.

      Pulse_M Until_Match
        Repeats the [Accessing...] group every M Pulses until it 
        reports true (all conditions in that group are satisfied).

    Example:
      [Accessing]
      [Updating]
      If Match
      Pulse 2 Repeat

      This works as follows:
      0, 2, 4, 6: check
      1, 3, 5, 7: reaction appears
      1, 4: affected
      5, 8: repeat

      The check and the reaction alternate.

    Example:
    [Bridge: If Match]
      ↓
    [Pulse_Count: until_match]
      ↓
    [Accessing: case51]
      ↓
    [Bridge: Until Match]
      ↓
    [Accessing: case52a + case52b]

      Pulse 0
        case11-a 
        → No
        
        case12-a + case12-b 
        → Skipped by If Match

        case51 
        → Skipped by If Match

        case52 
        → Skipped by Until Match
        → Pulse 3 
        → Until Match

        case13
        → Runs on Pulse 5 if its condition is met
        → Until Match

        case99
        → runs last

      Pulse 1
        case11-b
        → Yes → setAgentState = updated

        case12-a + case12-b
        → Now runs because If Match passes

        case51
        → Runs:
        - calculate vector = [0,0,0]
        - checkIsMatch = false

        case52:
        → Re-executes every 3 Pulses
        → Waiting for setAgentState = updated to continue

      Pulse 2
        [Waiting]

      Pulse 3
        case11-b
        → No → setAgentState = unchanged

        case12-a + case12-b
        → Skipped by If Match

        case51
        → Run:
        - calculate vector
        - checkIsMatch = false

        case52
        → Re-executes if checkIsMatch = true

        [Until Match 52 is incomplete]
        → setAgentState = unchanged

      Pulse 4
        [both case52-a and b] → Skipped

      Pulse 5
        case11-b → No → setAgentState = unchanged

        case13
        → Runs if condition matched

        case12-a + case12-b
        → Skipped by If Match

        case51
        → Runs:
        - calculate vector
        - checkIsMatch = true

        case52
        → Re-executes:
        - case52-a = trunc
        - case52-b = grow

        [Until Match 52 has finished, ending Sub Loop 2]
        → setAgentState = updated to move to Pulse 7

        case99
        → runs last:
        - if dormant, ""return to start""
        - if playable, ""kill""

      Pulse 6
        [Skipped]

      Pulse 7
        [Ready for New Match]

  Queries & Updaters
    Queries answer: what is here?
    Queries check whether an agent should act.
    The result is stored in blackboard values such as match_state or checkIsMatch.
    Queries do not change geometry or agent state directly.

    Updaters answer: what should happen?
    They apply the actual change after a query or control condition has determined the result.
    Updaters can change agent state, move or scale geometry, inject new geometry, spawn new agents, or kill the agent.

  Accessor Types
    Query + Match Status
      Checks shared Objects and returns state/result information.

      When to Use
        Use query when the agent needs to decide whether something is true.
        Example: found_escape, hasIntersectWith, distance_less.

    Query + Inspection
      Inspects shared Objects and returns values.

      When to Use
        Use inspection when the agent needs measurements or values.
        Example: vector, curve_length, n_children, x_data, y_data, z_data.

    Transform Adjuster
      Adjusts the agent plane.
      
      When to Use
        Use transform when the agent needs to move using an already-calculated vector.
        Example: doTransform movement along direction_vector.

    Universal Accessor
      Accessor used for Updater.

      It will update agent state and content if being used.
      
      Core Detector Support
        [Start] Not supported.
          Start cannot interact with content because it exists before that world state 
          has been accessed.
        [Accessing] Fully Supported.
          This is the only Core Detector where Updaters actively affect the world state 
          and content.


How to Read Attached Comments
Attached comments belong to the nearest instruction above them.

Examples:
- ""#each the context with the fixed keyword ctx"" = written under the instruction it belongs to and taken in. Even if this comment says '#each', Queries in one [Accessing] group connect with AND logic, so one query result cannot be 'each'.
- ""#if match"" = Write on ''setAgentState'' which matters only when query result was matched.

Detailed Controll examples with comment tags each case tick by describing what is going to happen in each tick.
This will help a lot to understand agent flow.
"
;

        #endregion

        #region Base

        /// <summary>
        /// Description for CreateAgentsComponent. The component creates agents active or dormant
        /// according to its Active input, which this text refers to.
        /// </summary>
        public const string CreateAgents = "Creates a list of active or inactive agents from a list of DirectionalVolume definitions. " + 
                                            "'no_carry' is used to hold the original content during the recipe-setting stage, " + 
                                            "without modifying the content in the container itself.";

        /// <summary>
        /// Description for ApplyTransformComponent. That component moves the agent's content toward
        /// the StayBetween region through a PlaneGoal.
        /// </summary>
        public const string ApplyTransform = "Moves the plane-containing agents so that the plane is located within a region. " + 
                                             "No effect on 'geometry' agents.";

        /// <summary>
        /// Description for IterateComponent, which runs several solver generations on one input
        /// agent.
        /// </summary>
        public const string Iterate = "Small run to see when one agent turns over.";

        /// <summary>
        /// The removal described here matches how AgentSolver drops any agent whose IsKilled flag
        /// or kill_status blackboard value is true. IterateComponent also filters out agents with
        /// kill_status set before writing its output.
        /// </summary>
        public const string KillAgent = "Marks agent for removal at the end of the Grasshopper component. " + 
                                        "Agent may keep moving or aging for the current solver run, but will be removed from the next generation.";

        #endregion

        #region Accessors

        /// <summary>
        /// The text limits fetching to agents of the 'geometry' type.
        /// </summary>
        public const string FetchTagGeo = "Returns geometry carried by agents whose Tag matches 'tag'. Supported with 'geometry' type agents.";

        public const string GetAgentPlane = "Returns the current plane of each agent.";

        /// <summary>
        /// Describes per-agent blackboard lookup by key.
        /// </summary>
        public const string GetBlackboardValue = "Returns the value stored at 'key' on each agent's Blackboard. Produces an empty 'hasValue'.";

        /// <summary>
        /// The 'world' key named here would share the case-insensitive context key space kept by
        /// AgentSolverContext.
        /// </summary>
        public const string GetCollisionContent = "Approximates static content collision by testing content bounding boxes. The world fence is also registered as content key 'world'.";

        #endregion

        #region Mutators

        public const string SetAgentPlane = "Sets the plane of the Agent.";

        /// <summary>
        /// AgentSolver clears every blackboard at the start of each sub-iteration, so a value set
        /// before a solve does not survive into the rule execution of that solve.
        /// </summary>
        public const string SetBlackboardValue = "Stores one value on each agent's Blackboard under 'key'. Existing values are replaced.";

        /// <summary>
        /// Replaces geometry regardless of tag, in contrast to ReplaceByTag below.
        /// </summary>
        public const string SetContentGeometry = "Forcibly replaces carried geometry without matching a Tag. "+ 
                                                 "Missing or empty input geometry does nothing.";

        /// <summary>
        /// The tag-matched form of the replacement above.
        /// </summary>
        public const string ReplaceByTag = "Replaces carried geometry whose Tag matches 'tag' with 'geometry'. "+ 
                                           "Missing or empty replacement geometry does nothing.";

        #endregion

        #region Injectors

        /// <summary>
        /// Adds content only and leaves existing items in place.
        /// </summary>
        public const string InjectTaggedGeometry = "Adds new tagged geometry to each agent. Existing content is not removed. "+ 
                                                   "Other agent types are unchanged.";

        /// <summary>
        /// Content is preserved rather than replaced, like InjectTaggedGeometry above.
        /// </summary>
        public const string InjectContent = "Adds every item in 'content' to each agent. "+ 
                                            "Existing content is preserved. Other agent types and unconnected 'content' are unchanged.";

        /// <summary>
        /// The text says matching is case-sensitive and supports only the two wildcards, and that
        /// an empty filter clears everything, as AgentInstance.ClearBlackboard does.
        /// </summary>
        public const string ClearBlackboard = "Removes stored values. If 'filter' is empty, every stored value is removed. " + 
                                              "Otherwise, only unescaped, case-sensitive '*' and '?' wildcard matches are removed.";

        #endregion

        #region Solver

        /// <summary>
        /// Description for the full ticked run, which ends with extraction and baking.
        /// </summary>
        public const string RunSolver = "Runs ticked packing, extracts deployed agents, bakes enabled children, and returns aligned diagnostics.";

        #endregion

        #region Utility

        /// <summary>
        /// Notes that the 'enableFilter' input has no effect on the result.
        /// </summary>
        public const string GeometryToAgentContent = "Converts geometry into a tagged 'AgentGeoContent'. One or more 'tags' create uniform geometry tags. "+ 
                                                     "All geometry is included; 'enableFilter' is not used.";

        /// <summary>
        /// Lists the geometry kinds that are baked and the kinds that are skipped.
        /// </summary>
        public const string AgentContentBaker = "Bakes Breps, Meshes, and simple non-degenerate finite clipped planes from transformed geometry and planes. "+ 
                                                "'bakeTag' emits only matching tags; default is all tags. Empty tags, bad geometry, closed extrusions, and unclosed loft/patch Breps are skipped.";

        /// <summary>
        /// The key written contains a colon, which is part of the key name itself.
        /// </summary>
        public const string InjectBufferRadius = "Adds 'bufferRadius' to every agent Blackboard value 'Context:bufferRadius'. "+ 
                                                 "The current value must be numeric.";

        /// <summary>
        /// Separates inspecting stored context content from reading the current iteration geometry.
        /// </summary>
        public const string QueryGeoInspection = "Inspects a context-geometry blackboard content key and returns geometry features such as curve distance or vector, plus referenced content and intersection points. " +
                                                 "The current iteration geometry is uncheckable and exposed through current_curve_length and current_curve_tangent.";

        /// <summary>
        /// Each per-segment run keeps its own indexed result slot.
        /// </summary>
        public const string ForEachSegment = "Runs a query subtree once per valid curve, Brep, or Mesh segment from the current iteration geometry. "+ 
                                             "Results from every run are preserved in indexed cache slots.";

        /// <summary>
        /// The value is stored as given, with no conversion.
        /// </summary>
        public const string InjectBlackboardValue = "Generically stores 'value' under any non-empty Blackboard 'Key[0]'. "+ 
                                                    "The value is not type-inferred or converted.";

        /// <summary>
        /// Describes the SubIteration index that AgentSolverContext exposes, read from outside the
        /// Iterate cluster.
        /// </summary>
        public const string GetSubIterationInfo = "Returns the current sub-iteration index read-only, outside the Iterate cluster.";

        #endregion

        #region Visualize

        /// <summary>
        /// Notes that face selection takes plain integers rather than selector objects.
        /// </summary>
        public const string VisualizeMesh = "Builds an HMesh2d from an inspection's mesh_vertices and outward-oriented mesh_faces for visualization or downstream use. " +
                                        "selected_face_id_list accepts neutral ints, not Grasshopper selector objects.";

        /// <summary>
        /// Explains how the drawn line is built from the inspected origin, length and tangent.
        /// </summary>
        public const string VisualizeWire = "Outputs visualization only: the finite inspected basal line from current_curve_origin plus current_curve_length × current_curve_tangent. " +
                                        "crvDomain is optional; when supplied, start and end trim parameters are applied to the unit tangent, focusing on a subsegment of the inspected basal line.";

        #endregion

        #region World Fence injectors

        /// <summary>
        /// Says the content reference is kept and the key becomes locked once assigned.
        /// </summary>
        public const string InjectContextContent = "Registers one content object under a shared read-only key before validation. Non-null content keeps the same reference; the key is tool-locked once assigned.";

        /// <summary>
        /// The shared context written here is the one that queries and geo-inspection accessors
        /// read.
        /// </summary>
        public const string InjectContextSet = "Registers one key/content object into the shared read-only solver context consumed by query and geo-inspection accessors.";

        /// <summary>
        /// Matches AgentSolverContext, whose context dictionary ignores case and whose merge
        /// appends items to an existing key instead of replacing it.
        /// </summary>
        public const string InjectContextSets = "Registers multiple shared read-only key/content contexts for query and geo-inspection accessors. Duplicate keys are case-insensitively merged on each run.";

        /// <summary>
        /// Each JSON file in the scanned directory is registered as its own context key.
        /// </summary>
        public const string InjectContextSetFromDirectory = "Scans every JSON file in a directory with a caller-supplied filename filter and registers each file as a shared read-only context key/value.";

        #endregion
    }
}

/*
 * Runs the agents' recipe DNA. AgentSolverSettings describes one step, and Solve duplicates the
 * incoming population so the caller's agents are never changed. In each sub-iteration, Solve
 * removes killed agents, clears all blackboards, builds a fresh AgentSolverContext, executes every
 * active agent's genes in order, then adds the agents spawned during that pass. Genes that need
 * sub-iteration run as a contiguous rule group, which repeats while the agent's collision_status
 * stays true. An agent counts as killed through its IsKilled flag or a true kill_status blackboard
 * value, and killed agents are removed after almost every stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AgentPacker
{
    /// <summary>
    /// Settings for one solver step.
    /// </summary>
    public class AgentSolverSettings
    {
        /// <summary>
        /// The defaults describe one unseeded pass at tick 0 with no shared context sets.
        /// </summary>
        public AgentSolverSettings()
        {
            this.Tick = 0;
            this.SubIterations = 1;
            this.MaxRuleSubIterations = 1;
            this.RandomSeed = 0;
            this.UseRandomSeed = false;
            this.ContextGeoSets = null;
        }

        public int Tick { get; set; }

        /// <summary>
        /// Sets how many passes Solve makes over the whole population. MaxRuleSubIterations below
        /// only caps how often a single rule group repeats inside one agent.
        /// </summary>
        public int SubIterations { get; set; }

        public int MaxRuleSubIterations { get; set; }

        /// <summary>
        /// Used only when UseRandomSeed is true. Otherwise a time-seeded Random is created.
        /// </summary>
        public int RandomSeed { get; set; }

        public bool UseRandomSeed { get; set; }

        /// <summary>
        /// Merged into a new context at the start of every sub-iteration.
        /// </summary>
        public IEnumerable<AgentContextGeoSet> ContextGeoSets { get; set; }
    }

    /// <summary>
    /// The surviving population and the debug log of one solver step.
    /// </summary>
    public class AgentSolverResult
    {
        public AgentSolverResult()
        {
            this.Population = new List<AgentInstance>();
            this.DebugLog = new StringBuilder();
        }

        /// <summary>
        /// Null arguments become an empty population and an empty log, so the properties are never
        /// null.
        /// </summary>
        public AgentSolverResult(List<AgentInstance> population, StringBuilder debugLog)
        {
            this.Population = population ?? new List<AgentInstance>();
            this.DebugLog = debugLog ?? new StringBuilder();
        }

        public List<AgentInstance> Population { get; private set; }

        public StringBuilder DebugLog { get; private set; }
    }

    /// <summary>
    /// Executes the DNA of every active agent and collects spawned agents.
    /// </summary>
    public class AgentSolver
    {
        #region Public methods

        /// <summary>
        /// Runs a single pass at tick 0 with the default settings.
        /// </summary>
        public List<AgentInstance> Step(IEnumerable<AgentInstance> currentPopulation)
        {
            return this.Step(currentPopulation, new AgentSolverSettings());
        }

        public List<AgentInstance> Step(IEnumerable<AgentInstance> currentPopulation, AgentSolverSettings settings)
        {
            return this.Solve(currentPopulation, settings).Population;
        }

        /// <summary>
        /// Works only on duplicates, so the agents passed in are never changed and the returned
        /// survivors are new objects with the same Ids.
        /// </summary>
        public AgentSolverResult Solve(IEnumerable<AgentInstance> currentPopulation, AgentSolverSettings settings)
        {
            if (settings == null)
            {
                settings = new AgentSolverSettings();
            }

            List<AgentInstance> population = DuplicatePopulation(currentPopulation);
            StringBuilder debugLog = new StringBuilder();
            RemoveKilledAgents(population);

            int subIterations = Math.Max(1, settings.SubIterations);
            // One Random object serves every sub-iteration of this call. A fixed seed therefore
            // reproduces the whole sequence, not just the first pass.
            Random random = settings.UseRandomSeed ? new Random(settings.RandomSeed) : new Random();

            for (int subIteration = 0; subIteration < subIterations; subIteration++)
            {
                // Killed agents are removed before the blackboards are cleared, because clearing
                // deletes the kill_status value and would otherwise bring a killed agent back to
                // life.
                RemoveKilledAgents(population);
                debugLog.AppendLine("Solve tick " + settings.Tick.ToString() + ", sub-iteration " + subIteration.ToString() + ", population " + population.Count.ToString());

                ClearBlackboards(population);
                RemoveKilledAgents(population);

                // A new context is built for each sub-iteration, so the spawned list and the
                // merged context sets start over every pass.
                AgentSolverContext context = CreateSolverContext(population, settings.Tick, subIteration, random, settings.ContextGeoSets);
                ExecutePopulation(context, population, settings, debugLog);
                RemoveKilledAgents(population);

                // Spawned agents join only after all agents have run, so they first execute in the
                // next sub-iteration.
                List<AgentInstance> spawned = context.GetSpawnedAgents();
                if (spawned.Count > 0)
                {
                    int addedCount = 0;
                    foreach (AgentInstance spawnedAgent in spawned)
                    {
                        if (spawnedAgent == null || IsKilled(spawnedAgent))
                        {
                            continue;
                        }

                        population.Add(spawnedAgent);
                        addedCount++;
                    }

                    if (addedCount > 0)
                    {
                        debugLog.AppendLine("Spawned agents: " + addedCount.ToString());
                    }
                }

                RemoveKilledAgents(population);
            }

            RemoveKilledAgents(population);
            // A final filter that also drops null entries, which RemoveKilledAgents leaves in
            // place.
            List<AgentInstance> survivors = population.Where(x => x != null && !IsKilled(x)).ToList();
            return new AgentSolverResult(survivors, debugLog);
        }

        public List<AgentInstance> Solve(IList<AgentInstance> population, int iterationCount, int subIterationCount)
        {
            return this.Solve(population, iterationCount, subIterationCount, null);
        }

        /// <summary>
        /// Runs one Solve per tick, for ticks 0 to max(1, iterationCount) - 1. An iterationCount of
        /// 0 still runs tick 0. The same settings object is reused with Tick updated, and both
        /// sub-iteration limits take the same value.
        /// </summary>
        public List<AgentInstance> Solve(IList<AgentInstance> population, int iterationCount, int subIterationCount, IEnumerable<AgentContextGeoSet> contextSets)
        {
            if (population == null)
            {
                return new List<AgentInstance>();
            }

            AgentSolverSettings settings = new AgentSolverSettings()
            {
                Tick = 0,
                SubIterations = Math.Max(1, subIterationCount),
                MaxRuleSubIterations = Math.Max(1, subIterationCount),
                ContextGeoSets = contextSets
            };

            List<AgentInstance> result = population.ToList();
            for (int tick = 0; tick < Math.Max(1, iterationCount); tick++)
            {
                settings.Tick = tick;
                result = this.Solve(result, settings).Population;
            }

            return result;
        }

        #endregion

        #region Private methods

        private static AgentSolverContext CreateSolverContext(List<AgentInstance> population, int tick, int subIteration, Random random, IEnumerable<AgentContextGeoSet> contextSets)
        {
            AgentSolverContext context = new AgentSolverContext(population, tick, subIteration, random);
            context.AddOrMergeContextGeoSets(contextSets);
            return context;
        }

        /// <summary>
        /// Agents that are null or already killed are not copied, so they drop out before any rule
        /// runs.
        /// </summary>
        private static List<AgentInstance> DuplicatePopulation(IEnumerable<AgentInstance> currentPopulation)
        {
            List<AgentInstance> duplicates = new List<AgentInstance>();
            if (currentPopulation == null)
            {
                return duplicates;
            }

            foreach (AgentInstance agent in currentPopulation)
            {
                if (agent == null || IsKilled(agent))
                {
                    continue;
                }

                AgentInstance duplicate = agent.Duplicate();
                if (duplicate != null && !IsKilled(duplicate))
                {
                    duplicates.Add(duplicate);
                }
            }

            return duplicates;
        }

        private static void ClearBlackboards(List<AgentInstance> population)
        {
            if (population == null)
            {
                return;
            }

            foreach (AgentInstance agent in population)
            {
                if (agent == null || IsKilled(agent))
                {
                    continue;
                }

                agent.ClearBlackboard();
            }
        }

        private static void ExecutePopulation(AgentSolverContext context, List<AgentInstance> population, AgentSolverSettings settings, StringBuilder debugLog)
        {
            if (population == null)
            {
                return;
            }

            // The loop walks a snapshot so that removals from `population` during execution do not
            // shift the indices. The Contains check skips agents that were removed earlier in the
            // same pass. The index in each log line is the snapshot index.
            List<AgentInstance> snapshot = population.ToList();

            for (int i = 0; i < snapshot.Count; i++)
            {
                AgentInstance agent = snapshot[i];
                if (agent == null || !population.Contains(agent))
                {
                    continue;
                }

                if (IsKilled(agent))
                {
                    if (debugLog != null)
                    {
                        debugLog.AppendLine("Skipped killed agent " + i.ToString());
                    }

                    RemoveKilledAgents(population);
                }
                else if (!agent.IsActive || agent.Definition == null)
                {
                    if (debugLog != null)
                    {
                        debugLog.AppendLine("Skipped agent " + i.ToString());
                    }
                }
                else
                {
                    if (debugLog != null)
                    {
                        debugLog.AppendLine("Executing agent " + i.ToString() + " (" + agent.Definition.AgentName + ")");
                    }

                    ExecuteAgentDna(context, agent, settings, debugLog);
                    RemoveKilledAgents(population);
                }
            }
        }

        /// <summary>
        /// Walks the DNA genes in order and stops as soon as the agent is killed or deactivated. A
        /// gene that needs sub-iteration hands off a whole rule group, and the index then advances
        /// past every gene in that group.
        /// </summary>
        private static void ExecuteAgentDna(AgentSolverContext context, AgentInstance agent, AgentSolverSettings settings, StringBuilder debugLog)
        {
            if (agent == null || IsKilled(agent))
            {
                return;
            }

            if (agent.Definition == null)
            {
                return;
            }

            IReadOnlyList<AgentGeneInstruction> dna = agent.Definition.DNA;
            if (dna == null)
            {
                return;
            }

            int maxRuleSubIterations = settings != null ? Math.Max(1, settings.MaxRuleSubIterations) : 1;
            int index = 0;

            while (index < dna.Count)
            {
                if (IsKilled(agent) || !agent.IsActive)
                {
                    return;
                }

                AgentGeneInstruction gene = dna[index];
                if (gene == null)
                {
                    index++;
                    continue;
                }

                if (debugLog != null)
                {
                    debugLog.AppendLine("  Gene " + index.ToString() + ": " + gene.Key);
                }

                // Ordinary genes are checked against their trigger condition here. Sub-iteration
                // genes are checked inside ExecuteRuleSubIterationGroup, so a skipped group can
                // still report how many genes it covers.
                if (!gene.GetRequiresSubIteration() && !AgentTriggerConditionEvaluator.ShouldRun(gene.GetTriggerCondition(), context.Tick))
                {
                    index++;
                    continue;
                }

                if (gene.GetRequiresSubIteration())
                {
                    int consumed = ExecuteRuleSubIterationGroup(context, agent, dna, index, maxRuleSubIterations, debugLog);
                    // Max(1, ...) guarantees progress when the group collects no genes. For
                    // example, a start gene outside its own group gives a count of 0, and the
                    // index still moves forward by 1.
                    index += Math.Max(1, consumed);

                    if (!agent.IsActive || IsKilled(agent))
                    {
                        if (debugLog != null)
                        {
                            debugLog.AppendLine("  Agent deactivated or killed");
                        }

                        return;
                    }
                }
                else
                {
                    AgentGeneDispatcher.Dispatch(context, agent, gene);

                    if (!agent.IsActive || IsKilled(agent))
                    {
                        if (debugLog != null)
                        {
                            debugLog.AppendLine("  Agent deactivated or killed");
                        }

                        return;
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Returns how many consecutive genes the group covers so the caller can skip past them.
        /// The group runs up to maxRuleSubIterations times and repeats only while a collision
        /// remains.
        /// </summary>
        private static int ExecuteRuleSubIterationGroup(AgentSolverContext context, AgentInstance agent, IReadOnlyList<AgentGeneInstruction> dna, int startIndex, int maxRuleSubIterations, StringBuilder debugLog)
        {
            if (agent == null || IsKilled(agent))
            {
                return 1;
            }

            AgentGeneInstruction detector = dna[startIndex];
            if (detector == null)
            {
                return 1;
            }

            if (!AgentTriggerConditionEvaluator.ShouldRun(detector.GetTriggerCondition(), context.Tick))
            {
                if (debugLog != null)
                {
                    debugLog.AppendLine("    Skipped rule group detector by trigger condition");
                }

                // A group rejected by its trigger still consumes its genes, so they are not run
                // again one by one afterwards.
                return CollectRuleGroupGenes(dna, startIndex, detector.GetRuleGroup()).Count;
            }

            string ruleGroup = detector.GetRuleGroup();
            // Without a group name, only the first gene is dispatched and only that one gene is
            // consumed.
            if (string.IsNullOrWhiteSpace(ruleGroup))
            {
                if (debugLog != null)
                {
                    debugLog.AppendLine("    Sub-iteration requested, but ruleGroup is empty. Executing single gene only.");
                }

                AgentGeneDispatcher.Dispatch(context, agent, detector);
                return 1;
            }

            List<AgentGeneInstruction> groupGenes = CollectRuleGroupGenes(dna, startIndex, ruleGroup);
            if (debugLog != null)
            {
                debugLog.AppendLine("    Rule sub-iteration group '" + ruleGroup + "' gene count: " + groupGenes.Count.ToString());
            }

            int subIterations = Math.Max(1, maxRuleSubIterations);
            // The group repeats while it still reports a collision. For example, with a maximum of
            // 3 and collisions after passes 1 and 2 but not after pass 3, it runs 3 times. With no
            // collision after pass 1, it runs once.
            for (int subIteration = 0; subIteration < subIterations; subIteration++)
            {
                if (IsKilled(agent) || !agent.IsActive)
                {
                    break;
                }

                // The collision keys are reset before each pass, so HasCollision reflects only the
                // genes that ran in this pass.
                ClearCollisionBlackboard(agent);

                if (debugLog != null)
                {
                    debugLog.AppendLine("    Rule group '" + ruleGroup + "' sub-iteration " + subIteration.ToString());
                }

                for (int geneIndex = 0; geneIndex < groupGenes.Count; geneIndex++)
                {
                    if (IsKilled(agent) || !agent.IsActive)
                    {
                        break;
                    }

                    AgentGeneInstruction gene = groupGenes[geneIndex];
                    if (gene == null)
                    {
                        continue;
                    }

                    if (debugLog != null)
                    {
                        debugLog.AppendLine("      Group Gene " + geneIndex.ToString() + ": " + gene.Key);
                    }

                    // Each gene's trigger is checked again inside the group, and the first gene of
                    // the group is included in this check.
                    if (!AgentTriggerConditionEvaluator.ShouldRun(gene.GetTriggerCondition(), context.Tick))
                    {
                        continue;
                    }

                    AgentGeneDispatcher.Dispatch(context, agent, gene);
                }

                bool hasCollision = HasCollision(agent);
                if (debugLog != null)
                {
                    debugLog.AppendLine("      Collision status after group: " + hasCollision.ToString());
                }

                if (!(agent.IsActive && !IsKilled(agent)) || !hasCollision)
                {
                    break;
                }
            }

            return groupGenes.Count;
        }

        /// <summary>
        /// Collects the unbroken run of genes from startIndex that belong to ruleGroup, stopping at
        /// the first null gene or gene from another group. For example, genes A:g, B:g, C:h, D:g
        /// starting at 0 give A and B only.
        /// </summary>
        private static List<AgentGeneInstruction> CollectRuleGroupGenes(IReadOnlyList<AgentGeneInstruction> dna, int startIndex, string ruleGroup)
        {
            List<AgentGeneInstruction> genes = new List<AgentGeneInstruction>();
            if (dna == null)
            {
                return genes;
            }

            for (int i = startIndex; i < dna.Count; i++)
            {
                AgentGeneInstruction gene = dna[i];
                if (gene == null || !gene.HasRuleGroup(ruleGroup))
                {
                    break;
                }

                genes.Add(gene);
            }

            return genes;
        }

        private static void ClearCollisionBlackboard(AgentInstance agent)
        {
            if (agent == null || agent.Blackboard == null)
            {
                return;
            }

            agent.Blackboard["collision_status"] = false;
            agent.Blackboard.Remove("escape_vector");
            agent.Blackboard.Remove("colliding_content_key");
            agent.Blackboard.Remove("colliding_agent_id");
            agent.Blackboard.Remove("collision_point");
            agent.Blackboard.Remove("collision_distance");
            agent.Blackboard.Remove("collision_rule_group");
            agent.Blackboard.Remove("CollisionEscapeCandidates");
        }

        /// <summary>
        /// Only a stored boolean true counts as a collision. A missing key or a value of any other
        /// type counts as none.
        /// </summary>
        private static bool HasCollision(AgentInstance agent)
        {
            if (agent == null || agent.Blackboard == null)
            {
                return false;
            }

            object value;
            if (!agent.Blackboard.TryGetValue("collision_status", out value))
            {
                return false;
            }

            if (value is bool)
            {
                return (bool)value;
            }

            return false;
        }

        /// <summary>
        /// A non-boolean kill_status is converted to text and parsed without regard to case. For
        /// example, "TRUE" kills the agent, while the integer 1 becomes "1", fails to parse, and
        /// does not.
        /// </summary>
        private static bool IsKilled(AgentInstance agent)
        {
            if (agent == null)
            {
                return false;
            }

            if (agent.IsKilled)
            {
                return true;
            }

            if (agent.Blackboard == null)
            {
                return false;
            }

            object value;
            if (!agent.Blackboard.TryGetValue("kill_status", out value))
            {
                return false;
            }

            if (value is bool)
            {
                return (bool)value;
            }

            bool parsed;
            return bool.TryParse(Convert.ToString(value), out parsed) && parsed;
        }

        private static void RemoveKilledAgents(List<AgentInstance> population)
        {
            if (population == null)
            {
                return;
            }

            // A null entry is never removed here, because IsKilled returns false for null.
            population.RemoveAll(IsKilled);
        }

        #endregion
    }
}

/*
 * Tests the agent-recipe parser, its tick triggers and the plane-goal step, and drives the
 * Grasshopper components through the static Host helpers. Solve takes a fresh component and its
 * inputs in order and returns the solved component. Data, Values, Out and Messages then read its
 * outputs and its runtime messages. Positions and goal planes are compared by their origin's
 * ToString, or within a tolerance by Near.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AgentPacker.UI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static AgentPacker.Tests.Host;

namespace AgentPacker.Tests
{
    public class UiComponentTests
    {
        [Fact]
        public void AgentDefinitionRecipeBuildsTheDefinitionOrReportsTheRecipeError()
        {
            // The first body line opens an "[each 2]" block holding two genes. A gene's key is
            // only its first word, so "Bridge If Match" yields the key "Bridge".
            AgentDefinitionComponent good = Solve(new AgentDefinitionComponent(), "[Start]\n[each 2] [Accessing]\n  ACTION_TRANSFORM {Translation=0,0,1}\n  Bridge If Match", "Mover", Color.Red, 5.0, true);
            // This recipe has no "[Start]" block, so the component must output nothing and raise
            // one error that names the missing header.
            AgentDefinitionComponent bad = Solve(new AgentDefinitionComponent(), "[Accessing]\n  ACTION_TRANSFORM");

            AgentDefinition definition = Assert.IsType<AgentDefinitionGoo>(Assert.Single(good.Data())).Value;
            Assert.Equal("Mover", definition.AgentName);
            Assert.Equal(new[] { "ACTION_TRANSFORM", "Bridge" }, definition.DNA.Select(g => g.Key));
            Assert.Equal(Color.Red, definition.DebugColour);
            Assert.Equal(5.0, definition.DebugWeight);
            Assert.True(definition.IsPlayable);
            Assert.Empty(bad.Data());
            Assert.Contains("[Start]", Assert.Single(bad.Messages(GH_RuntimeMessageLevel.Error)));
        }

        [Fact]
        public void CreateAgentsStacksAgentsOnTheMatchedVolumes()
        {
            AgentDefinitionGoo recipe = new AgentDefinitionGoo(new AgentDefinition("[Start]", "Recipe", Color.White, 30, true));
            // The second definition is built from geometry content instead of a recipe and is
            // passed in a GH_ObjectWrapper, so both input forms are covered.
            GH_ObjectWrapper core = new GH_ObjectWrapper(new AgentDefinition("Core", Content(new AgentGeoItem("basePlane", PlaneAt(-2))), null));
            // The inputs are three volumes, two definitions, stack counts of 2 and 1, and two
            // active flags. The expected result is 2 Recipe agents on the plane at -1, 1 Core
            // agent on the plane at -2, and nothing on the third volume.
            CreateAgentsComponent c = Solve(new CreateAgentsComponent(), new object[] { PlaneAt(-1), PlaneAt(-2), PlaneAt(-3) }, new object[] { recipe, core }, new object[] { 2, 1 }, new object[] { true, false });

            List<AgentInstance> agents = c.Values<AgentInstance>();
            Assert.Equal(new[] { "Recipe", "Recipe", "Core" }, agents.Select(a => a.Definition.AgentName));
            Assert.Equal(new[] { -1.0, -1, -2 }, agents.Select(a => a.CurrentPlane.Origin.Z));
            Assert.Equal(new[] { true, true, false }, agents.Select(a => a.IsActive));
            // Only the recipe definition carries the playable flag, weight 30 and white colour, so
            // the Core agent's entry reads false.
            Assert.Equal(new[] { true, true, false }, agents.Select(a => a.Definition.IsPlayable && a.Definition.DebugWeight == 30 && a.Definition.DebugColour == Color.White));
            // Recipe agents start with empty content, while the Core agent keeps its one basePlane
            // item.
            Assert.Equal(new[] { 0, 0, 1 }, agents.Select(a => a.LocalGeoContent.Count));
            Assert.Equal("Inputs 'DirectionalVolume' (3) and 'Stacking' (2) differ in length; only the first 2 are matched.", Assert.Single(c.Messages(GH_RuntimeMessageLevel.Warning)));
        }

        /// <summary>
        /// Each agent is moved 50% toward Plane.WorldXY. Without segment scale, the basePlane goes
        /// from -4 to -2 and the body moves with it to 5,0,-2. With segment scale, the basePlane
        /// reaches 0 and the body stays at -4. In both cases the agent with no basePlane does not
        /// move.
        /// </summary>
        [Theory]
        [InlineData(false, "0,0,-2", "5,0,-2")]
        [InlineData(true, "0,0,0", "5,0,-4")]
        public void ApplyTransformMovesOnlyAgentsThatCarryPlanes(bool segmentScale, string planeAfter, string pointAfter)
        {
            AgentInstance planeAgent = new AgentInstance(null, PlaneAt(-4), Content(new AgentGeoItem("basePlane", PlaneAt(-4)), Item("body", 5, 0, -4)));
            AgentInstance geometryAgent = new AgentInstance(null, PlaneAt(-4, 20), Content(Item("body", 20, 0, -4)));
            ApplyTransformComponent c = Solve(new ApplyTransformComponent(), new object[] { planeAgent, geometryAgent }, Plane.WorldXY, null, segmentScale, null, 50);

            List<AgentInstance> agents = c.Values<AgentInstance>();
            Assert.Equal(planeAfter, agents[0].LocalGeoContent.GetByTag("basePlane")[0].PlaneValue.Origin.ToString());
            Assert.Equal(pointAfter, agents[0].Location("body").ToString());
            Assert.Equal("20,0,-4", agents[1].Location("body").ToString());
        }

        [Fact]
        public void ApplyTransformReadsTheStayBetweenPlaneOfAWiredGeoItem()
        {
            // The geo item tagged "stay" at z=5 is wired in as the target. At 100 percent, the
            // basePlane must land exactly on it with no warning.
            GHCdefineGeoItem stay = Solve(new GHCdefineGeoItem(), "stay", PlaneAt(5));
            AgentInstance agent = new AgentInstance(null, PlaneAt(-4), Content(new AgentGeoItem("basePlane", PlaneAt(-4))));
            ApplyTransformComponent c = Solve(new ApplyTransformComponent(), agent, stay.Out(), null, false, null, 100);

            Assert.Equal("0,0,5", Assert.Single(c.Values<AgentInstance>()).LocalGeoContent.GetByTag("basePlane")[0].PlaneValue.Origin.ToString());
            Assert.Empty(c.Messages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void IterateStopsOnceTheGoalsLieInTheirRegionCountingTicksFromZero()
        {
            // "[from 1 until 5]" keeps the gene idle on tick 0. The goal plane at -1 is the region
            // that stops the loop.
            AgentDefinition definition = new AgentDefinition("[Start]\n[from 1 until 5] [Mutating]\n  ACTION_TRANSFORM {Translation=1,0,0} (TargetTag=body)", "A", Color.White, 30, false);
            AgentInstance agent = new AgentInstance(definition, PlaneAt(-3), Content(new AgentGeoItem("basePlane", PlaneAt(-3)), Item("body", 0, 0, -3)));
            IterateComponent c = Solve(new IterateComponent(), PlaneAt(-3), agent, 30, null, PlaneAt(-1));

            AgentInstance result = Assert.Single(c.Values<AgentInstance>());
            // The body's x of 1 means the translation was applied exactly once. Its z goes from -3
            // to -1 along with the basePlane.
            Near(new Point3d(1, 0, -1), result.Location("body"));
            Near(new Point3d(0, 0, -1), result.LocalGeoContent.GetByTag("basePlane")[0].PlaneValue.Origin);
            Assert.Empty(c.Messages(GH_RuntimeMessageLevel.Error));
            // The one remark reports the stopping count as 1 of 1 goals inside.
            Assert.Equal("1 of 1 goal plane(s) lie inside their region.", Assert.Single(c.Messages(GH_RuntimeMessageLevel.Remark)));
        }
    }

    public class RecipeTests
    {
        /// <summary>
        /// This builds a throwaway definition with a fixed name, colour and weight, so that only
        /// its parsed genes are returned.
        /// </summary>
        private static IReadOnlyList<AgentGeneInstruction> Dna(string recipe) => new AgentDefinition(recipe, "A", Color.White, 30, false).DNA;

        [Theory]
        [InlineData("", "0,1,2,3,4,5,6,7,8,9,10,11")]
        [InlineData("[each 1] ", "0,1,2,3,4,5,6,7,8,9,10,11")]
        [InlineData("[each 5] ", "0,5,10")]
        [InlineData("[from 3 until 6] ", "3,4,5")]
        [InlineData("[+ 7] ", "7,8,9,10,11")]
        public void BlockTriggersRunTheirGenesOnTheirTicks(string trigger, string ticks)
        {
            // The trigger text is placed in front of the block header, so its condition belongs to
            // the block's single gene.
            string condition = Assert.Single(Dna("[Start]\n" + trigger + "[Mutating]\n  ACTION_TRANSFORM")).GetTriggerCondition();

            // The condition is tested on ticks 0 to 11. "from 3 until 6" yields 3,4,5, which
            // excludes the end. "+ 7" runs from 7 onward, and no trigger or "each 1" runs on every
            // tick.
            Assert.Equal(ticks, string.Join(",", Enumerable.Range(0, 12).Where(n => AgentTriggerConditionEvaluator.ShouldRun(condition, n))));
        }

        [Fact]
        public void InstructionsCarryTheirKeysAndParametersAndSkipComments()
        {
            // Lines starting with # and blank lines are dropped. Braces and parentheses hold
            // ';'-separated key=value pairs.
            IReadOnlyList<AgentGeneInstruction> dna = Dna(
                "# agent\n\n[Start]\n  DETECT_COLLISION_PROXY {Clearance=1.5; ruleGroup=g} (TargetTag=body; RequiresSubIteration=true)\n  # attached comment\n"
                + "[+ 2] [Accessing]\n  ACTION_TRANSFORM {Translation=1,0,-2.5} (CenterKey=core; Mode=free)\n  Pulse 3 Repeat");

            Assert.Equal(new[] { "DETECT_COLLISION_PROXY", "ACTION_TRANSFORM", "Pulse" }, dna.Select(g => g.Key));
            Assert.Equal("body", dna[0].TargetTag);
            Assert.Equal("g", dna[0].GetRuleGroup());
            Assert.True(dna[0].GetRequiresSubIteration());
            // A single number is parsed into a double.
            Assert.Equal(1.5, dna[0].Parameters["Clearance"]);
            // A block with no trigger leaves the condition empty, which the evaluator treats as
            // every tick.
            Assert.Equal("", dna[0].GetTriggerCondition());
            Assert.Equal("core", dna[1].CenterKey);
            // A comma list of numbers becomes a double array, and negative decimals are kept.
            Assert.Equal(new[] { 1.0, 0, -2.5 }, (double[])dna[1].Parameters["Translation"]);
            // A pair in parentheses that is not a known property is stored among the parameters as
            // a plain string.
            Assert.Equal("free", dna[1].Parameters["Mode"]);
            // "[+ 2]" is rewritten into the evaluator's expression form "n >= 2".
            Assert.Equal("n >= 2", dna[2].GetTriggerCondition());
        }

        [Theory]
        [InlineData(" \n  ", "The recipe is blank.")]
        [InlineData("[Accessing]\n  ACTION_TRANSFORM", "[Start]")]
        [InlineData("  ACTION_TRANSFORM\n[Start]", "Line 1: ")]
        [InlineData("[Start]\n\n[each five] [Accessing]", "Line 3: malformed trigger")]
        [InlineData("[Start]\n[Updating]", "Line 2: ")]
        public void MalformedRecipesAreRefusedSayingWhere(string recipe, string expected)
        {
            Assert.Contains(expected, Assert.Throws<ArgumentException>(() => Dna(recipe)).Message);
        }
    }

    public class PlaneGoalTests
    {
        [Theory]
        [InlineData(-4, false, 25, 0, "0,0,-3")]
        [InlineData(-4, false, 0, 0, "0,0,-3.96")]
        [InlineData(-4, false, 500, 0, "0,0,0")]
        [InlineData(3, false, 50, 1, "0,0,3")]
        [InlineData(3, true, 50, 0, "0,0,2.5")]
        [InlineData(1, true, 50, 1, "0,0,1")]
        public void TransformMovesPlanesOutsideTheirRegionByThePercentageOfTheGap(double z, bool slab, int compressLimit, double share, string after)
        {
            // The goal starts at z, targets WorldXY and uses a region plane at 2, with the slab
            // flag set per case.
            PlaneGoal goal = new PlaneGoal(PlaneAt(z), Plane.WorldXY, PlaneAt(2), slab);

            // Transform returns the share of goals already inside. As the cases show, a goal at -4
            // with limit 25 moves to -3, a quarter of the way to 0. Limit 0 still moves it 1% to
            // -3.96, and limit 500 stops at 0 without overshoot.
            Assert.Equal(share, PlaneGoal.Transform(new List<PlaneGoal> { goal }, compressLimit));
            Assert.Equal(after, goal.Current.Origin.ToString());
            // The last move is tiny exactly when the goal was already inside and left in place.
            Assert.Equal(share == 1, goal.LastMove.IsTiny());
        }

        [Fact]
        public void TransformCountsTheShareInsideAndAnEmptyListAsAllIn()
        {
            List<PlaneGoal> goals = new List<PlaneGoal> { new PlaneGoal(PlaneAt(1), Plane.WorldXY, Plane.WorldXY, false), new PlaneGoal(PlaneAt(-1), Plane.WorldXY, Plane.WorldXY, false) };

            // One of the two goals starts inside, so the first call reports 0.5. At 100 percent
            // the other goal is moved in, so the second call reports 1.0.
            Assert.Equal(0.5, PlaneGoal.Transform(goals, 100));
            Assert.Equal(1.0, PlaneGoal.Transform(goals, 100));
            // An empty goal list counts as all inside.
            Assert.Equal(1.0, PlaneGoal.Transform(new List<PlaneGoal>(), 100));
        }
    }
}

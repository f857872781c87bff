/*
 * Exercises the agent system end to end through Host: trigger conditions, the solver's tick and
 * rule-group sub-iteration loop, collision detection against other agents and against context
 * geometry, the escape, kill, expansion and transform actions, and the tag, transform and preview
 * behaviour of geo content. Genes are built either by solving rule components with Rule<T> or by
 * parsing definition text through AgentDefinition. Results are read back from agent locations,
 * planes, blackboards or the solver's debug log. Expected points are compared as Point3d strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static AgentPacker.Tests.Host;

namespace AgentPacker.Tests
{
    /// <summary>
    /// The cases cover mod and %, comparisons in both operand orders, &amp;&amp; and ||, and the
    /// literals true and false in any case with surrounding spaces. An empty condition runs. Three
    /// cases are expected not to run: the operator "&gt;&gt;" and modulo by zero written both ways.
    /// </summary>
    public class TriggerTests
    {
        [Theory]
        [InlineData("n mod 3 == 1", 4, true)]
        [InlineData("n mod 3 == 1", 5, false)]
        [InlineData("n % 2 == 0", 4, true)]
        [InlineData("n != 4", 4, false)]
        [InlineData("n > 3", 4, true)]
        [InlineData("n >= 5", 4, false)]
        [InlineData("n < 4", 4, false)]
        [InlineData("n <= 4", 4, true)]
        [InlineData("4 == n", 4, true)]
        [InlineData("n >= 2 && n < 4", 4, false)]
        [InlineData("n == 1 || n == 4", 4, true)]
        [InlineData(" TRUE ", 4, true)]
        [InlineData("false", 4, false)]
        [InlineData("", 4, true)]
        [InlineData("n >> 3", 4, false)]
        [InlineData("n mod 0 == 0", 4, false)]
        [InlineData("n % 0 == 0", 4, false)]
        public void ConditionsDecideWhetherAGeneRunsAtTick(string condition, int tick, bool runs)
        {
            // Example: at tick 4, "n mod 3 == 1" gives 4 mod 3 = 1 and runs, while tick 5 gives 2
            // and does not.
            Assert.Equal(runs, AgentTriggerConditionEvaluator.ShouldRun(condition, tick));
        }

        [Fact]
        public void AGeneSkippedByItsTriggerAtOneTickRunsAtAnother()
        {
            // The trigger component wraps the transform gene, and its condition n mod 2 == 1 is
            // false at tick 0 (0 mod 2 = 0) and true at tick 1.
            AgentGeneInstruction move = Rule<GHCConditionalTrigger>(Rule<GHCruleTransform>(null, null, Transform.Translation(new Vector3d(1, 0, 0))), "n mod 2 == 1");
            AgentInstance agent = Agent(Content(Item("body", 0)), move);

            // At tick 0 the gene is skipped and the body stays at the origin; at tick 1 it moves
            // one unit along x.
            Near(Point3d.Origin, Run(new AgentSolverSettings { Tick = 0 }, agent)[0].Location("body"));
            Near(new Point3d(1, 0, 0), Run(new AgentSolverSettings { Tick = 1 }, agent)[0].Location("body"));
        }
    }

    public class SolverTests
    {
        /// <summary>
        /// The bodies start one unit apart against a clearance of 2, and each pass escapes by
        /// multiplier × (2 − distance). With 0.25 the body goes to -0.25, then -0.4375, then
        /// -0.578125, which uses all three passes while the collision lasts. With 2.0 it jumps to
        /// -2, so the second pass finds a distance of 3 and stops. With no rule group the pair acts
        /// once and logs no group pass.
        /// </summary>
        [Theory]
        [InlineData("g", 0.25, 3, 3, -0.578125)]
        [InlineData("g", 2.0, 5, 2, -2.0)]
        [InlineData("", 0.25, 3, 0, -0.25)]
        public void ADetectorRepeatsItsGroupWhileTheCollisionLastsUpToTheMaximum(string ruleGroup, double multiplier, int maxRuleSubIterations, int passes, double x)
        {
            AgentGeneInstruction[] dna = { Rule<GHCruleDetectCollisionProxy>("body", "body", 2.0, ruleGroup), Rule<GHCruleActionEscape>(ruleGroup, null, null, null, null, multiplier) };
            AgentInstance[] population = { Agent(Content(Item("body", 0)), dna), Agent(Content(Item("body", 1))) };
            AgentSolverResult result = new AgentSolver().Solve(population, new AgentSolverSettings { MaxRuleSubIterations = maxRuleSubIterations });

            Near(new Point3d(x, 0, 0), result.Population[0].Location("body"), 1e-6);
            // Passes are counted from the debug log lines that name the group's sub-iteration, so
            // the log wording is part of what this test checks.
            Assert.Equal(passes, result.DebugLog.ToString().Split('\n').Count(line => line.Contains("Rule group '" + ruleGroup + "' sub-iteration")));
        }

        [Theory]
        [InlineData(0, "1,0,0")]
        [InlineData(1, "0,0,0")]
        public void AGroupWhoseDetectorIsSkippedByItsTriggerIsSkippedWhole(int tick, string body)
        {
            // The definition text puts the detector under [each 2] in group g with
            // RequiresSubIteration, and a transform in the same group; the agent has no
            // neighbours, so the only thing that decides the move is whether the group runs at
            // all.
            IReadOnlyList<AgentGeneInstruction> dna = new AgentDefinition(
                "[Start]\n[each 2] [Accessing]\n  DETECT_COLLISION_PROXY {Clearance=2} (TargetTag=body; ruleGroup=g; RequiresSubIteration=true)\n"
                + "[Mutating]\n  ACTION_TRANSFORM {Translation=1,0,0} (TargetTag=body; ruleGroup=g)",
                "A", Color.White, 30, false).DNA;
            List<AgentInstance> population = Run(new AgentSolverSettings { Tick = tick }, Agent(Content(Item("body", 0)), dna.ToArray()));

            // At tick 0 the group runs and the transform moves the body to x = 1; at tick 1 the
            // skipped detector takes its whole group with it and the body stays at the origin.
            Assert.Equal(body, population[0].Location("body").ToString());
        }

        [Fact]
        public void SolveRunsIterationCountTicksOnThePopulationTheLastOneLeft()
        {
            AgentGeneInstruction move = Rule<GHCruleTransform>(null, null, Transform.Translation(new Vector3d(1, 0, 0)));
            // Three ticks of the unit step bring the body from 0 to 3, and only the final
            // population is returned.
            List<AgentInstance> population = new AgentSolver().Solve(new[] { Agent(Content(Item("body", 0)), move) }, 3, 1);

            Assert.Equal("3,0,0", Assert.Single(population).Location("body").ToString());
        }

        [Fact]
        public void InactiveAgentsAndAgentsWithoutDefinitionAreSkippedButKept()
        {
            AgentGeneInstruction move = Rule<GHCruleTransform>(null, null, Transform.Translation(new Vector3d(1, 0, 0)));
            AgentInstance dormant = Agent(Content(Item("body", 0)), move);
            dormant.IsActive = false;
            AgentInstance undefined = new AgentInstance(null, Content(Item("body", 5)));
            // The dormant agent is inactive and the undefined one has a null definition; both must
            // stay in the returned population, in order and unmoved, while the third agent takes
            // its unit step from 9 to 10.
            List<AgentInstance> population = Run(new AgentSolverSettings(), dormant, undefined, Agent(Content(Item("body", 9)), move));

            Assert.Equal(new[] { "0,0,0", "5,0,0", "10,0,0" }, population.Select(a => a.Location("body").ToString()));
        }
    }

    public class CollisionTests
    {
        /// <summary>
        /// Either a point body or a two-unit line through (x, y); the line is vertical for "curve",
        /// and for "slant" its top end is shifted one unit in x.
        /// </summary>
        private static AgentGeoItem Body(string kind, double x, double y = 0) => kind == "point"
            ? Item("body", x, y)
            : new AgentGeoItem("body", new LineCurve(new Point3d(x, y - 1, 0), new Point3d(x + (kind == "slant" ? 1 : 0), y + 1, 0)));

        /// <summary>
        /// With the neighbour placed at (1, 1), every case keeps the nearest pair one unit apart
        /// along x, short of the 1.5 clearance by 0.5, which gives (-0.5,0,0). Two points at
        /// distance √2 ≈ 1.414 already clear 0.5 and leave no escape_vector.
        /// </summary>
        [Theory]
        [InlineData("point", "curve", 1.5, "-0.5,0,0")]
        [InlineData("curve", "point", 1.5, "-0.5,0,0")]
        [InlineData("curve", "slant", 1.5, "-0.5,0,0")]
        [InlineData("point", "point", 0.5, "none")]
        public void ProxiesWithinClearanceEscapeByTheMissingClearance(string target, string neighbor, double clearance, string vector)
        {
            AgentGeneInstruction detect = Rule<GHCruleDetectCollisionProxy>("body", "body", clearance, "g");
            AgentInstance agent = Run(new AgentSolverSettings(), Agent(Content(Body(target, 0)), detect), Agent(Content(Body(neighbor, 1, 1))))[0];

            Assert.Equal(vector, agent.Blackboard.TryGetValue("escape_vector", out object escape) ? escape.ToString() : "none");
        }

        [Fact]
        public void OnlyNeighborsWithTheNeighborTagCollideAndNeverTheAgentItself()
        {
            // The fence item is 5 away, outside the clearance of 2, and the body at 1 is inside it
            // but lacks the neighbour tag, so nothing collides. In the lone agent its own second
            // body is only 0.5 away, yet no collision is recorded.
            AgentInstance neighbor = Agent(Content(Item("body", 1), Item("fence", 5)));
            AgentInstance filtered = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0)), Rule<GHCruleDetectCollisionProxy>("body", "fence", 2.0, "g")), neighbor)[0];
            AgentInstance alone = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0), Item("body", 0.5)), Rule<GHCruleDetectCollisionProxy>("body", "", 2.0, "g")))[0];

            Assert.Equal(false, filtered.Blackboard["collision_status"]);
            Assert.Equal(false, alone.Blackboard["collision_status"]);
        }

        [Fact]
        public void ClearanceGivenAsTextIsReadWithADotDecimalOnACommaDecimalMachine()
        {
            // The components are built with a clearance of zero and then given the text "1.5", so
            // the distances checked below only match if that text is read as one and a half.
            AgentGeneInstruction detect = Rule<GHCruleDetectCollisionProxy>("body", "body", 0.0, "g");
            AgentGeneInstruction context = Rule<GHCruleDetectContextCollisionProxy>("body", "walls", "wall", 0.0, 0, "g");
            detect.SetParameterValue("Clearance", "1.5");
            context.SetParameterValue("Clearance", "1.5");
            AgentSolverSettings settings = new AgentSolverSettings { ContextGeoSets = new[] { new AgentContextGeoSet("walls", Content(Context("curve"))) } };

            // Under de-DE the comma is the decimal separator, so reading "1.5" with the machine's
            // culture would not give 1.5.
            InCulture("de-DE", () =>
            {
                Assert.Equal("-0.5,0,0", Run(settings, Agent(Content(Body("point", 0)), detect), Agent(Content(Body("curve", 1, 1))))[0].Blackboard["escape_vector"].ToString());
                // The point sits 0.5 above the wall line at z = 2, so the 1.5 clearance leaves 1
                // to escape straight up.
                Assert.Equal("0,0,1", Run(settings, Agent(Content(Item("body", 0, 0, 2.5)), context))[0].Blackboard["escape_vector"].ToString());
            });
        }

        /// <summary>
        /// Wall geometry for the context tests: a line, or a 10-by-10 plane surface, at z = 2, or
        /// else the cube from -2 to 2 as a mesh or a brep, so every kind has an edge or face at z =
        /// 2.
        /// </summary>
        private static AgentGeoItem Context(string kind)
        {
            Box cube = Cube(-2, -2, -2, 4);
            switch (kind)
            {
                case "curve": return new AgentGeoItem("wall", new LineCurve(new Point3d(-5, 0, 2), new Point3d(5, 0, 2)));
                case "surface": return new AgentGeoItem("wall", new PlaneSurface(PlaneAt(2), new Interval(-5, 5), new Interval(-5, 5)));
                case "mesh": return new AgentGeoItem("wall", Mesh(cube));
                default: return new AgentGeoItem("wall", Brep.CreateFromBox(cube));
            }
        }

        /// <summary>
        /// With clearance 1, a body at z = 2.5 is 0.5 from the wall at z = 2 and escapes 0.5 upward
        /// for every kind, in mode 0 and in mode 1. In mode 1 a point at z = 1.5, inside the closed
        /// cube, gets (0,0,1.5): the 0.5 to the top face plus the full clearance, for both brep and
        /// mesh.
        /// </summary>
        [Theory]
        [InlineData("curve", "point", 0, 2.5, "0,0,0.5")]
        [InlineData("surface", "point", 0, 2.5, "0,0,0.5")]
        [InlineData("surface", "curve", 0, 2.5, "0,0,0.5")]
        [InlineData("mesh", "point", 0, 2.5, "0,0,0.5")]
        [InlineData("brep", "point", 0, 2.5, "0,0,0.5")]
        [InlineData("brep", "point", 1, 1.5, "0,0,1.5")]
        [InlineData("mesh", "point", 1, 1.5, "0,0,1.5")]
        [InlineData("brep", "point", 1, 2.5, "0,0,0.5")]
        public void ContextWithinClearanceOrAroundThePointGivesAnEscape(string context, string target, int mode, double z, string vector)
        {
            AgentGeoItem body = target == "point" ? Item("body", 0, 0, z) : new AgentGeoItem("body", new LineCurve(new Point3d(-1, 0, z), new Point3d(1, 0, z)));
            AgentSolverSettings settings = new AgentSolverSettings { ContextGeoSets = new[] { new AgentContextGeoSet("walls", Content(Context(context))) } };
            AgentInstance agent = Run(settings, Agent(Content(body), Rule<GHCruleDetectContextCollisionProxy>("body", "walls", "wall", 1.0, mode, "g")))[0];

            Assert.Equal(vector, agent.Blackboard["escape_vector"].ToString());
        }

        [Fact]
        public void AnUnknownContextKeyFindsNothing()
        {
            AgentSolverSettings settings = new AgentSolverSettings { ContextGeoSets = new[] { new AgentContextGeoSet("walls", Content(Context("brep"))) } };
            // The rule asks for the set "fences" while only "walls" is given, and the run is
            // expected to finish with collision_status false.
            AgentInstance agent = Run(settings, Agent(Content(Item("body", 0)), Rule<GHCruleDetectContextCollisionProxy>("body", "fences", null, 1.0, 1, "g")))[0];

            Assert.Equal(false, agent.Blackboard["collision_status"]);
        }
    }

    public class ActionTests
    {
        /// <summary>
        /// Puts the agent's detector and the action in group g, against a neighbour body at (1,1,1)
        /// that is √3 ≈ 1.732 away, with a clearance of 2.
        /// </summary>
        private static List<AgentInstance> Collide(AgentGeoContent content, AgentGeneInstruction action) =>
            Run(new AgentSolverSettings(), Agent(content, Rule<GHCruleDetectCollisionProxy>("body", "body", 2.0, "g"), action), Agent(Content(Item("body", 1, 1, 1))));

        /// <summary>
        /// A clearance of 2√3 against a distance of √3 leaves √3 along the diagonal, an escape
        /// vector of (-1,-1,-1). Freeing x and z gives (-1,0,-1), and freeing y alone with
        /// multiplier 2 gives (0,-2,0).
        /// </summary>
        [Theory]
        [InlineData(true, false, true, 1.0, "-1,0,-1")]
        [InlineData(false, true, false, 2.0, "0,-2,0")]
        public void EscapeKeepsTheFreeAxesAndMultipliesTheVector(bool freeX, bool freeY, bool freeZ, double multiplier, string body)
        {
            AgentGeneInstruction escape = Rule<GHCruleActionEscape>("g", null, freeX, freeY, freeZ, multiplier);
            AgentInstance agent = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0)), Rule<GHCruleDetectCollisionProxy>("body", "body", 2 * Math.Sqrt(3), "g"), escape), Agent(Content(Item("body", 1, 1, 1))))[0];

            Assert.Equal(body, agent.Location("body").ToString());
        }

        [Fact]
        public void NumbersGivenAsTextAreReadWithADotDecimalOnACommaDecimalMachine()
        {
            AgentGeneInstruction escape = Rule<GHCruleActionEscape>("g", null, false, true, false);
            // The multiplier and, below, the transform's Scale are set as the text "1.5" after the
            // genes are built, so they are read under de-DE.
            escape.SetParameterValue("Multiplier", "1.5");
            IReadOnlyList<AgentGeneInstruction> dna = new AgentDefinition("[Start]\n  ACTION_TRANSFORM (CenterKey=core)", "A", Color.White, 30, false).DNA;
            dna[0].SetParameterValue("Scale", "1.5");
            AgentGeoContent content = Content(new AgentGeoItem("core", PlaneAt(0, 10)), Item("body", 11));

            InCulture("de-DE", () =>
            {
                // Escape keeps only the y of (-1,-1,-1), times 1.5; the next check scales by 1.5
                // about the core plane at x = 10, which moves the body at 11 to 11.5.
                Assert.Equal("0,-1.5,0", Run(new AgentSolverSettings(), Agent(Content(Item("body", 0)), Rule<GHCruleDetectCollisionProxy>("body", "body", 2 * Math.Sqrt(3), "g"), escape), Agent(Content(Item("body", 1, 1, 1))))[0].Location("body").ToString());
                Assert.Equal("11.5,0,0", Run(new AgentSolverSettings(), Agent(content, dna.ToArray()))[0].Location("body").ToString());
            });
        }

        /// <summary>
        /// Neighbours at (1,0) and (0,2), within clearance 3, give the candidates (-2,0,0) and
        /// (0,-1,0), weighted by 1/distance^power. Power 0 averages them to (-1,-0.5). Power 1 uses
        /// weights 1 and 0.5, giving (-2/1.5, -0.5/1.5) = (-1.333,-0.333). Power 2 uses 1 and 0.25,
        /// giving (-1.6,-0.2).
        /// </summary>
        [Theory]
        [InlineData(0.0, "-1,-0.5,0")]
        [InlineData(1.0, "-1.333,-0.333,0")]
        [InlineData(2.0, "-1.6,-0.2,0")]
        public void EscapeWeightsSeveralCandidatesByDistancePower(double power, string body)
        {
            AgentGeneInstruction escape = Rule<GHCruleActionEscape>("g", null, null, null, null, null, power);
            AgentInstance agent = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0)), Rule<GHCruleDetectCollisionProxy>("body", "body", 3.0, "g"), escape), Agent(Content(Item("body", 1), Item("body", 0, 2))))[0];

            Assert.Equal(body, agent.Location("body").ToString());
        }

        /// <summary>
        /// The missing clearance, 2 − √3 ≈ 0.268 along the diagonal, gives about -0.155 per axis.
        /// With affected tag "core" only the core at (0,0,5) moves. With group "other" the escape
        /// does not answer group g, so nothing moves. The agent's plane stays at the origin in both
        /// cases.
        /// </summary>
        [Theory]
        [InlineData("core", "g", "0,0,0", "-0.155,-0.155,4.845")]
        [InlineData("", "other", "0,0,0", "0,0,5")]
        public void EscapeMovesOnlyTheAffectedTagAndOnlyForItsRuleGroup(string affectedTag, string ruleGroup, string body, string core)
        {
            AgentInstance agent = Collide(Content(Item("body", 0), Item("core", 0, 0, 5)), Rule<GHCruleActionEscape>(ruleGroup, affectedTag))[0];

            Assert.Equal(body, agent.Location("body").ToString());
            Assert.Equal(core, agent.Location("core").ToString());
            Assert.Equal("0,0,0", agent.CurrentPlane.Origin.ToString());
        }

        /// <summary>
        /// Tag "core" removes only the core. "BODY" removes the body whatever its case and leaves
        /// no items, so the emptied agent drops out and only the neighbour remains. Group "other"
        /// removes nothing.
        /// </summary>
        [Theory]
        [InlineData("core", "g", "body")]
        [InlineData("BODY", "g", "killed")]
        [InlineData("", "other", "body,core")]
        public void KillRemovesTheAffectedTagKillsTheEmptiedAgentAndKeepsToItsRuleGroup(string affectedTag, string ruleGroup, string left)
        {
            AgentGeoContent content = affectedTag == "BODY" ? Content(Item("body", 0)) : Content(Item("body", 0), Item("core", 0, 0, 5));
            List<AgentInstance> population = Collide(content, Rule<GHCruleKill>(ruleGroup, affectedTag));

            Assert.Equal(left, population.Count == 1 ? "killed" : string.Join(",", population[0].LocalGeoContent.Items.Select(i => i.Tag)));
        }

        [Fact]
        public void ExpansionSpawnsCountChildrenPerPlaneTransformedAroundTheirBasePlane()
        {
            // The east plane's x axis is world y, so a body one unit along the base plane's x
            // lands at (5,1,0). Two transforms times two expansion planes make four children, and
            // the translation adds one more unit along each plane's x.
            Plane east = new Plane(new Point3d(5, 0, 0), Vector3d.YAxis, -Vector3d.XAxis);
            AgentGeneInstruction expand = Rule<GHCruleExpansion>(null, null, 2, new object[] { Transform.Identity, Transform.Translation(new Vector3d(1, 0, 0)) });
            AgentGeoContent content = Content(new AgentGeoItem("basePlane", Plane.WorldXY), Item("body", 1), new AgentGeoItem("expansionPlane", east), new AgentGeoItem("expansionPlane", PlaneAt(0, -5)));
            // Skip(1) drops the parent, which the expected lists show comes first, ahead of its
            // children.
            List<AgentInstance> children = Run(new AgentSolverSettings(), Agent(content, expand)).Skip(1).ToList();

            Assert.Equal(new[] { "5,1,0", "5,2,0", "-4,0,0", "-3,0,0" }, children.Select(c => c.Location("body").ToString()));
            Assert.Equal(new[] { "5,0,0", "5,1,0", "-5,0,0", "-4,0,0" }, children.Select(c => c.CurrentPlane.Origin.ToString()));
        }

        [Fact]
        public void ExpansionFallsBackToTheAgentPlaneAndItsChildrenJoinAfterTheSubIteration()
        {
            AgentGeoContent content = Content(new AgentGeoItem("basePlane", Plane.WorldXY), Item("body", 1));
            // With no expansionPlane items, the parent's own plane, PlaneAt(3) with its origin at
            // (0,0,3), is used, so the child's body lands at (1,0,3).
            AgentInstance parent = new AgentInstance(new AgentDefinition("p", content, new[] { Rule<GHCruleExpansion>() }), PlaneAt(3), content);

            Assert.Equal(new[] { "1,0,0", "1,0,3" }, Run(new AgentSolverSettings(), parent).Select(a => a.Location("body").ToString()));
            Assert.Equal(3, Run(new AgentSolverSettings { SubIterations = 2 }, parent).Count);
        }

        /// <summary>
        /// The core plane at (10,0,0) has its x along world y and its y along world -x, so its z is
        /// world z. Translation 1 along its x moves the body from (11,0,0) to (11,1,0), 90° about
        /// its z turns the body to (10,1,0), π turns it to (9,0,0), and scale 2 sends it to
        /// (12,0,0). Plain Rotation is read in radians. The wing at (10,0,1) lies on that axis, so
        /// only translation and scale move it, and with TargetTag=body it stays put.
        /// </summary>
        [Theory]
        [InlineData("Translation=1,0,0", "11,1,0", "10,1,1")]
        [InlineData("RotationDegrees=90", "10,1,0", "10,0,1")]
        [InlineData("RotationRadians=3.141592653589793", "9,0,0", "10,0,1")]
        [InlineData("Rotation=1.5707963267948966", "10,1,0", "10,0,1")]
        [InlineData("Scale=2", "12,0,0", "10,0,2")]
        [InlineData("Translation=1,0,0; TargetTag=body", "11,1,0", "10,0,1")]
        public void TransformParametersActInTheCenterPlaneAxesOnTheTargetItems(string parameters, string body, string wing)
        {
            IReadOnlyList<AgentGeneInstruction> dna = new AgentDefinition("[Start]\n  ACTION_TRANSFORM {" + parameters + "} (CenterKey=core)", "A", Color.White, 30, false).DNA;
            AgentGeoContent content = Content(new AgentGeoItem("core", new Plane(new Point3d(10, 0, 0), Vector3d.YAxis, -Vector3d.XAxis)), Item("body", 11), Item("wing", 10, 0, 1));
            AgentInstance agent = Run(new AgentSolverSettings(), Agent(content, dna.ToArray()))[0];

            Assert.Equal(body, agent.Location("body").ToString());
            Assert.Equal(wing, agent.Location("wing").ToString());
        }
    }

    public class GeoContentTests
    {
        private class Lift : SpaceMorph
        {
            /// <summary>
            /// Lifts each point by x², so a point at x = 2 rises by 4 and one at x = 3 rises by 9.
            /// </summary>
            public override Point3d MorphPoint(Point3d point) => new Point3d(point.X, point.Y, point.Z + point.X * point.X);
        }

        private static AgentGeoContent Mixed() => Content(new AgentGeoItem("basePlane", PlaneAt(0, 2)), new AgentGeoItem("edge", new LineCurve(new Point3d(1, 0, 0), new Point3d(3, 0, 0))));

        [Fact]
        public void TransformMorphAndDuplicateKeepPlaneItemsAsPlanesAndKeepTags()
        {
            // Each operation runs on its own fresh Mixed(), so the three results do not share
            // geometry.
            AgentGeoContent moved = (AgentGeoContent)Mixed().Transform(Transform.Translation(new Vector3d(0, 0, 1)));
            AgentGeoContent morphed = (AgentGeoContent)Mixed().Morph(new Lift());
            AgentGeoContent copy = (AgentGeoContent)Mixed().DuplicateGeometry();

            foreach (AgentGeoContent content in new[] { moved, morphed, copy })
            {
                Assert.Equal(new[] { "basePlane", "edge" }, content.Items.Select(i => i.Tag));
                Assert.Equal(new[] { true, false }, content.Items.Select(i => i.HasPlane));
            }
            // The base plane at (2,0,0) moves to z = 1 under the translation and to z = 4 under
            // the lift, and the plane item's Value is a Point at the moved origin. The edge's far
            // end at x = 3 rises to z = 9.
            Assert.Equal("2,0,1", moved.Items[0].PlaneValue.Origin.ToString());
            Assert.Equal("2,0,4", morphed.Items[0].PlaneValue.Origin.ToString());
            Assert.Equal("2,0,4", ((Rhino.Geometry.Point)morphed.Items[0].Value).Location.ToString());
            Assert.Equal("3,0,9", morphed.Items[1].Boundingbox.Max.ToString());
        }

        [Fact]
        public void TagLookupsMatchExactlyByContainingOrIgnoringCaseToRemove()
        {
            AgentGeoContent content = Content(Item("body", 0), Item("Body", 1), Item("bodyPart", 2), Item("plane", 3));

            // GetByTag matches "body" only and not "Body". GetByContainsTag is case-sensitive too,
            // so "Body" is left out. RemoveByTag("BODY") ignores case, removes two items and
            // returns that count.
            Assert.Single(content.GetByTag("body"));
            Assert.Equal(new[] { "body", "bodyPart" }, content.GetByContainsTag("body").Select(i => i.Tag));
            Assert.Equal(2, content.RemoveByTag("BODY"));
            Assert.Equal(new[] { "bodyPart", "plane" }, content.Items.Select(i => i.Tag));
        }

        /// <summary>
        /// A plane item draws its origin and two lines to the ends of its unit x and y axes, a
        /// plane surface is drawn as a brep, and only meshes and breps add shaded calls.
        /// </summary>
        [Theory]
        [InlineData("plane", "DrawPoint 2,0,0|DrawLine 2,0,0 3,0,0|DrawLine 2,0,0 2,1,0", "")]
        [InlineData("curve", "DrawCurve", "")]
        [InlineData("mesh", "DrawMeshWires", "DrawMeshShaded")]
        [InlineData("brep", "DrawBrepWires", "DrawBrepShaded")]
        [InlineData("surface", "DrawBrepWires", "DrawBrepShaded")]
        [InlineData("point", "DrawPoint 1,2,3", "")]
        public void PreviewAsksThePipelineForWhatEachKindNeeds(string kind, string wires, string meshes)
        {
            Dictionary<string, AgentGeoItem> items = new Dictionary<string, AgentGeoItem>
            {
                { "plane", Mixed().Items[0] },
                { "curve", Mixed().Items[1] },
                { "mesh", new AgentGeoItem("m", Mesh(Cube(0, 0, 0, 1))) },
                { "brep", new AgentGeoItem("b", Brep.CreateFromBox(Cube(0, 0, 0, 1))) },
                { "surface", new AgentGeoItem("s", new PlaneSurface(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1))) },
                { "point", Item("p", 1, 2, 3) }
            };
            AgentGeoContent content = Content(items[kind]);
            // Separate pipelines keep the wire calls and the mesh calls apart, and the expected
            // strings list what each one's Drawn holds, joined by "|".
            DisplayPipeline wirePipeline = new DisplayPipeline(), meshPipeline = new DisplayPipeline();
            content.DrawViewportWires(new GH_PreviewWireArgs(wirePipeline, Color.Black, 1));
            content.DrawViewportMeshes(new GH_PreviewMeshArgs(meshPipeline, new DisplayMaterial()));

            Assert.Equal(wires, string.Join("|", wirePipeline.Drawn));
            Assert.Equal(meshes, string.Join("|", meshPipeline.Drawn));
        }
    }
}

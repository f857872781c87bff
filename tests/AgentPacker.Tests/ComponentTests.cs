/*
 * These xUnit tests exercise the plug-in's Grasshopper components through the static helpers of
 * Host. Each test builds a component, solves it with input values, then checks its output data,
 * its runtime messages or the positions agents end at. Gene rules are also run directly through
 * Run with AgentSolverSettings, so a rule's effect can be checked without a solver component.
 * Positions are compared with Near, sometimes with a 1e-6 tolerance. Going by the expected
 * locations, Item(tag, x, y, z) is a point item at those coordinates, with missing coordinates
 * taken as zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static AgentPacker.Tests.Host;

namespace AgentPacker.Tests
{
    public class GeoContentComponentTests
    {
        [Fact]
        public void DefineGeoItemWrapsGeometryAndPlanesAndWarnsOfTheRest()
        {
            LineCurve curve = new LineCurve(Point3d.Origin, new Point3d(1, 0, 0));
            Plane plane = new Plane(new Point3d(0, 0, 5), Vector3d.XAxis, Vector3d.YAxis);
            // Five inputs are given: a curve, a point goo, a string, a mesh and a plane. Only the
            // string, at index 2, draws a warning.
            GHCdefineGeoItem c = Solve(new GHCdefineGeoItem(), "body", new object[] { new GH_Curve(curve), new GH_Point(new Point3d(1, 2, 3)), "text", Mesh(Cube(0, 0, 0, 1)), plane });

            List<AgentGeoItem> items = c.Data().Cast<AgentGeoItem>().ToList();
            // The plane item's value is a Point, so it is told apart from geometry only by
            // HasPlane at 832.
            Assert.Equal(new[] { "LineCurve", "Point", "Mesh", "Point" }, items.Select(i => i.Value.GetType().Name));
            Assert.All(items, i => Assert.Equal("body", i.Tag));
            // The item holds a copy of the curve, not the curve that was passed in.
            Assert.NotSame(curve, items[0].Value);
            Assert.Equal("1,2,3", ((Point)items[1].Value).Location.ToString());
            Assert.Equal(new[] { false, false, false, true }, items.Select(i => i.HasPlane));
            Assert.Equal(plane.Origin, items[3].PlaneValue.Origin);
            Assert.Equal("Input item 2 is not supported geometry.", Assert.Single(c.Messages(GH_RuntimeMessageLevel.Warning)));
        }

        [Fact]
        public void DefineGeoContentPacksCopiesOfTheItems()
        {
            AgentGeoItem body = Item("body", 0);
            // The cast keeps the array as one argument, a single list input, instead of spreading
            // it over inputs. The string "text" is dropped without any warning that this test
            // checks.
            GHCdefineGeoContent c = Solve(new GHCdefineGeoContent(), (object)new object[] { body, new AgentGeoItem("basePlane", Plane.WorldXY), "text" });

            AgentGeoContent content = Assert.IsType<AgentGeoContent>(Assert.Single(c.Data()));
            Assert.Equal(new[] { "body", "basePlane" }, content.Items.Select(i => i.Tag));
            // Packing copies each item, so the content does not share the input items.
            Assert.NotSame(body, content.Items[0]);
            Assert.True(content.Items[1].HasPlane);
        }

        [Theory]
        [InlineData(2, "body")]
        [InlineData(1, "body,bodyPart")]
        [InlineData(-1, "plane")]
        [InlineData(-2, "bodyPart,plane")]
        public void FilterGeoTagKeepsWhatItsModeMatches(int mode, string expected)
        {
            // The modes, read from the expectations: 2 keeps exact "body"; 1 keeps tags containing
            // it (body, bodyPart); -1 keeps tags not containing it (plane); -2 keeps tags not
            // exactly equal to it (bodyPart, plane).
            GHCfilterGeoTag c = Solve(new GHCfilterGeoTag(), new object[] { Item("body", 0), Item("bodyPart", 1), Item("plane", 2) }, "body", mode);

            Assert.Equal(expected, string.Join(",", c.Data().Cast<AgentGeoItem>().Select(i => i.Tag)));
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(0, 2)]
        public void GetGeoByTagReleasesTheMatchingGeometry(int mode, int count)
        {
            AgentGeoContent content = Content(new AgentGeoItem("body", new LineCurve(Point3d.Origin, new Point3d(1, 0, 0))), Item("bodyPart", 2), Item("plane", 3));
            // Mode 1 releases only the exact "body" item (1 geometry), and mode 0 also releases
            // bodyPart (2). The LineCurve comes first either way.
            GHCgetGeoByTag c = Solve(new GHCgetGeoByTag(), "body", mode, content);

            List<GeometryBase> geometry = c.Values<GeometryBase>();
            Assert.Equal(count, geometry.Count);
            Assert.IsType<LineCurve>(geometry[0]);
        }

        [Fact]
        public void ReleaseGeoItemGivesBackRhinoGeometryGoo()
        {
            object[] items =
            {
                new AgentGeoItem("c", new LineCurve(Point3d.Origin, new Point3d(1, 0, 0))),
                new AgentGeoItem("b", Brep.CreateFromBox(Cube(0, 0, 0, 1))),
                new AgentGeoItem("m", Mesh(Cube(0, 0, 0, 1))),
                Item("p", 1, 2, 3),
                new AgentGeoItem("s", new PlaneSurface(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1)))
            };
            GHCreleaseGeoItem c = Solve(new GHCreleaseGeoItem(), (object)items);

            // The PlaneSurface comes back as a GH_Brep rather than a surface type, and the point
            // item as a GH_Point.
            Assert.Equal(new[] { typeof(GH_Curve), typeof(GH_Brep), typeof(GH_Mesh), typeof(GH_Point), typeof(GH_Brep) }, c.Data().Select(g => g.GetType()));
            Assert.Equal("1,2,3", c.Data()[3].ToString());
        }

        [Fact]
        public void UnpackGeoContentGivesEachContentItsOwnBranch()
        {
            GHCunpackGeoContent c = Solve(new GHCunpackGeoContent(), (object)new object[] { Content(Item("a", 0), Item("b", 1)), Content(Item("c", 2)) });

            // Each of the two contents gets its own branch, {0;0} and {0;1}, while the flattened
            // data keeps the item order a, b, c.
            Assert.Equal(new[] { "{0;0}", "{0;1}" }, c.Out().VolatileData.Paths.Select(p => p.ToString()));
            Assert.Equal(new[] { "a", "b", "c" }, c.Data().Cast<AgentGeoItem>().Select(i => i.Tag));
        }
    }

    public class AgentComponentTests
    {
        [Fact]
        public void DefineAgentPackagesContentAndGenes()
        {
            AgentGeneInstruction detect = Rule<GHCruleDetectCollisionProxy>("body");
            AgentGeneInstruction kill = Rule<GHCruleKill>();
            // The genes go in as a single list; the assertions check that their order and keys
            // survive packaging.
            GHCdefineAgent c = Solve(new GHCdefineAgent(), "A", Content(Item("body", 0), Item("core", 1)), new object[] { detect, kill });

            AgentDefinition definition = Assert.Single(c.Values<AgentDefinition>());
            Assert.Equal("A", definition.AgentName);
            Assert.Equal(new[] { "DETECT_COLLISION_PROXY", "ACTION_KILL" }, definition.DNA.Select(g => g.Key));
            Assert.Equal(2, definition.GeoContent.Count);
            // The remark counts the two genes and the two geo items of the content.
            Assert.Equal("Packaged AgentDefinition with 2 gene(s) and 2 geo item(s).", Assert.Single(c.Messages(GH_RuntimeMessageLevel.Remark)));
        }

        [Fact]
        public void UnpackAgentInstanceGivesNameAndContent()
        {
            AgentInstance named = new AgentInstance(new AgentDefinition("A"), Content(Item("body", 0)));
            AgentInstance unnamed = new AgentInstance(null, Content(Item("body", 1), Item("core", 2)));
            // An instance built on a null definition still unpacks, giving an empty name where a
            // named one gives its AgentName.
            GHCunpackAgentInstance c = Solve(new GHCunpackAgentInstance(), (object)new object[] { new GH_ObjectWrapper(named), new GH_ObjectWrapper(unnamed) });

            Assert.Equal(new[] { "A", "" }, c.Values<string>(0));
            // Content counts are 1 and 2, matching the items each instance was built with.
            Assert.Equal(new[] { 1, 2 }, c.Data(1).Cast<AgentGeoContent>().Select(g => g.Count));
        }

        [Fact]
        public void AssembleDnaOrdersTheGenesOfEachInputTheCanvasAdds()
        {
            GHCassembleDNA c = new GHCassembleDNA();
            IGH_VariableParameterComponent variable = c;
            Assert.True(variable.CanInsertParameter(GH_ParameterSide.Input, 1));
            // This inserts a second input at index 1, as the canvas would. The maintenance call
            // then renames the inputs G1 and G2, and OnParametersChanged applies the change before
            // solving.
            c.Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, 1), 1);
            variable.VariableParameterMaintenance();
            c.Params.OnParametersChanged();
            Solve(c, Rule<GHCruleDetectCollisionProxy>("body"), Rule<GHCruleActionEscape>("g"));

            Assert.Equal(new[] { "G1", "G2" }, c.Params.Input.Select(p => p.NickName));
            // Genes come out in input order: G1's detect rule, then G2's escape rule.
            Assert.Equal(new[] { "DETECT_COLLISION_PROXY", "ACTION_ESCAPE" }, c.Values<AgentGeneInstruction>().Select(g => g.Key));
            Assert.Equal("Assembled DNA with 2 gene(s).", Assert.Single(c.Messages(GH_RuntimeMessageLevel.Blank)));
        }

        [Fact]
        public void CloneDebugReportsIndependentCopies()
        {
            List<string> log = Solve(new DebugGHC()).Values<string>();

            Assert.Contains("  Clone Tag: tagB", log);
            Assert.Contains("  Original Tag: tagA", log);
            // Exactly three reference comparisons in the debug log must report distinct objects.
            Assert.Equal(3, log.Count(line => line == "  Same Reference: False"));
            Assert.Contains("  Same GeoContent Reference: False", log);
        }

        [Fact]
        public void ComponentIconsLoadFromTheResourcesOfBothPlugIns()
        {
            System.Drawing.Bitmap icon = new GHCruleKill().Icon_24x24;

            Assert.Equal(24, icon.Width);
            // Icons of both plug-ins, the core one and AgentPacker.UI, are checked to be 24
            // pixels.
            Assert.Equal(24, new GHCIterationSolver().Icon_24x24.Height);
            Assert.Equal(24, new AgentPacker.UI.IterateComponent().Icon_24x24.Width);
        }
    }

    public class ContentComponentTests
    {
        /// <summary>
        /// Builds a Numeric content item whose values are the given doubles wrapped as GH_Number.
        /// </summary>
        private static AgentContentItem Entry(string key, params double[] values) =>
            new AgentContentItem(key, values.Select(v => (IGH_Goo)new GH_Number(v)).ToList(), AgentContentKind.Numeric);

        [Fact]
        public void DefineContentItemKeysAndClassifiesItsValues()
        {
            AgentContentItem numeric = Solve(new GHCdefineContentItem(), "size", new object[] { 1.0, 2 }).Values<AgentContentItem>()[0];
            // A key of only whitespace counts as empty. Mixing text with a curve makes the item
            // Mixed, where 1.0 and 2 at 974 made it Numeric.
            GHCdefineContentItem unnamed = Solve(new GHCdefineContentItem(), " ", new object[] { "text", new GH_Curve(new LineCurve(Point3d.Origin, new Point3d(1, 0, 0))) });

            Assert.Equal(AgentContentKind.Numeric, numeric.ContentKind);
            Assert.Equal(2, numeric.Values.Count);
            AgentContentItem mixed = unnamed.Values<AgentContentItem>()[0];
            Assert.Equal("Unnamed", mixed.Key);
            Assert.Equal(AgentContentKind.Mixed, mixed.ContentKind);
            Assert.Equal("Key is empty. Using 'Unnamed'.", Assert.Single(unnamed.Messages(GH_RuntimeMessageLevel.Warning)));
        }

        [Fact]
        public void DefineContentMergesItemsUnderTheirKeys()
        {
            // The two "a" entries merge into one key holding 2 values. "text", at index 3, is
            // reported by its 0-based input position.
            GHCdefineContent c = Solve(new GHCdefineContent(), (object)new object[] { Entry("a", 1), Entry("a", 2), Entry("b", 3), "text" });

            AgentContent content = Assert.IsType<AgentContent>(Assert.Single(c.Data()));
            Assert.Equal(2, content.Value["a"].Count);
            Assert.Single(content.Value["b"]);
            Assert.Equal("Input item 3 is not an AgentContentItem.", Assert.Single(c.Messages(GH_RuntimeMessageLevel.Warning)));
        }

        [Fact]
        public void GetAllContentMakesOneOutputPerKey()
        {
            AgentContent content = Solve(new GHCdefineContent(), (object)new object[] { Entry("b", 2), Entry("a", 1, 3) }).Data().Cast<AgentContent>().Single();
            GHCgetContent c = Solve(new GHCgetContent(), content);

            // Outputs follow key order, so "a" comes before "b" even though "b" was added first;
            // a's output holds its values 1 and 3.
            Assert.Equal(new[] { "a", "b" }, c.Params.Output.Select(p => p.NickName));
            Assert.Equal(new[] { 1.0, 3.0 }, c.Values<double>(0));
            Assert.Equal(new[] { 2.0 }, c.Values<double>(1));
        }

        [Theory]
        [InlineData(1, "1")]
        [InlineData(0, "1,2")]
        public void GetContentByKeyMatchesExactlyOrByContaining(int mode, string expected)
        {
            AgentContent content = Solve(new GHCdefineContent(), (object)new object[] { Entry("size", 1), Entry("sizeMax", 2) }).Data().Cast<AgentContent>().Single();
            // Mode 1 takes only the exact key "size" (value 1), while mode 0 also takes "sizeMax",
            // whose key contains it (values 1 and 2).
            GHCgetContentByKey c = Solve(new GHCgetContentByKey(), "size", mode, content);

            Assert.Equal(expected, string.Join(",", c.Values<double>()));
        }
    }

    public class SolverComponentTests
    {
        /// <summary>
        /// A 10-unit wall along the X axis from -5 to 5, so the distance to it from a point near
        /// the middle is its |y|.
        /// </summary>
        private static AgentGeoContent Wall() => Content(new AgentGeoItem("wall", new LineCurve(new Point3d(-5, 0, 0), new Point3d(5, 0, 0))));

        [Fact]
        public void DefineContextGeoSetNamesItsContent()
        {
            AgentContextGeoSet set = Solve(new GHCdefineContextGeoSet(), "walls", Content(Item("a", 0), Item("b", 1))).Values<AgentContextGeoSet>()[0];

            Assert.Equal("walls", set.Key);
            Assert.Equal(2, set.Content.Count);
            // The same content wrapped in a GH_ObjectWrapper is accepted as well and gives the
            // same 2 items.
            Assert.Equal(2, Solve(new GHCdefineContextGeoSet(), "walls", new GH_ObjectWrapper(Content(Item("a", 0), Item("b", 1)))).Values<AgentContextGeoSet>()[0].Content.Count);
        }

        [Fact]
        public void DefineContextGeoSetWarnsOfAnEmptyKeyAndRefusesAnythingButGeoContent()
        {
            // An empty key still yields a set, with one warning.
            GHCdefineContextGeoSet unnamed = Solve(new GHCdefineContextGeoSet(), "", Content(Item("a", 0), Item("b", 1)));
            // A single geo item in place of content yields no data and an error.
            GHCdefineContextGeoSet item = Solve(new GHCdefineContextGeoSet(), "walls", Item("a", 0));

            Assert.Single(unnamed.Data());
            Assert.Single(unnamed.Messages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(item.Data());
            Assert.Equal("Context GeoContent input must be an AgentGeoContent object.", Assert.Single(item.Messages(GH_RuntimeMessageLevel.Error)));
        }

        [Fact]
        public void IterationSolverRunsTheDefinitionsAgainstTheContextSets()
        {
            // The detector writes to rule group "g" and the escape acts on "g"; the context key
            // "walls" names the set built below.
            AgentGeneInstruction[] dna = { Rule<GHCruleDetectContextCollisionProxy>("body", "walls", null, 1.0, 0, "g"), Rule<GHCruleActionEscape>("g") };
            GHCdefineContextGeoSet walls = Solve(new GHCdefineContextGeoSet(), "walls", Wall());
            // Both definitions share the DNA. Agent a's body starts at (0, 0.5) and b's at (3,
            // -0.25), so they lie 0.5 and 0.25 from the wall.
            object[] definitions = { new AgentDefinition("a", Content(Item("body", 0, 0.5)), dna), new AgentDefinition("b", Content(Item("body", 3, -0.25)), dna) };
            GHCIterationSolver c = Solve(new GHCIterationSolver(), definitions, 3, null, 2, walls.Out());

            List<AgentInstance> agents = c.Values<AgentInstance>();
            Assert.Equal(new[] { "a", "b" }, agents.Select(a => a.Definition.AgentName));
            // With clearance 1.0 each body ends exactly 1 from the wall on its own side: a goes
            // from y 0.5 to 1, and b from -0.25 to -1.
            Near(new Point3d(0, 1, 0), agents[0].Location("body"), 1e-6);
            Near(new Point3d(3, -1, 0), agents[1].Location("body"), 1e-6);
            // Passing 2 in place of null in the fourth input leaves agent a at the same final
            // location.
            Near(new Point3d(0, 1, 0), Solve(new GHCIterationSolver(), definitions, 3, 2, 2, walls.Out()).Values<AgentInstance>()[0].Location("body"), 1e-6);
            // A plain string is no AgentDefinition, so the solver reports an error.
            Assert.Equal("Input does not contain any valid AgentDefinition objects.", Assert.Single(Solve(new GHCIterationSolver(), "text").Messages(GH_RuntimeMessageLevel.Error)));
        }

        [Fact]
        public void IterationSolverTransformsAroundThePlaneTheEscapeMoved()
        {
            // The three genes run in this order: detect within clearance 1.5, escape on group "g",
            // then a quarter turn about Z.
            AgentGeneInstruction[] dna =
            {
                Rule<GHCruleDetectCollisionProxy>("body", "body", 1.5, "g"),
                Rule<GHCruleActionEscape>("g"),
                Rule<GHCruleTransform>(null, null, Transform.Rotation(Math.PI / 2, Vector3d.ZAxis, Point3d.Origin))
            };
            object[] definitions = { new AgentDefinition("a", Content(Item("body", 0)), dna), new AgentDefinition("b", Content(Item("body", 1)), dna) };
            List<AgentInstance> agents = Solve(new GHCIterationSolver(), (object)definitions).Values<AgentInstance>();

            // Agent a's plane has followed its escape to (-0.5, 0, 0), so the rotation about it
            // leaves a's body in place.
            Near(new Point3d(-0.5, 0, 0), agents[0].CurrentPlane.Origin);
            Near(new Point3d(-0.5, 0, 0), agents[0].Location("body"));
            // Agent b's body at (1, 0, 0) turns a quarter about Z to (0, 1, 0).
            Near(new Point3d(0, 1, 0), agents[1].Location("body"), 1e-6);
        }

        [Fact]
        public void OneIterationSolverRunsOnlyTheFirstGenes()
        {
            // The translation is given as a double array, which the transform gene accepts.
            AgentGeneInstruction move = new AgentGeneInstruction("ACTION_TRANSFORM", "", "", "", "", new Dictionary<string, object> { { "Translation", new[] { 1.0, 0, 0 } } });
            GHC1IterationSolver c = Solve(new GHC1IterationSolver(), new AgentDefinition("A", Content(Item("body", 0)), new[] { move, move }), 1);

            // With 1 in the second input, only the first of the two identical moves runs, so the
            // body goes from x 0 to 1, not 2; the log confirms 2 genes available and 1 executed.
            Near(new Point3d(1, 0, 0), c.Values<AgentInstance>(0)[0].Location("body"));
            Assert.Equal(new[] { "Agent: A", "Genes available: 2", "Genes executed: 1", "Solver returned instance: True" }, c.Values<string>(1));
        }
    }

    public class RuleComponentTests
    {
        [Fact]
        public void RuleDetectCollisionProxyFindsPointsWithinClearance()
        {
            // The bodies are 1 apart, 1 short of the clearance of 2.
            AgentGeneInstruction detect = Rule<GHCruleDetectCollisionProxy>("body", "body", 2.0, "g");
            List<AgentInstance> agents = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0)), detect), Agent(Content(Item("body", 1)), detect));

            // The escape vectors point away from each other along X, each with length 1, the full
            // shortfall.
            Assert.Equal(new Vector3d(-1, 0, 0), agents[0].Blackboard["escape_vector"]);
            Assert.Equal(new Vector3d(1, 0, 0), agents[1].Blackboard["escape_vector"]);
            Assert.Equal("g", agents[1].Blackboard["collision_rule_group"]);
        }

        [Fact]
        public void RuleDetectContextCollisionProxyFindsNamedContextWithinClearance()
        {
            AgentGeneInstruction detect = Rule<GHCruleDetectContextCollisionProxy>("body", "walls", null, 1.0, 0, "g");
            // The wall point sits at (0, 0.25), so the body at the origin lies 0.75 inside the
            // clearance of 1.0.
            AgentSolverSettings settings = new AgentSolverSettings { ContextGeoSets = new[] { new AgentContextGeoSet("walls", Content(Item("wall", 0, 0.25))) } };
            AgentInstance agent = Assert.Single(Run(settings, Agent(Content(Item("body", 0)), detect)));

            Assert.Equal(true, agent.Blackboard["collision_status"]);
            // The escape vector (0, -0.75, 0) pushes the body straight away from the wall point by
            // that shortfall.
            Near(new Point3d(0, -0.75, 0), Point3d.Origin + (Vector3d)agent.Blackboard["escape_vector"]);
            // Solving the rule component with only a target tag leaves its context key empty,
            // which draws a warning.
            Assert.Equal("Context Key is empty. This rule will not find a context geometry set.", Assert.Single(Solve(new GHCruleDetectContextCollisionProxy(), "body").Messages(GH_RuntimeMessageLevel.Warning)));
        }

        [Fact]
        public void RuleEscapeMovesTheWholeAgentOutOfTheCollision()
        {
            AgentGeneInstruction[] dna = { Rule<GHCruleDetectCollisionProxy>("body", "body", 2.0, "g"), Rule<GHCruleActionEscape>("g") };
            // Agent a also carries a core point at (0, 1), which shows whether the whole agent
            // moves.
            List<AgentInstance> agents = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0), Item("core", 0, 1)), dna), Agent(Content(Item("body", 1)), dna));

            Near(new Point3d(-1, 0, 0), agents[0].Location("body"));
            // The core point and the plane origin shift by the same (-1, 0, 0) as the body, while
            // b stays at x 1 within 1e-6.
            Near(new Point3d(-1, 1, 0), agents[0].Location("core"));
            Near(new Point3d(-1, 0, 0), agents[0].CurrentPlane.Origin);
            Near(new Point3d(1, 0, 0), agents[1].Location("body"), 1e-6);
        }

        [Fact]
        public void RuleExpansionSpawnsAChildOnEachExpansionPlane()
        {
            // The east plane lies at (5, 0, 0), and its X axis is world Y.
            Plane east = new Plane(new Point3d(5, 0, 0), Vector3d.YAxis, -Vector3d.XAxis);
            AgentInstance parent = Agent(Content(new AgentGeoItem("basePlane", Plane.WorldXY), Item("body", 1), new AgentGeoItem("expansionPlane", east)), Rule<GHCruleExpansion>());
            List<AgentInstance> population = Run(new AgentSolverSettings(), parent);

            Assert.Equal(2, population.Count);
            // After spawning, the parent stays in the population but inactive, which gives the
            // count of 2.
            Assert.False(population[0].IsActive);
            // The child's body, at (1, 0, 0) relative to the parent's base plane, is mapped onto
            // the east plane, so its local X of 1 becomes world (5, 1, 0).
            Near(new Point3d(5, 1, 0), population[1].Location("body"));
            Near(east.Origin, population[1].CurrentPlane.Origin);
        }

        [Fact]
        public void RuleKillRemovesTheCollidingAgent()
        {
            AgentGeneInstruction[] dna = { Rule<GHCruleDetectCollisionProxy>("body", "body", 2.0, "collision"), Rule<GHCruleKill>() };
            // Bodies sit at 0, 1 and 9 with a clearance of 2, so only the first two collide.
            List<AgentInstance> survivors = Run(new AgentSolverSettings(), Agent(Content(Item("body", 0)), dna), Agent(Content(Item("body", 1)), dna), Agent(Content(Item("body", 9)), dna));

            // Only the agent at 0 is removed. Its partner at 1 survives along with the distant
            // agent at 9.
            Near(new Point3d(1, 0, 0), survivors[0].Location("body"));
            Near(new Point3d(9, 0, 0), survivors[1].Location("body"));
            Assert.Equal(2, survivors.Count);
        }

        [Fact]
        public void RuleTransformAppliesItsTransformAroundTheCenterTagPlane()
        {
            // The center plane sits at (10, 0, 0) with its X axis along world Y.
            Plane center = new Plane(new Point3d(10, 0, 0), Vector3d.YAxis, -Vector3d.XAxis);
            GHCruleTransform component = Solve(new GHCruleTransform(), "core", "core", Transform.Translation(new Vector3d(1, 0, 0)));
            AgentGeneInstruction move = (AgentGeneInstruction)component.Data()[0].ScriptVariable();
            AgentInstance agent = Assert.Single(Run(new AgentSolverSettings(), Agent(Content(new AgentGeoItem("core", center), Item("body", 0)), move)));

            // The translation (1, 0, 0) is taken in the center plane's frame, so the core plane
            // moves along world Y to (10, 1, 0).
            Near(new Point3d(10, 1, 0), agent.LocalGeoContent.GetByTag("core")[0].PlaneValue.Origin);
            // The body item is not the target tag, so it stays at the origin.
            Near(Point3d.Origin, agent.Location("body"));
            Assert.Single(component.Messages(GH_RuntimeMessageLevel.Remark));
        }

        [Fact]
        public void ConditionalTriggerSetsTheExpressionOnACopyOfTheGene()
        {
            AgentGeneInstruction detect = Rule<GHCruleDetectCollisionProxy>("body", "body", 1.0, "g");
            AgentGeneInstruction triggered = Rule<GHCConditionalTrigger>(detect, "n mod 2 == 0");

            // The trigger component returns a new gene, and the original keeps its empty
            // condition.
            Assert.NotSame(detect, triggered);
            Assert.Equal("", detect.GetTriggerCondition());
            Assert.Equal("n mod 2 == 0", triggered.GetTriggerCondition());
            // The copy keeps the rule group, the sub-iteration flag and the Clearance of the gene
            // it was made from.
            Assert.Equal("g", triggered.GetRuleGroup());
            Assert.True(triggered.GetRequiresSubIteration());
            Assert.Equal(1.0, triggered.Parameters["Clearance"]);
        }
    }
}

/*
 * Helpers shared by the tests: Solve feeds inputs into a Grasshopper component and runs its
 * collect and compute steps, and the extension methods read its outputs and messages back. Item,
 * Content, Rule and Agent build agents whose genes come from solving the rule components
 * themselves, so a test goes from component to instruction to agent, then through Run, and ends at
 * Location. Cube and Mesh make context geometry, and InCulture and Near support culture-dependent
 * and tolerance-based checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPacker.Tests
{
    /// <summary>Drives components as the Grasshopper host does, and makes their input.</summary>
    internal static class Host
    {
        // An input given a parameter is wired to it; an array becomes its persistent data, as does any other value; null leaves it alone.
        public static T Solve<T>(T component, params object[] inputs) where T : GH_Component
        {
            // Inputs map to input parameters by position, so the i-th argument feeds
            // Params.Input[i] and there must be no more arguments than inputs.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] is IGH_Param source)
                    component.Params.Input[i].AddSource(source);
                else if (inputs[i] is object[] values)
                    component.Params.Input[i].SetPersistentData(values);
                else if (inputs[i] != null)
                    component.Params.Input[i].SetPersistentData(inputs[i]);
            }

            // Data is collected before ComputeData runs, since the solution works on what
            // CollectData gathered from the sources and persistent data.
            component.CollectData();
            component.ComputeData();
            return component;
        }

        public static IGH_Param Out(this GH_Component component, int index = 0) => component.Params.Output[index];

        /// <summary>
        /// AllData(true) flattens every branch of the output tree and skips null items, so index 0
        /// is the first non-null value.
        /// </summary>
        public static List<IGH_Goo> Data(this GH_Component component, int index = 0) => component.Out(index).VolatileData.AllData(true).ToList();

        /// <summary>
        /// Each goo is unwrapped by ScriptVariable and cast to T, so T must match what the output
        /// holds or the cast throws.
        /// </summary>
        public static List<T> Values<T>(this GH_Component component, int index = 0) => component.Data(index).Select(goo => (T)goo.ScriptVariable()).ToList();

        public static IList<string> Messages(this GH_Component component, GH_RuntimeMessageLevel level) => component.RuntimeMessages(level);

        public static AgentGeoItem Item(string tag, double x, double y = 0, double z = 0) => new AgentGeoItem(tag, new Point(new Point3d(x, y, z)));

        public static Plane PlaneAt(double z, double x = 0) => new Plane(new Point3d(x, 0, z), Vector3d.XAxis, Vector3d.YAxis);

        public static AgentGeoContent Content(params AgentGeoItem[] items) => new AgentGeoContent(items);

        /// <summary>
        /// Solves the rule component with the given inputs and unwraps its first output item, so
        /// Rule&lt;T&gt;() with no inputs yields a gene built from the component's defaults.
        /// </summary>
        public static AgentGeneInstruction Rule<T>(params object[] inputs) where T : GH_Component, new() => (AgentGeneInstruction)Solve(new T(), inputs).Data()[0].ScriptVariable();

        // An agent as the Iteration Solver makes it from its definition.
        public static AgentInstance Agent(AgentGeoContent content, params AgentGeneInstruction[] dna) => new AgentInstance(new AgentDefinition("agent", content, dna), content);

        /// <summary>
        /// Only the population of the result is returned and the debug log is dropped; SolverTests
        /// calls the solver directly when it needs the log.
        /// </summary>
        public static List<AgentInstance> Run(AgentSolverSettings settings, params AgentInstance[] population) => new AgentSolver().Solve(population, settings).Population;

        /// <summary>
        /// Takes the first item with exactly this tag and expects its value to be a Point.
        /// </summary>
        public static Point3d Location(this AgentInstance agent, string tag) => ((Point)agent.LocalGeoContent.GetByTag(tag)[0].Value).Location;

        /// <summary>
        /// The plane's origin is the minimum corner, so Cube(-2, -2, -2, 4) spans -2 to 2 on every
        /// axis.
        /// </summary>
        public static Box Cube(double x, double y, double z, double size) =>
            new Box(new Plane(new Point3d(x, y, z), Vector3d.XAxis, Vector3d.YAxis), new Interval(0, size), new Interval(0, size), new Interval(0, size));

        public static Mesh Mesh(Box box)
        {
            Mesh mesh = new Mesh();
            // Box.GetCorners gives the four bottom corners and then the four top ones, and the
            // face indices below rely on that order.
            foreach (Point3d corner in box.GetCorners())
                mesh.Vertices.Add(corner.X, corner.Y, corner.Z);
            // Six quads: the bottom (0,3,2,1), the top (4,5,6,7) and four sides, each joining two
            // bottom corners with the two top corners above them.
            int[][] quads = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };
            foreach (int[] quad in quads)
                mesh.Faces.AddFace(quad[0], quad[1], quad[2], quad[3]);
            return mesh;
        }

        // Runs the test as on a machine set to the named culture.
        public static void InCulture(string name, Action test)
        {
            // The current culture is saved so that the finally block restores it even when the
            // test throws, which keeps later tests on the machine's culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try { test(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        /// <summary>
        /// Compares by distance instead of by coordinate, so the default 1e-9 only absorbs
        /// rounding, and iterated results can pass a looser tolerance.
        /// </summary>
        public static void Near(Point3d expected, Point3d actual, double tolerance = 1e-9) =>
            Xunit.Assert.True(expected.DistanceTo(actual) <= tolerance, "expected " + expected + " but was " + actual);
    }
}

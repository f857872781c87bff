// Plays Grasshopper's part with the AgentPacker plug-ins: loads them as Grasshopper does, lists their components,
// then wires and solves short definitions through the host calls of the Grasshopper stand-in in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using AgentPacker;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace AgentPackerExample
{
    /// <summary>
    /// Load fills the shared Components table and Place reads it, so both Load calls must run
    /// before either Solve method.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Keyed by component Name; a later type with the same Name replaces the earlier entry.
        /// </summary>
        private static readonly Dictionary<string, Type> Components = new Dictionary<string, Type>();

        private static void Main()
        {
            Load("AgentPacker.dll");
            Load("AgentPacker.UI.dll");
            SolveEscape();
            SolveDeployment();
        }

        // As Grasshopper does: the assembly's GH_AssemblyInfo, then every public component in it.
        private static void Load(string fileName)
        {
            // The file is resolved against the executable's base directory, not the working
            // directory, and only public types are read.
            Type[] types = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)).GetExportedTypes();
            // First throws when no exported type derives from GH_AssemblyInfo, and the chosen type
            // needs a public parameterless constructor.
            GH_AssemblyInfo info = (GH_AssemblyInfo)Activator.CreateInstance(types.First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
            Console.WriteLine("Loaded " + info.Name + " " + info.Id + " version " + info.AssemblyVersion);

            foreach (Type type in types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract))
            {
                // This instance only supplies the name, category and parameters to print; Place
                // later creates fresh instances from the stored type.
                GH_Component component = (GH_Component)Activator.CreateInstance(type);
                Components[component.Name] = type;
                Console.WriteLine("  " + component.Name + " [" + component.Category + " / " + component.SubCategory + "]"
                    + " in: " + string.Join(", ", component.Params.Input.Select(p => p.Name))
                    + " | out: " + string.Join(", ", component.Params.Output.Select(p => p.Name)));
            }
        }

        // Two agents whose bodies cross, each escaping the other by a clearance of 1.
        private static void SolveEscape()
        {
            Console.WriteLine();
            Console.WriteLine("Solving: two crossing bodies, Rule Detect Collision Proxy + Rule Escape, 10 iterations");
            // Place appends here and Solve runs the list in one pass, so each component must be
            // placed after every component it reads from.
            List<GH_Component> order = new List<GH_Component>();

            GH_Component detect = Place(order, "Rule Detect Collision Proxy", "body", "body", 1.0, "collision");
            GH_Component escape = Place(order, "Rule Escape", "collision");
            GH_Component dna = Place(order, "Assemble DNA");
            // Inserting an input at index 1 and then calling the maintenance hook repeats what the
            // canvas does when an input is added, giving inputs 0 and 1 for the two rules.
            IGH_VariableParameterComponent variable = (IGH_VariableParameterComponent)dna;
            dna.Params.RegisterInputParam(variable.CreateParameter(GH_ParameterSide.Input, 1), 1);
            variable.VariableParameterMaintenance();
            dna.Params.Input[0].AddSource(detect.Params.Output[0]);
            dna.Params.Input[1].AddSource(escape.Params.Output[0]);

            // The bodies cross at (1.5, 0, 0): one runs along y = 0 from x = 0 to 2, the other
            // along x = 1.5 from y = -0.5 to 1.5.
            GH_Component horizontal = Agent(order, "Horizontal", new LineCurve(new Point3d(0, 0, 0), new Point3d(2, 0, 0)), dna);
            GH_Component vertical = Agent(order, "Vertical", new LineCurve(new Point3d(1.5, -0.5, 0), new Point3d(1.5, 1.5, 0)), dna);
            // Nulls keep the registered defaults: input 0 is wired below, input 1 takes the 10
            // iterations and input 3 takes 5.
            GH_Component solver = Place(order, "Iteration Solver", null, 10, null, 5);
            solver.Params.Input[0].AddSource(horizontal.Params.Output[0]);
            solver.Params.Input[0].AddSource(vertical.Params.Output[0]);

            GH_Component unpack = Place(order, "Unpack Agent Instance");
            unpack.Params.Input[0].AddSource(solver.Params.Output[0]);
            GH_Component bodies = Place(order, "Get Geo By Tag", "body");
            bodies.Params.Input[2].AddSource(unpack.Params.Output[1]);

            Solve(order);

            // AllData(true) flattens all branches; the loop pairs the i-th name with the i-th
            // curve, so both lists must follow the same agent order.
            List<IGH_Goo> names = unpack.Params.Output[0].VolatileData.AllData(true).ToList();
            List<IGH_Goo> curves = bodies.Params.Output[0].VolatileData.AllData(true).ToList();
            for (int i = 0; i < names.Count; i++)
            {
                Curve body = (Curve)curves[i].ScriptVariable();
                Console.WriteLine("  " + names[i] + ": body now from " + body.PointAt(body.Domain.T0) + " to " + body.PointAt(body.Domain.T1));
            }
        }

        // A recipe definition and a Define Agent definition carrying a plane item, created on two volumes below the
        // StayBetween plane, moved towards it by ApplyTransform, then iterated until the goal planes lie in their region.
        private static void SolveDeployment()
        {
            Console.WriteLine();
            Console.WriteLine("Solving: AgentDefinitionRecipe and Define Agent -> CreateAgents -> ApplyTransform -> Iterate");
            List<GH_Component> order = new List<GH_Component>();
            // The origins are (0, 0, -3) and (10, 0, -3); as an object array, Place makes them two
            // persistent items of one input.
            object[] volumes = { new Plane(new Point3d(0, 0, -3), Vector3d.XAxis, Vector3d.YAxis), new Plane(new Point3d(10, 0, -3), Vector3d.XAxis, Vector3d.YAxis) };

            GH_Component recipe = Place(order, "AgentDefinitionRecipe", "[Start]\n[each 2] [Mutating]\n  ACTION_TRANSFORM {Translation=0,1,0}", "Recipe");
            GH_Component planeItem = Place(order, "Define Geo Item", "basePlane", volumes[1]);
            GH_Component content = Place(order, "Define Geo Content");
            content.Params.Input[0].AddSource(planeItem.Params.Output[0]);
            GH_Component definition = Place(order, "Define Agent", "Deployed");
            definition.Params.Input[1].AddSource(content.Params.Output[0]);

            // Input 2 gets two persistent integers, 2 and 2; input 1 is wired next to both
            // definitions, recipe first.
            GH_Component create = Place(order, "CreateAgents", volumes, null, new object[] { 2, 2 });
            create.Params.Input[1].AddSource(recipe.Params.Output[0]);
            create.Params.Input[1].AddSource(definition.Params.Output[0]);
            // SolveAndPrintAgents clears order, so each later stage solves only its new components
            // and reads the earlier ones' kept output through the wires.
            SolveAndPrintAgents(order);

            // Input 0 is wired to the created agents; only inputs 1 (world XY) and 5 (50) get
            // persistent values.
            GH_Component apply = Place(order, "ApplyTransform", null, Plane.WorldXY, null, null, null, 50);
            apply.Params.Input[0].AddSource(create.Params.Output[0]);
            SolveAndPrintAgents(order);

            GH_Component iterate = Place(order, "Iterate", volumes, null, null, null, Plane.WorldXY);
            iterate.Params.Input[1].AddSource(apply.Params.Output[0]);
            SolveAndPrintAgents(order);
        }

        // Solves the components placed so far, then prints the plane items of the agents the last one put out.
        private static void SolveAndPrintAgents(List<GH_Component> order)
        {
            // Taken before order.Clear empties the list.
            GH_Component last = order[order.Count - 1];
            Solve(order);
            order.Clear();

            Console.WriteLine("  after " + last.Name + ":");
            foreach (IGH_Goo goo in last.Params.Output[0].VolatileData.AllData(true))
            {
                // ScriptVariable unwraps the goo; a value of any other type makes this cast throw.
                AgentInstance agent = (AgentInstance)goo.ScriptVariable();
                List<AgentGeoItem> planes = agent.LocalGeoContent.Items.Where(item => item.HasPlane).ToList();
                // An agent with no plane items prints "none".
                Console.WriteLine("    " + agent.Definition.AgentName + ": plane items at " + (planes.Count == 0 ? "none" : string.Join("; ", planes.Select(item => item.PlaneValue.Origin))));
            }
        }

        // One Define Agent fed by a "body" curve and a "basePlane" plane through Define Geo Item and Define Geo Content.
        private static GH_Component Agent(List<GH_Component> order, string name, Curve body, GH_Component dna)
        {
            // Each call makes its own body and plane items, so agents share only the DNA component
            // passed in.
            GH_Component bodyItem = Place(order, "Define Geo Item", "body", body);
            GH_Component planeItem = Place(order, "Define Geo Item", "basePlane", Plane.WorldXY);
            GH_Component content = Place(order, "Define Geo Content");
            content.Params.Input[0].AddSource(bodyItem.Params.Output[0]);
            content.Params.Input[0].AddSource(planeItem.Params.Output[0]);
            // Define Agent takes the name at input 0, the content at input 1 and the DNA at input
            // 2.
            GH_Component agent = Place(order, "Define Agent", name);
            agent.Params.Input[1].AddSource(content.Params.Output[0]);
            agent.Params.Input[2].AddSource(dna.Params.Output[0]);
            return agent;
        }

        // Places a component as the canvas does; a value given for an input becomes its persistent data.
        private static GH_Component Place(List<GH_Component> order, string name, params object[] inputs)
        {
            // Throws KeyNotFoundException for a name no loaded assembly registered; each call
            // makes a new instance, so a name can be placed repeatedly.
            GH_Component component = (GH_Component)Activator.CreateInstance(Components[name]);
            for (int i = 0; i < inputs.Length; i++)
            {
                // A null keeps the input's registered default; an object array becomes several
                // items, and any other value becomes one item.
                if (inputs[i] != null)
                    component.Params.Input[i].SetPersistentData(inputs[i] as object[] ?? new[] { inputs[i] });
            }
            order.Add(component);
            return component;
        }

        // Solves the components upstream first, as Grasshopper does, printing every runtime message.
        private static void Solve(IEnumerable<GH_Component> order)
        {
            // There is no dependency sort: a component listed before its sources would collect
            // their old or empty data.
            foreach (GH_Component component in order)
            {
                component.CollectData();
                component.ComputeData();
                // Every level is printed, Blank included; ComputeData cleared earlier messages, so
                // only this solution's messages appear.
                foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                {
                    foreach (string message in component.RuntimeMessages(level))
                        Console.WriteLine("  " + component.Name + " (" + level + "): " + message);
                }
            }
        }
    }
}

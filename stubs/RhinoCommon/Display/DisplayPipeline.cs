// Stand-in for RhinoCommon (Rhino's SDK): Rhino's viewport renderer is not rebuilt.
// The pipeline draws nothing; it only records what it was asked to draw, so that a run can show it.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public enum PointStyle
    {
        Simple
    }

    public class DisplayMaterial
    {
    }

    public class DisplayPipeline
    {
        public List<string> Drawn { get; } = new List<string>();

        /// <summary>
        /// Style, radius and colour are ignored; only the point is recorded.
        /// </summary>
        public void DrawPoint(Point3d point, PointStyle style, int radius, Color color) => Drawn.Add("DrawPoint " + point);

        public void DrawLine(Line line, Color color, int thickness) => Drawn.Add("DrawLine " + line.From + " " + line.To);

        public void DrawCurve(Curve curve, Color color, int thickness) => Drawn.Add("DrawCurve");

        public void DrawBrepWires(Brep brep, Color color, int wireDensity) => Drawn.Add("DrawBrepWires");

        public void DrawMeshWires(Mesh mesh, Color color) => Drawn.Add("DrawMeshWires");

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Drawn.Add("DrawMeshShaded");

        public void DrawBrepShaded(Brep brep, DisplayMaterial material) => Drawn.Add("DrawBrepShaded");
    }
}

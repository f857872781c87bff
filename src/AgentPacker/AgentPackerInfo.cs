/*
 * Registers the core AgentPacker assembly with Grasshopper using a fixed name and Id, and reports
 * the assembly's compiled version.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace AgentPacker
{
    public class AgentPackerInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get { return "AgentPacker"; }
        }

        public override Bitmap Icon
        {
            get { return null; }
        }

        public override string Description
        {
            get { return ""; }
        }

        public override Guid Id
        {
            // Must remain constant so that Grasshopper keeps recognising this assembly across
            // builds.
            get { return new Guid("e1e6f439-37cd-4e21-8030-d3b44266da92"); }
        }

        public override string AuthorName
        {
            get { return ""; }
        }

        public override string AuthorContact
        {
            get { return ""; }
        }

        public override string AssemblyVersion
        {
            // Comes from the assembly attributes at run time, not from a hard-coded string.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }
    }
}

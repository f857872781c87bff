/*
 * Registers the UI assembly with Grasshopper by overriding GH_AssemblyInfo. It supplies a fixed
 * name, description and Id, and reads the version from the compiled assembly at run time, so the
 * reported version follows the assembly attributes.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;

namespace AgentPacker.UI
{
    /// <summary>
    /// Assembly metadata for the Agent Packer UI components.
    /// </summary>
    public sealed class AgentPackerUIInfo : GH_AssemblyInfo
    {
        #region Public properties

        public override string Name
        {
            get { return "Agent Packer UI"; }
        }

        public override Bitmap Icon
        {
            get { return null; }
        }

        public override string Description
        {
            get { return "Rule-based agent packing workflow"; }
        }

        /// <summary>
        /// Grasshopper identifies the plug-in assembly by this Id, so it has to stay fixed from one
        /// build to the next.
        /// </summary>
        public override Guid Id
        {
            get { return new Guid("5f6a8b2c-9d41-4e73-a8c5-123456789abc"); }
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
            // Read through reflection from the assembly that defines this type. Changing the
            // assembly version attribute changes this string without any edit here.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        #endregion
    }
}

using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace AgentPacker.UI
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager manager = new ResourceManager("AgentPacker.UI.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap AgentDefinitionParam_24x24 => GetBitmap("AgentDefinitionParam_24x24");

        internal static Bitmap AgentKillComponent_24x24 => GetBitmap("AgentKillComponent_24x24");

        internal static Bitmap CreateAgentGeoStackComponent_24x24 => GetBitmap("CreateAgentGeoStackComponent_24x24");

        private static Bitmap GetBitmap(string name)
        {
            object resource = ResourceManager.GetObject(name, resourceCulture);
            return (Bitmap)resource;
        }
    }
}

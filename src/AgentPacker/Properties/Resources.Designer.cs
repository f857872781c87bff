using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace AgentPacker.Properties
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
                    ResourceManager manager = new ResourceManager("AgentPacker.Properties.Resources", typeof(Resources).Assembly);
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

        internal static Bitmap Icon_Agent_DefineAgent => GetBitmap("Icon_Agent_DefineAgent");

        internal static Bitmap Icon_Agent_UnpackAgent => GetBitmap("Icon_Agent_UnpackAgent");

        internal static Bitmap Icon_GeoContent_DefineGeoContent => GetBitmap("Icon_GeoContent_DefineGeoContent");

        internal static Bitmap Icon_GeoContent_DefineGeoItem => GetBitmap("Icon_GeoContent_DefineGeoItem");

        internal static Bitmap Icon_GeoContent_FilterTag => GetBitmap("Icon_GeoContent_FilterTag");

        internal static Bitmap Icon_GeoContent_GetByTag => GetBitmap("Icon_GeoContent_GetByTag");

        internal static Bitmap Icon_GeoContent_ReleaseGeoItem => GetBitmap("Icon_GeoContent_ReleaseGeoItem");

        internal static Bitmap Icon_GeoContent_UnpackGeoContent => GetBitmap("Icon_GeoContent_UnpackGeoContent");

        internal static Bitmap Icon_Rule_CollisionProxy => GetBitmap("Icon_Rule_CollisionProxy");

        internal static Bitmap Icon_Rule_ConditionalTrigger => GetBitmap("Icon_Rule_ConditionalTrigger");

        internal static Bitmap Icon_Rule_ContextCollisionProxy => GetBitmap("Icon_Rule_ContextCollisionProxy");

        internal static Bitmap Icon_Rule_DNA => GetBitmap("Icon_Rule_DNA");

        internal static Bitmap Icon_Rule_Escape => GetBitmap("Icon_Rule_Escape");

        internal static Bitmap Icon_Rule_Expand => GetBitmap("Icon_Rule_Expand");

        internal static Bitmap Icon_Rule_Kill => GetBitmap("Icon_Rule_Kill");

        internal static Bitmap Icon_Rule_Transformation => GetBitmap("Icon_Rule_Transformation");

        internal static Bitmap Icon_Solver_DefineContext => GetBitmap("Icon_Solver_DefineContext");

        internal static Bitmap Icon_Solver_ItrSolver => GetBitmap("Icon_Solver_ItrSolver");

        private static Bitmap GetBitmap(string name)
        {
            object resource = ResourceManager.GetObject(name, resourceCulture);
            return (Bitmap)resource;
        }
    }
}

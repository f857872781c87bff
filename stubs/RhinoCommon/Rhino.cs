// Stand-in for RhinoCommon (Rhino's SDK): only what the plug-ins call, computed for real.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385e-8;
        public const double UnsetValue = -1.23432101234321e+308;

        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        public static int Clamp(int value, int bound1, int bound2)
        {
            return Math.Max(Math.Min(bound1, bound2), Math.Min(value, Math.Max(bound1, bound2)));
        }

        public static bool IsValidDouble(double x)
        {
            return x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        }
    }
}

namespace Rhino.Runtime
{
    public abstract class CommonObject
    {
        public virtual bool IsValid
        {
            // This is always true in this stub, whereas RhinoCommon checks the geometry it wraps.
            get { return true; }
        }
    }
}

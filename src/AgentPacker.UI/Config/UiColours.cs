using System.Drawing;

namespace AgentPacker.UI
{
    /// <summary>
    /// Palette follows the provided scheme:
    /// Basic: Green, Red, Blue
    /// Accessors family: Lavender, Hive, Malachite
    /// Detector / Iterate family: Orange, Lemon, Mango
    /// Injectors family: Gold, Olivine, Papaya Whip
    /// Mutators: Amethyst, Lilac, Rose Quartz
    /// </summary>
    public static class UiColours
    {
        /// <summary>
        /// FromArgb with three arguments gives fully opaque colours (alpha 255). Color is a struct
        /// and cannot be const, so these are static readonly and are read at run time.
        /// </summary>
        public static readonly Color BasicGreen = Color.FromArgb(31, 188, 111);
        public static readonly Color BasicRed = Color.FromArgb(229, 34, 60);
        public static readonly Color BasicBlue = Color.FromArgb(0, 112, 212);

        public static readonly Color AccessorsLavender = Color.FromArgb(156, 125, 193);
        public static readonly Color AccessorsHive = Color.FromArgb(255, 208, 0);
        public static readonly Color AccessorsMalachite = Color.FromArgb(45, 194, 91);

        /// <summary>
        /// The "Detector" prefix covers the family the summary calls Detector / Iterate.
        /// </summary>
        public static readonly Color DetectorOrange = Color.FromArgb(253, 121, 34);
        public static readonly Color DetectorLemon = Color.FromArgb(255, 250, 81);
        public static readonly Color DetectorMango = Color.FromArgb(255, 184, 92);

        public static readonly Color InjectorsGold = Color.FromArgb(255, 201, 71);
        public static readonly Color InjectorsOlivine = Color.FromArgb(185, 193, 108);
        public static readonly Color InjectorsPapayaWhip = Color.FromArgb(255, 222, 179);

        public static readonly Color MutatorsAmethyst = Color.FromArgb(118, 75, 181);
        public static readonly Color MutatorsLilac = Color.FromArgb(197, 129, 237);
        public static readonly Color MutatorsRoseQuartz = Color.FromArgb(242, 202, 182);
    }
}

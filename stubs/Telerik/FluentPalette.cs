// Stand-in for Telerik UI for WPF's FluentPalette: the colours of the Fluent theme, which the stand-in controls draw with.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class FluentPalette
    {
        public enum ColorVariation
        {
            Light
        }

        public static FluentPalette Palette { get; private set; } = new FluentPalette();

        /// <summary>
        /// The variation is ignored and every colour goes back to this stub's defaults; Telerik
        /// loads that variation's preset colours.
        /// </summary>
        public static void LoadPreset(ColorVariation variation) => Palette = new FluentPalette();

        public Color AccentColor { get; set; } = Colors.SteelBlue;
        public Color AccentFocusedColor { get; set; }
        public Color AccentPressedColor { get; set; }
        public Color AccentMouseOverColor { get; set; }
        public Color MainColor { get; set; }
        public Color MarkerColor { get; set; } = Colors.Black;
        public Color MarkerInvertedColor { get; set; }
        public Color MouseOverColor { get; set; }
        public Color PressedColor { get; set; }
        public Color PrimaryColor { get; set; }
        public Color PrimaryBackgroundColor { get; set; } = Colors.White;
        public Color PrimaryMouseOverColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color ComplementaryColor { get; set; }
        public Color IconColor { get; set; }
        public Color ReadOnlyBorderColor { get; set; }
        public Color BasicColor { get; set; }
    }
}

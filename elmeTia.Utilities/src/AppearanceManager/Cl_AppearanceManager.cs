using System.Drawing;
using DevExpress.Utils;

namespace elmeTia.Utilities.AppearanceManager
{
    /// <summary>
    ///     Menager do spójnego póbierania appearancy<para />
    ///     Manager for consistant gettings appearances
    /// </summary>
    public static class Cl_AppearanceManager
    {
        /// <summary>
        ///     Metoda ustawiająca parametry appearance zgodnie z wartościami domyślnymi z preseta<para />
        ///     Method for setting appearence parameters according predefined preset values
        /// </summary>
        /// <param name="vrpAppearance">
        ///     Appearance do zaaplikowania nowych wartości<para />
        ///     Appearance to set up
        /// </param>
        /// <param name="vrpPreset">
        ///     Preset, ktory ma być zaaplikowany do apearance<para />
        ///     Preset that should be set up
        /// </param>
        public static void SetAppearance(AppearanceObject vrpAppearance, E_AppearancePreset vrpPreset)
        {
            //Sets up appearance according to preset
            switch (vrpPreset)
            {
                // Each preset sets the upper gradient colour, the lower gradient colour, and the
                // font colour, in that order.
                case E_AppearancePreset.Gold:
                    SetAppearance(vrpAppearance, Color.Goldenrod, Color.Gold, Color.Black);
                    break;
                case E_AppearancePreset.Green:
                    SetAppearance(vrpAppearance, Color.DarkGreen, Color.LimeGreen, Color.White);
                    break;
                case E_AppearancePreset.Red:
                    SetAppearance(vrpAppearance, Color.DarkRed, Color.Red, Color.White);
                    break;
                // The light presets share a white upper colour and black text for readability on a
                // pale gradient.
                case E_AppearancePreset.LighGreen:
                    SetAppearance(vrpAppearance, Color.White, Color.LightGreen, Color.Black);
                    break;
                case E_AppearancePreset.LightYellow:
                    SetAppearance(vrpAppearance, Color.White, Color.LightYellow, Color.Black);
                    break;
                case E_AppearancePreset.Yellow:
                    SetAppearance(vrpAppearance, Color.White, Color.Yellow, Color.Black);
                    break;
                case E_AppearancePreset.LightBlue:
                    SetAppearance(vrpAppearance, Color.White, Color.LightBlue, Color.Black);
                    break;
                case E_AppearancePreset.LightRed:
                    // LightRed uses LightPink as its lower colour.
                    SetAppearance(vrpAppearance, Color.White, Color.LightPink, Color.Black);
                    // A preset value not listed here leaves the appearance unchanged.
                    break;
            }
        }

        /// <summary>
        ///     Metoda ustawiająca podane wartości do appearance<para />
        ///     Method for setting apearence values
        /// </summary>
        /// <param name="vrpAppearance">
        ///     Appearance do ustawienia wartości<para />
        ///     Appearance to set up
        /// </param>
        /// <param name="vrpBackColor">
        ///     Górny kolor zachament tła<para />
        ///     Upper back color gradient
        /// </param>
        /// <param name="vrpBackColor2">
        ///     Dolny kolor zachament tła<para />
        ///     Lower back color gradient
        /// </param>
        /// <param name="vrpForeColor">
        ///     Kolor czcionki<para />
        ///     Font color
        /// </param>
        public static void SetAppearance(AppearanceObject vrpAppearance, Color vrpBackColor, Color vrpBackColor2, Color vrpForeColor)
        {
            // Only these three colours are set. Gradient mode and other appearance options are
            // left as they are.
            vrpAppearance.BackColor = vrpBackColor;
            vrpAppearance.BackColor2 = vrpBackColor2;
            vrpAppearance.ForeColor = vrpForeColor;
        }
    }
}

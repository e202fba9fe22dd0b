/*
 * Eight appearance presets named after colours, numbered 0 to 7 in declared order.
 */
namespace elmeTia.Utilities.AppearanceManager
{
    public enum E_AppearancePreset
    {
        Gold,
        Green,
        Red,
        LighGreen,
        LightYellow,
        Yellow,
        LightBlue,
        LightRed
    }
}

/*
 * Button kinds: numeric, separation and clear, used by ButtonData.
 */
namespace Plugin.App.Enums
{
    public enum ButtonType
    {
        Num,
        Separation,
        Clear
    }
}

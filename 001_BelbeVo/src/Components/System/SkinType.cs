/*
 * Lists the skin choices the app names: Light, Dark and Orange.
 */
namespace BelbeVo.Components.System
{
    public enum SkinType
    {
        Light,
        Dark,
        Orange
    }
}

/*
 * Pairs a name string with a SkinType value; both properties are freely settable.
 */
namespace BelbeVo.Components.System
{
    public class AppSkin
    {
        public string Name { get; set; }

        public SkinType Skin { get; set; }
    }
}

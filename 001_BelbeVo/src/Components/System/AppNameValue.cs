/*
 * Mutable pair of a display name and a value of any type.
 */
namespace BelbeVo.Components.System
{
    public class AppNameValue<T>
    {
        public string Name { get; set; }

        public T Value { get; set; }
    }
}

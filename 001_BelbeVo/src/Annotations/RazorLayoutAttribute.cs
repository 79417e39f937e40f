using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Marks a property that holds the layout of a Razor view.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute
    {
    }
}

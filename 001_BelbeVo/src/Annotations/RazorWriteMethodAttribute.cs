using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Indicates that the marked method emits markup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute
    {
    }
}

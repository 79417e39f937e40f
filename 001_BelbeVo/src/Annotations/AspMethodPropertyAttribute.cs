using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     ASP.NET attribute. Marks a property whose value is the name of a method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspMethodPropertyAttribute : Attribute
    {
    }
}

using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     ASP.NET attribute. Marks a member whose value is the name of a data field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AspDataFieldAttribute : Attribute
    {
    }
}

using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     ASP.NET attribute. Marks a member whose value holds names of data fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AspDataFieldsAttribute : Attribute
    {
    }
}

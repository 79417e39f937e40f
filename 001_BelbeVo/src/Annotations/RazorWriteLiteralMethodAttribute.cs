using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Indicates that the marked method writes raw markup into the
    ///     output and has a one string parameter.
    ///     Use this attribute for custom wrappers similar to
    ///     <c>System.Web.WebPages.WebPageBase.WriteLiteral(String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute
    {
    }
}

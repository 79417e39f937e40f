using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Indicates that the marked method is a Razor markup writing helper.
    ///     Use this attribute for custom wrappers similar to
    ///     <c>System.Web.Mvc.HtmlHelper.ValidationSummary(Boolean)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : Attribute
    {
    }
}

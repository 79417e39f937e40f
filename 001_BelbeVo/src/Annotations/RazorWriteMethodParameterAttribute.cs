using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Indicates that the marked parameter is a markup writer delegate
    ///     used in a template method.
    ///     Use this attribute for custom wrappers similar to
    ///     <c>System.Web.Mvc.WebViewPage&lt;TModel&gt;.DisplayTemplateFor</c> and
    ///     <c>System.Web.WebPages.TemplateStack.Push(Object, Action&lt;Object&gt;)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : Attribute
    {
    }
}

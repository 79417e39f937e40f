using System;
using BelbeVo.Properties;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Used to set the base type for a Razor view.
    ///     Use this attribute for custom wrappers similar to
    ///     <c>System.Web.Mvc.WebViewPage&lt;TModel&gt;</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorPageBaseTypeAttribute : Attribute
    {
        /// <summary>
        /// PageName stays null with this overload, which is why that property is marked CanBeNull.
        /// </summary>
        public RazorPageBaseTypeAttribute([NotNull] string baseType)
        {
            BaseType = baseType;
        }

        /// <summary>
        /// Only BaseType is marked NotNull here, so pageName may be passed as null.
        /// </summary>
        public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName)
        {
            BaseType = baseType;
            PageName = pageName;
        }

        [NotNull]
        public string BaseType { get; private set; }

        [CanBeNull]
        public string PageName { get; private set; }
    }
}

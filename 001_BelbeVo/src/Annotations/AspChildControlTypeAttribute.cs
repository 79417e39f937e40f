using System;
using BelbeVo.Properties;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     ASP.NET attribute. Maps the tag name of a child control to the type of that control.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspChildControlTypeAttribute : Attribute
    {
        /// <summary>
        /// Both values are stored as given; the NotNull markers only guide analysis tools and add
        /// no runtime null check.
        /// </summary>
        public AspChildControlTypeAttribute([NotNull] string tagName, [NotNull] Type controlType)
        {
            TagName = tagName;
            ControlType = controlType;
        }

        [NotNull]
        public string TagName { get; private set; }

        [NotNull]
        public Type ControlType { get; private set; }
    }
}

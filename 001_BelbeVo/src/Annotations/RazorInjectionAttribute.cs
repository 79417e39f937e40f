using System;
using BelbeVo.Properties;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Names a type and a field that are injected into Razor views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorInjectionAttribute : Attribute
    {
        /// <summary>
        /// Type and field names are plain strings, so renaming either in code does not update them
        /// here.
        /// </summary>
        public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName)
        {
            Type = type;
            FieldName = fieldName;
        }

        [NotNull]
        public string Type { get; private set; }

        [NotNull]
        public string FieldName { get; private set; }
    }
}

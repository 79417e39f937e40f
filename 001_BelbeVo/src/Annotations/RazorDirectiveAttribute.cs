using System;
using BelbeVo.Properties;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     Razor attribute. Names a directive that is available in Razor views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorDirectiveAttribute : Attribute
    {
        /// <summary>
        /// The directive name is stored unchanged; the attribute may be repeated on an assembly for
        /// several directives.
        /// </summary>
        public RazorDirectiveAttribute([NotNull] string directive)
        {
            Directive = directive;
        }

        [NotNull]
        public string Directive { get; private set; }
    }
}

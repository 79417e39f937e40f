using System;
using BelbeVo.Properties;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     ASP.NET attribute. Names an attribute that the marked control requires.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspRequiredAttributeAttribute : Attribute
    {
        /// <summary>
        /// The attribute name is stored as given; nothing here checks it for null or empty text.
        /// </summary>
        public AspRequiredAttributeAttribute([NotNull] string attribute)
        {
            Attribute = attribute;
        }

        [NotNull]
        public string Attribute { get; private set; }
    }
}

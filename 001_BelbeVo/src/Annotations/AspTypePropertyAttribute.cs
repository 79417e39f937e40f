using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     ASP.NET attribute. Marks a property whose value is the name of a type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspTypePropertyAttribute : Attribute
    {
        public bool CreateConstructorReferences { get; private set; }

        /// <summary>
        /// The flag is only stored here and read back through CreateConstructorReferences; this
        /// class attaches no behaviour to it.
        /// </summary>
        public AspTypePropertyAttribute(bool createConstructorReferences)
        {
            CreateConstructorReferences = createConstructorReferences;
        }
    }
}

using System;

namespace BelbeVo.Annotations
{
    /// <summary>
    ///     XAML attribute. Marks a binding property that is used for the items of an items control.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XamlItemBindingOfItemsControlAttribute : Attribute
    {
    }

}

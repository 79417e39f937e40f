using System;

namespace BelbeVo.Properties
{
    /// <summary>
    /// Indicates that the value of marked element could be <c>null</c> sometimes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute { }

    /// <summary>
    /// Indicates that the value of marked element could never be <c>null</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that a method does not make any observable state changes.
    /// The same as <see cref="System.Diagnostics.Contracts.PureAttribute" />.
    /// </summary>
    /// <example><code>
    /// [Pure] private int Multiply(int x, int y) { return x * y; }
    /// 
    /// public void Foo() {
    ///   const int a = 2, b = 2;
    ///   Multiply(a, b); // Warning: Return value of pure method is not used
    /// }
    /// </code></example>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked element should be localized or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute" />.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute" />.
        /// </summary>
        /// <param name="required"><c>true</c> if a element should be localized; otherwise, <c>false</c>.</param>
        public LocalizationRequiredAttribute(bool required) { Required = required; }

        /// <summary>
        /// Gets a value indicating whether a element should be localized.
        /// <value><c>true</c> if a element should be localized; otherwise, <c>false</c>.</value>
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// Indicates that the function argument should be a string literal and match
    /// one of the parameters of the caller function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvokerParameterNameAttribute" />
        /// </summary>
        public InvokerParameterNameAttribute() { }
    }

    /// <summary>
    /// Indicates a parameter is a format string that is expected to be given to a string formatting method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Delegate)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Initializes new instance of StringFormatMethodAttribute.
        /// </summary>
        /// <param name="formatParameterName">Specifies which parameter of the annotated method should be treated as format-string</param>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // The name should match a parameter of the annotated member that holds the format
            // string. It is stored without any check, so a name that matches no parameter is not
            // detected here.
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Gets format parameter name.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }
    
    /// <summary>
    /// Indicates that the marked element takes its values from the named provider.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ValueProviderAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueProviderAttribute" />.
        /// </summary>
        /// <param name="name">Provider name.</param>
        public ValueProviderAttribute(string name)
        {
            // The name is stored exactly as given. The NotNull mark on Name is not enforced here,
            // so a null argument would be kept.
            Name = name;
        }

        /// <summary>
        /// Gets the provider name.
        /// </summary>
        [NotNull]
        public string Name { get; private set; }
    }
    
    /// <summary>
    /// Indicates that the marked delegate parameter is executed while the method is running
    /// and is not stored for later use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// Indicates that type of marked element could be assignment-compatible
    /// with the specified <see cref="BaseType" />.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTypeRequiredAttribute" />.
        /// </summary>
        /// <param name="baseType">Required base type.</param>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            // This attribute is itself marked as requiring Attribute as a base type, so it is
            // meant for attribute classes. AllowMultiple lets one class declare several required
            // base types. The type is stored without a null check, and like the other attributes
            // in this file, it only records its arguments and adds no runtime behaviour to the
            // members it marks.
            BaseType = baseType;
        }

        /// <summary>
        /// Gets the required base type.
        /// </summary>
        [NotNull]
        public Type BaseType { get; private set; }
    }
    
    /// <summary>
    /// Indicates that the marked type must not be equatable by equality operator
    /// i.e. the operands of equality operator could not be implicitly converted
    /// to marked type in both ways.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }
}

using System;

namespace BelbeVo.Annotations
{
	/// <summary>
	/// Code inspection hints; the values combine as bit flags.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default combines Access, Assign and the fixed constructor signature, giving 7.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8,
	}

	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default applies only to the marked item itself.
		/// </summary>
		Default = Itself,
		Itself = 1,
		Members = 2,
		/// <summary>
		/// WithMembers is 3, covering the item and its members.
		/// </summary>
		WithMembers = Itself | Members,
	}

	[Flags]
	public enum CollectionAccessType
	{
		/// <summary>Nothing is considered accessed</summary>
		None = 0,

		/// <summary>The collection itself is accessed</summary>
		Read = 1,

		/// <summary>
		/// ModifyExistingContent is a single bit; UpdatedContent adds bit 4 on top of it.
		/// </summary>
		ModifyExistingContent = 2,

		/// <summary>Collection content is updated</summary>
		UpdatedContent = ModifyExistingContent | 4
	}

	/// <summary>
	/// Expected value of an asserted parameter for analysis tools.
	/// </summary>
	public enum AssertionConditionType
	{
		/// <summary>Indicates that the marked parameter should be evaluated to true</summary>
		IS_TRUE = 0,

		/// <summary>Indicates that the marked parameter should be evaluated to false</summary>
		IS_FALSE = 1,

		/// <summary>Indicates that the marked parameter should be evaluated to null value</summary>
		IS_NULL = 2,

		/// <summary>Indicates that the marked parameter should be evaluated to not null value</summary>
		IS_NOT_NULL = 3,
	}
}

namespace BelbeVo.Properties
{
	/// <summary>
	/// Same values as the BelbeVo.Annotations copy; the two sets are distinct types and do
	/// not convert into each other.
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8,
	}

	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		WithMembers = Itself | Members,
	}

	/// <summary>
	/// UpdatedContent is 6, meaning existing content changed and content added.
	/// </summary>
	[Flags]
	public enum CollectionAccessType
	{
		/// <summary>Nothing is considered accessed</summary>
		None = 0,

		/// <summary>The collection itself is accessed</summary>
		Read = 1,

		ModifyExistingContent = 2,

		/// <summary>Collection content is updated</summary>
		UpdatedContent = ModifyExistingContent | 4
	}

	public enum AssertionConditionType
	{
		/// <summary>Indicates that the marked parameter should be evaluated to true</summary>
		IS_TRUE = 0,

		/// <summary>Indicates that the marked parameter should be evaluated to false</summary>
		IS_FALSE = 1,

		/// <summary>Indicates that the marked parameter should be evaluated to null value</summary>
		IS_NULL = 2,

		/// <summary>Indicates that the marked parameter should be evaluated to not null value</summary>
		IS_NOT_NULL = 3,
	}
}

namespace BelbeVo.Components.Licensing
{
	/// <summary>
	/// Numbers identify license types and must not be reordered.
	/// </summary>
	public enum BeldeRixLicenseType
	{
		/// <summary>
		/// The default when no key is present.
		/// </summary>
		Free = 0,
		/// <summary>
		/// Named license key: Professional
		/// </summary>
		Professional = 1,
		/// <summary>
		/// Named license key: Personal, Free trial key maps to this type
		/// </summary>
		Personal = 2,
		/// <summary>
		/// Named license key: PersonalPlus
		/// </summary>
		PersonalPlus = 3,
		/// <summary>
		/// Named license key: Subscription
		/// </summary>
		ProfessionalSubscription = 4
	}
}

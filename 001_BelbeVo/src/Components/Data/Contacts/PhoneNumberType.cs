/*
 * Phone number categories with fixed integers: TypeCustom is 0, the named types run 1 to 20, and
 * TypeUnknown is -1.
 */
namespace BelbeVo.Components.Data.Contacts
{
	public enum PhoneNumberType
	{
		TypeUnknown = -1,
		TypeCustom = 0,
		TypeHome = 1,
		TypeMobile = 2,
		TypeWork = 3,
		TypeFaxWork = 4,
		TypeFaxHome = 5,
		TypePager = 6,
		TypeOther = 7,
		TypeCallback = 8,
		TypeCar = 9,
		TypeCompanyMain = 10,
		TypeIsdn = 11,
		TypeMain = 12,
		TypeOtherFax = 13,
		TypeRadio = 14,
		TypeTelex = 15,
		TypeTtyTdd = 16,
		TypeWorkMobile = 17,
		TypeWorkPager = 18,
		TypeAssistant = 19,
		TypeMms = 20
	}
}

/*
 * Font size choices numbered 4 to 7, so none is 0.
 */
namespace BelbeVo.Components.System
{
	public enum AppFontSize
	{
		Small = 4,
		Normal = 5,
		Large = 6,
		ExtraLarge = 7,
	}
}

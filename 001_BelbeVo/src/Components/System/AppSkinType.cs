namespace BelbeVo.Components.System
{
	/// <summary>
	/// Light is the default value.
	/// </summary>
	public enum AppSkinType
	{
		Light = 0,
		Dark = 1
	}
}

using IntercomLib.Data.Entity;

namespace BelbeVo.Components.Data.Entities
{
    /// <summary>
    /// A row of RegisteredDeviceOptions: the device's options as the XML of
    /// RegisteredDeviceOptionsConfigSection.
    /// </summary>
    public class RegisteredDeviceOptionsEntity : EntityBase
    {
        public uint RegisteredDeviceId { get; set; }
        public string OptionsConfigData { get; set; }
    }
}
